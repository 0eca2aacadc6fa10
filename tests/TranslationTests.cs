/*
 * Adds languages through TranslationService and stores per-property translations of SEO rows saved
 * in a named repository. The translations are read back with GetTranslated and
 * GetTranslationsForProperty. Machine translation goes through ITranslateService to the class's
 * server, and the server's error text comes back as the exception message. Each test adds its own
 * language code, because languages stay in the shared host and adding a code twice throws.
 */
using Elvavex.Contents;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Elvavex.Web.Tests
{
    /// <summary>
    /// Languages and stored translations of content, and machine translation through the
    /// LibreTranslate stand-in.
    /// </summary>
    [Collection("host")]
    public class TranslationTests : IClassFixture<LibreTranslateStubServer>
    {
        private readonly ExampleHost host;

        /// <summary>
        /// Taking the server as a parameter makes xUnit create it for this class before its tests
        /// run.
        /// </summary>
        public TranslationTests(ExampleHost host, LibreTranslateStubServer server)
        {
            this.host = host;
        }

        private T Service<T>() => host.Services.CreateScope().ServiceProvider.GetRequiredService<T>();

        private static Seo content(string repository, string title)
        {
            var seo = new Seo { Title = title, Published = true };
            using var ctx = RepositoryDbContext.Create(repository);
            // Saved in the named repository before any translation is attached to it.
            ctx.Save(seo);
            return seo;
        }

        [Fact]
        public void StoredTranslation_IsAddedReadReplacedAndRemoved()
        {
            var translations = Service<TranslationService>();
            translations.AddLanguage(new Language { Code = "de", LanguageName = "Deutsch" });
            var seo = content("base", "Lamps");

            translations.AddTranslation(seo, "de", "Title", "Lampen");
            Assert.Equal("Lampen", seo.GetTranslated(t => t.Title, "de"));

            // A second translation for the same language and property replaces the first: only one
            // row remains, holding the new value.
            translations.AddTranslation(seo, "de", "Title", "Leuchten");
            Assert.Equal("Leuchten", Assert.Single(translations.GetTranslationsForProperty(seo.UUID, "Title")).Value);

            translations.RemoveTranslation(seo, "de", "Title");
            // Once the translation is removed, the German lookup falls back to the stored Title.
            Assert.Equal("Lamps", seo.GetTranslated(t => t.Title, "de"));
        }

        [Fact]
        public void Languages_RejectDuplicateCodeAndUnknownLanguage()
        {
            var translations = Service<TranslationService>();
            translations.AddLanguage(new Language { Code = "es", LanguageName = "Español" });

            Assert.Equal("Language with code es already exists.", Assert.Throws<Exception>(() => translations.AddLanguage(new Language { Code = "es" })).Message);
            // The unknown language code is rejected with an exception.
            Assert.Equal("Language with code xx not found.", Assert.Throws<Exception>(() => translations.AddTranslation(content("base", "Tables"), "xx", "Title", "?")).Message);
        }

        [Fact]
        public void StoredTranslation_OfContentInAnotherRepositoryIsKeptWithTheContent()
        {
            var translations = Service<TranslationService>();
            translations.AddLanguage(new Language { Code = "it", LanguageName = "Italiano" });
            var seo = content("shop", "Lamps");

            translations.AddTranslation(seo, "it", "Title", "Lampade");
            translations.AddTranslation(seo, "it", "Title", "Lumi");

            // The third argument names the repository, and the replaced translation is found there
            // as a single row.
            Assert.Equal("Lumi", Assert.Single(translations.GetTranslationsForProperty(seo.UUID, "Title", "shop")).Value);
            Assert.Equal("Lumi", seo.GetTranslated(t => t.Title, "it"));
        }

        [Fact]
        public async Task MachineTranslation_TranslatesTextAndHtml_AndThrowsTheServersError()
        {
            var translate = Service<ITranslateService>();

            Assert.Equal("Good day", await translate.TranslateAsync("Dobrý den", "cs", "en", false));
            // With the HTML flag on, tags and attribute values come back unchanged and only the
            // text nodes are translated.
            Assert.Equal("<p class=\"stránka\">Ahoj <b>svět</b></p>", await translate.TranslateAsync("<p class=\"stránka\">Hello <b>world</b></p>", "en", "cs", true));

            var ex = await Assert.ThrowsAsync<Exception>(() => translate.TranslateAsync("Dobrý den", "cs", "de", false));
            // The server has no cs-de pair, and its message becomes the exception message
            // unchanged.
            Assert.Equal("Language pair cs-de is not supported", ex.Message);
        }
    }
}
