/*
 * Sets SEO data on the front service from a model of type T.
 */
using Elvavex.Web.Models.Mvc;
using Microsoft.AspNetCore.Http;

namespace Elvavex.Web.Services.Mvc;

public interface ISeoModelService<T>
{
   void SetSeo(FrontHtmlService frontService, FrontSeo seo, T model);
}
