/*
 * Returns a content property's value in a given language, falling back to the stored value.
 * GetTranslated takes the language from the current site when none is passed, and skips the lookup
 * for ExcludedLanguages. Otherwise it loads the item's translations and picks the newest one that
 * matches both the language and the property name.
 */
using Elvavex.Contents;
using System.Linq.Expressions;
using Elvavex.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Services;

namespace Elvavex.Web.Helpers
{
    public static class TranslationHelper
    {
        /// <summary>
        /// Shared static set: any language code added here always returns the untranslated value.
        /// </summary>
        public static HashSet<string> ExcludedLanguages = new HashSet<string>();
        public static V GetTranslated<V, C>(this C content, Expression<Func<C, V>> property, string langCode = null) where C : ContentBase
        {
            TranslationService transService = Environment.GetService<TranslationService>();
            if (transService == null) throw new Exception("No TranslationService is registered.");
            if (string.IsNullOrEmpty(langCode))
            {
                HttpContextService contextService = Environment.GetService<HttpContextService>();
                if (contextService == null) throw new Exception("No HttpContextService is registered.");
                // The site's Language is compared below against each translation's LanguageUUID.
                langCode = contextService.GetSite()?.Language ?? throw new Exception("Cannot get language from HttpContextService.");
            }

            if (ExcludedLanguages.Contains(langCode))
                return property.Compile()(content);

            string propName = ReflectionHelper.GetPropertyName(property);
            // ITranslatedContent items get their translations through LazyGetTranslations. Other
            // items are queried by UUID, property name and repository.
            List<LangTranslation> translations = content is ITranslatedContent ct ? transService.LazyGetTranslations(ct) : transService.GetTranslationsForProperty(content.UUID, propName, content.Repository);

            // When several translations match, the most recently modified one wins. For two
            // entries with the same language and property, the later UtcLastModificationDate is
            // used.
            var translation = translations.OrderByDescending(it => it.UtcLastModificationDate).FirstOrDefault(it => it.LanguageUUID == langCode && it.PropertyName == propName);

            // Without a match, the compiled expression reads the original property. A matching
            // translation's Value is converted to V with ChangeType.
            return translation == null ? property.Compile()(content) : translation.Value.ChangeType<V>();
        }
    }
}
