/*
 * Each test registers a search config over Title and Description under its own key on a freshly
 * scoped SearchService. The SEO rows are seeded once in the shared base repository. Results are
 * cast to PagedList to read TotalCount. The expected order puts title matches before description
 * matches and earlier positions first. Unpublished rows never appear, and a key that was never
 * registered fails once the result is enumerated.
 */
using Elvavex.Contents;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Elvavex.Web.Tests
{
    /// <summary>
    /// Content search over SEO rows in the example's base repository.
    /// </summary>
    [Collection("host")]
    public class SearchTests
    {
        private readonly ExampleHost host;

        public SearchTests(ExampleHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// A search service with a config of its own key over Title and Description, and SEO rows to find.
        /// </summary>
        private SearchService searchFor(string key, int pageSize = 0)
        {
            var search = host.Services.CreateScope().ServiceProvider.GetRequiredService<SearchService>();
            // Each test gets its own key, so configs with different page sizes do not replace one
            // another.
            search.AddSearchConfig<Seo>(key, cfg => cfg.PageSize = pageSize, t => t.Title, t => t.Description);

            using var ctx = RepositoryDbContext.Create("base");
            // The rows stay in the shared repository between tests. If a title already contains
            // Zephyr, which the kitchen row does, the four rows are taken as present and no more
            // are added.
            if (ctx.Set<Seo>().Any(it => it.Title.Contains("Zephyr")))
                return search;
            ctx.Save(new Seo { Title = "Garden zephyr lamps", Description = "Outdoor", Published = true });
            ctx.Save(new Seo { Title = "Zephyr lamps for the kitchen", Description = "Indoor", Published = true });
            ctx.Save(new Seo { Title = "Desk light", Description = "A zephyr lamp for the desk", Published = true });
            // This row matches both words in its title but is unpublished, so it must never be
            // returned.
            ctx.Save(new Seo { Title = "Old zephyr lamps", Description = "Withdrawn", Published = false });
            return search;
        }

        [Fact]
        public void Search_ReturnsPublishedMatchesPagedAndRankedByColumnAndPosition()
        {
            var search = searchFor("test-seo-paged", pageSize: 2);

            // The term is mixed case and LAMP matches lamps, so matching ignores case and works on
            // parts of words. Kitchen has Zephyr at position 0 of its title and Garden at position
            // 7, so Kitchen ranks first. Desk light matches only in Description and ends up alone
            // on page 1, which is zero based. The count is 3 because the withdrawn row is left
            // out.
            var first = (PagedList<Seo>)search.Search<Seo>("Zephyr LAMP", "test-seo-paged");
            var second = search.Search<Seo>("Zephyr LAMP", "test-seo-paged", page: 1);

            Assert.Equal(3, first.TotalCount);
            Assert.Equal(new[] { "Zephyr lamps for the kitchen", "Garden zephyr lamps" }, first.Select(it => it.Title));
            Assert.Equal(new[] { "Desk light" }, second.Select(it => it.Title));
        }

        [Fact]
        public void Search_TermWithoutHitsGivesEmptyPage_EmptyTermKeepsAllPublished()
        {
            var search = searchFor("test-seo-empty", pageSize: 10);

            // Zephyr matches rows but nowhere matches none, and the result is empty, so a row has
            // to match every word of the term.
            var none = (PagedList<Seo>)search.Search<Seo>("zephyr nowhere", "test-seo-empty");
            Assert.Empty(none);
            Assert.Equal(0, none.TotalCount);

            // An empty term applies no word filter but still keeps only published rows.
            var all = search.Search<Seo>("", "test-seo-empty");
            Assert.Contains(all, it => it.Title == "Desk light");
            Assert.DoesNotContain(all, it => it.Published != true);
        }

        [Fact]
        public void Search_WithUnregisteredKeyThrows()
        {
            var search = host.Services.CreateScope().ServiceProvider.GetRequiredService<SearchService>();

            // ToList forces enumeration, so the missing-key exception is caught even if it is only
            // raised lazily.
            var ex = Assert.Throws<Exception>(() => search.Search<Seo>("zephyr", "no-such-search").ToList());
            Assert.Equal("Search config with key no-such-search is not registered.", ex.Message);
        }
    }
}
