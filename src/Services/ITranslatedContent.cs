using Elvavex.Web.Models;
using System.Collections.Generic;

namespace Elvavex.Web.Services;

/// <summary>
/// Either as full page or texteditable control.
/// </summary>
public interface ITranslatedContent
{
   /// <summary>
   /// One entry per language the content is translated into.
   /// </summary>
   List< LangTranslation> Translations { get; set; }
}
