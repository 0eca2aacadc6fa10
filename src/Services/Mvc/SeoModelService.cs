/*
 * Fills page SEO data from a model using optional expressions that are compiled once in the
 * constructor. SetSeo first takes content SEO when the model is a ContentBase. It then sets the
 * title and description from their expressions, keeping the existing values when an expression is
 * absent. It adds an absolute og:image meta when an image path is produced, appends one meta per
 * custom expression, and records the model as the setter.
 */
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Mvc;

using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

namespace Elvavex.Web.Services.Mvc;

public class SeoModelService<T> : ISeoModelService<T>
{
    Func<T, string>? titleExpr;
    Func<T, string>? descExpr;
    Func<T, string>? imageExpr;
    Dictionary<string, Func<T, string>>? customExpr = null;
    public SeoModelService(Expression<Func<T, string>>? titleExpr = null, Expression<Func<T, string>>? descExpr = null, Expression<Func<T, string>> imageExpr = null, Dictionary<string, Expression<Func<T, string>>>? customExpr = null)
    {
        this.titleExpr = titleExpr?.Compile();
        this.descExpr = descExpr?.Compile();
        this.imageExpr = imageExpr?.Compile();
        // Custom metas are keyed by meta name, and each compiled expression's result becomes that
        // meta's value.
        this.customExpr = customExpr?.ToDictionary(it => it.Key, it => it.Value.Compile());
    }
    public virtual void SetSeo(FrontHtmlService frontService, FrontSeo seo, T model)
    {
        if (model is ContentBase)
            seo.SeoContent = Seo.Get(model, frontService.FrontRequestInfoService);

        seo.HtmlTitle = titleExpr?.Invoke(model).IsNullOrEmpty(seo.HtmlTitle) ?? seo.HtmlTitle;
        seo.HtmlDescription = descExpr?.Invoke(model).IsNullOrEmpty(seo.HtmlDescription) ?? seo.HtmlDescription;
        seo.Keywords = seo.Keywords;
        var i = imageExpr?.Invoke(model);
        // A relative image path is made absolute through the front service, since og:image is read
        // outside the site.
        if (!string.IsNullOrEmpty(i))
            seo.AddMeta("og:image", frontService.AbsoluteUrl(i));
        if (customExpr != null)
            foreach (var c in customExpr)
                seo.AddMeta(c.Key, c.Value(model));
        seo.SetterModel = model;
    }
}
