/*
 * Reads and writes languages and per-property translations. Each call opens and disposes its own
 * RepositoryDbContext for a named repository, which defaults to "base". A translation is
 * identified by object UUID, property name and language UUID. AddTranslation first deletes every
 * matching row and then saves the new one, so adding again replaces instead of duplicating.
 * LazyGetTranslations loads all translations of one object a single time and caches them on that
 * object.
 */
using Elvavex.Contents;
using Elvavex.Contents.Attributes;
using Elvavex.Contents.Serializators;
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore.Internal;
using System.Collections.Generic;

namespace Elvavex.Web.Services
{
    public class TranslationService
    {
        public virtual List<Language> GetAllLanguages(string repositoryName = "base")
        {
            using var dbContext = RepositoryDbContext.Create(repositoryName);
            return dbContext.Set<Language>().ToList();
        }

        public virtual Language? GetLanguageByCode(string langCode, string repositoryName = "base")
        {
            using var dbContext = RepositoryDbContext.Create(repositoryName);
            // Compares langCode with the language's UUID, not its Code, ignoring case; for example
            // "EN" matches a language whose UUID is "en".
            return dbContext.Set<Language>().FirstOrDefault(it => it.UUID.ToLower() == langCode.ToLower());
        }

        public virtual Language AddLanguage(Language dummy)
        {
            // A null dummy also fails here, because the null-conditional yields a null code.
            if(string.IsNullOrEmpty(dummy?.Code))
                throw new Exception("Language must have code defined.");

            dummy.Repository ??= "base";

            // The duplicate check goes through GetLanguageByCode in the same repository the
            // language will be saved to.
            var lang = GetLanguageByCode(dummy.Code, dummy.Repository);
            if(lang != null)
                throw new Exception($"Language with code {dummy.Code} already exists.");

            using(var context = RepositoryDbContext.Create(dummy.Repository))
            {
                context.Save(dummy);
            }

            return dummy;
        }

        public virtual List<LangTranslation> GetTranslationsForProperty(string objectUUID, string propertyName, string repositoryName = "base")
        {
            // Empty strings are rejected with the same ArgumentNullException as nulls.
            if (string.IsNullOrEmpty(objectUUID) || string.IsNullOrEmpty(propertyName))
                throw new ArgumentNullException("ObjectUUID or PropertyName cannot be null");

            using (var context = RepositoryDbContext.Create(repositoryName))
            {
                return context.Set<LangTranslation>()
                             .Where(it => it.ObjectUUID == objectUUID && it.PropertyName == propertyName)
                             .ToList();
            }
        }

        /// <summary>
        /// Writes to the translation's repository, the one of the translated object.
        /// </summary>
        public virtual void SaveTranslation(LangTranslation translation)
        {
            if (translation == null)
                throw new ArgumentNullException();

            using (var context = RepositoryDbContext.Create(translation.Repository ?? "base"))
            {
                context.Set<LangTranslation>().Add(translation);
                context.SaveChanges();
            }
        }

        public virtual void AddTranslation<T>(T target, string langCode, string propertyName, string value) where T : ContentBase
        {
            // The language is always looked up in the "base" repository, while the translation is
            // stored in the target's repository.
            var lang = this.GetLanguageByCode(langCode);
            if (lang == null)
                throw new Exception($"Language with code {langCode} not found.");

            // Removing first keeps one row per object, property and language; RemoveTranslation
            // looks the language up again and throws if it is missing.
            this.RemoveTranslation(target, langCode, propertyName);

            var transl = new LangTranslation()
            {
                Repository = target.Repository ?? "base",
                ObjectName = target.SchemaName,
                ObjectUUID = target.UUID,
                LanguageUUID = lang.UUID,
                PropertyName = propertyName,
                Value = value
            };

            SaveTranslation(transl);
        }

        public virtual void RemoveTranslation<T>(T target, string langCode, string propertyName) where T : ContentBase
        {
            var lang = this.GetLanguageByCode(langCode);
            if (lang == null)
                throw new Exception($"Language with code '{langCode}' not found.");

            using (var context = RepositoryDbContext.Create(target.Repository ?? "base"))
            {
                // Every matching row is deleted, so earlier duplicates are cleared in a single
                // SaveChanges.
                var transls = context.Set<LangTranslation>().Where(it => it.ObjectUUID == target.UUID && it.PropertyName == propertyName && it.LanguageUUID == lang.UUID).ToList();

                foreach (var transl in transls)
                {
                    context.Remove(transl);
                }

                context.SaveChanges();
            }
        }

        public virtual List<LangTranslation>? LazyGetTranslations<T>(T target) where T : ITranslatedContent
        {
            if (target is ContentBase content)
            {
                // Once Translations is non-null it is never reloaded, so translations added later
                // through this service do not show up on the same object instance.
                if (target.Translations == null)
                {
                    using (var dbContext = RepositoryDbContext.Create(content.Repository ?? "base"))
                    {
                        target.Translations = dbContext.Set<LangTranslation>().Where(it => it.ObjectUUID == content.UUID).ToList();
                    }
                }

                return target.Translations;
            }

            // Targets that are not ContentBase return null, and their Translations property is
            // left untouched.
            return null;
        }
    }
}
