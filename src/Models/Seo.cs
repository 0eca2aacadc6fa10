/*
 * SEO record attached to content items or pages. Create builds an unsaved template whose
 * ParentUUID identifies the owner. Get uses that template to find the stored record in the owner's
 * repository. Save writes the record carried by a FrontSeo. Create decides both the repository and
 * the key, so Get and Save depend on the template it produces.
 */
using Elvavex.Contents;
using Elvavex.Web.Services;
using Elvavex.Helpers;
using Elvavex.Web.Models.Admin;
using Elvavex.Sites;
using System;
using System.Linq;
using Elvavex.Persistency;

namespace Elvavex.Web.Models
{
    public class Seo : ContentBase
    {
        /// <summary>
        /// Folder name given to every SEO record made by Create.
        /// </summary>
        public static string SeoFolder = "Seo";

        /// <summary>
        /// Vytvoří SEO záznam pro zadaný objekt (obsah, stránku nebo HTML blok)
        /// </summary>
        /// <param name="setterModel"></param>
        /// <param name="frontRequestInfoService"></param>
        /// <exception cref="Exception"></exception>
        /// <exception cref="NotImplementedException"></exception>
        public static Seo Create(object setterModel, FrontRequestInfoService frontRequestInfoService)
        {
            if (setterModel == null)
                throw new Exception("SEO nelze nastavit - nemá přiřazen objekt.");

            // A content item keeps its own repository, uses its UUID as ParentUUID, and uses its
            // schema name as ObjectType.
            if (setterModel is ContentBase content)
                return new Seo() { Repository = content.Repository, FolderName = SeoFolder, ParentUUID = content.UUID, ObjectType = content.SchemaName };

            if (setterModel is Page page)
            {
                var site = new Site(page.SiteName).AsActual();
                // When the site cannot be resolved, the repository falls back to "base". Example:
                // SiteName "main" and FullName "about" give ParentUUID "main_about".
                return new Seo() { Repository = site?.Repository ?? "base", FolderName = SeoFolder, ParentUUID = page.SiteName + "_" + page.FullName, ObjectType = "page" };
            }

            // An HtmlBlock is keyed by the page of the current request, not by the block itself,
            // so it shares the page's SEO record. A null service or an unknown page throws
            // NotImplementedException.
            if (setterModel is HtmlBlock block)
            {
                var pageBlock = frontRequestInfoService?.GetPage();
                if (pageBlock == null)
                    throw new NotImplementedException("SEO nelze nastavit - není možné identifikovat stránku.");

                var site = new Site(pageBlock.SiteName).AsActual();
                return new Seo() { Repository = site?.Repository ?? "base", FolderName = SeoFolder, ParentUUID = pageBlock.SiteName + "_" + pageBlock.FullName, ObjectType = "page" };
            }

            // Any other object type throws.
            throw new NotImplementedException("SEO nelze nastavit - neznámý typ objektu " + setterModel.GetType().Name + ".");
        }

        /// <summary>
        /// Only ParentUUID is compared, in the repository chosen by Create. The result is the first
        /// match, or null when no record exists yet.
        /// </summary>
        public static Seo Get(object setterModel, FrontRequestInfoService frontRequestInfoService)
        {
            Seo seoTemplate = Create(setterModel, frontRequestInfoService);

            using (var dbContext = RepositoryDbContext.Create(seoTemplate.Repository))
            {
                return dbContext.Set<Seo>().Where(it => it.ParentUUID == seoTemplate.ParentUUID).FirstOrDefault();
            }
        }

        /// <summary>
        /// Does nothing when SeoContent is null. Otherwise the record is saved into the repository
        /// it names itself.
        /// </summary>
        public static void Save(Models.Mvc.FrontSeo seo)
        {
            if (seo.SeoContent != null)
            {
                using (var dbContext = RepositoryDbContext.Create(seo.SeoContent.Repository))
                {
                    dbContext.Save(seo.SeoContent);
                }
            }
        }

        public override int Priority => 2;

        /// <summary>
        /// Defaults to the "base" repository, but Create overwrites this for each owner.
        /// </summary>
        public Seo() : base("Seo")
        {
            Repository = "base";
        }

        /// <summary>
        /// Titulek
        /// </summary>
        public virtual string Title { get; set; }
        /// <summary>
        /// Popis
        /// </summary>
        public virtual string Description { get; set; }
        /// <summary>
        /// Klíčová slova
        /// </summary>
        public virtual string Keywords { get; set; }
        /// <summary>
        /// Obrázek
        /// </summary>
        public virtual string Image { get; set; }
        /// <summary>
        /// Meta tagy
        /// </summary>
        public virtual string Meta { get; set; }

        /// <summary>
        /// Set by Create to "page" for pages and HTML blocks, or to the schema name of a content
        /// item.
        /// </summary>
        public virtual string ObjectType { get; set; }
        public virtual string CustomHead { get; set; }
    }
}
