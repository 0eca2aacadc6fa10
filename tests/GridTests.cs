/*
 * Tests of the content grid over the example's base repository, with a ModalHost rendered beside
 * it for the edit, delete and new dialogs. Each test seeds languages under its own UUID prefix,
 * and the grid's CustomFilter lists only that prefix, so rows from other tests sharing the
 * repository never show. Cells are read by the dev-grid-col-{property} class. Paging and tree
 * expansion are checked on pages of two rows. One test uses a DevGrid over in-memory rows to check
 * load-more paging together with expansion and sorting.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using Bunit;
using Elvavex.Contents;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Elvavex.Web.Tests
{
    /// <summary>
    /// The content grid over the example's base repository, with the modal editor beside it.
    /// Each test lists only its own languages (by UUID prefix).
    /// </summary>
    [Collection("host")]
    public class GridTests : ExampleBunitBase
    {
        private readonly IRenderedComponent<ModalHost> modal;

        public GridTests(ExampleHost host) : base(host)
        {
            modal = bunit.Render<ModalHost>();
        }

        /// <summary>
        /// Saves each language directly; parent is the parent's UUID or null for a top-level row.
        /// </summary>
        private static void seed(params (string code, string name, string parent)[] languages)
        {
            foreach (var (code, name, parent) in languages)
                new Language { UUID = code, LanguageName = name, ParentUUID = parent }.Save();
        }

        private static Language stored(string code)
        {
            using var ctx = RepositoryDbContext.Create("base");
            return ctx.GetByUUID<Language>(code);
        }

        /// <summary>
        /// One column of the given column type with the "Název" title, optionally sorted from the
        /// start.
        /// </summary>
        private static RenderFragment column<TColumn>(Expression<Func<Language, object>> property, ListSortDirection? initialSort = null) where TColumn : DevGridColumn<Language> => b =>
        {
            b.OpenComponent<TColumn>(0);
            b.AddComponentParameter(1, nameof(DevGridColumn<Language>.Property), property);
            b.AddComponentParameter(2, nameof(DevGridColumn<Language>.Title), "Název");
            b.AddComponentParameter(3, nameof(DevGridColumn<Language>.InitialSort), initialSort);
            b.CloseComponent();
        };

        /// <summary>
        /// The prefix filter runs on the query, so paging and counts cover only this test's rows.
        /// </summary>
        private IRenderedComponent<DevContentGrid<Language>> grid(string prefix, RenderFragment columns, int pageSize = 50, GridTree tree = GridTree.None, RenderFragment actions = null)
        {
            return bunit.Render<DevContentGrid<Language>>(p => p
                .Add(g => g.CustomFilter, (q, db) => q.Where(l => l.UUID.StartsWith(prefix)))
                .Add(g => g.PageSize, pageSize)
                .Add(g => g.PagingType, GridPaging.Paging)
                .Add(g => g.TreeStyle, tree)
                .Add(g => g.Columns, columns)
                .Add(g => g.Actions, actions));
        }

        /// <summary>
        /// The column's class comes from the property name, so "UUID" or "Key" selects those
        /// columns; TextContent is trimmed.
        /// </summary>
        private static string[] cells<TGrid>(IRenderedComponent<TGrid> grid, string column = "LanguageName") where TGrid : Microsoft.AspNetCore.Components.IComponent =>
            grid.FindAll("tbody td.dev-grid-col-" + column).Select(td => td.TextContent.Trim()).ToArray();

        /// <summary>
        /// Marking the test Obsolete stops the compiler warning about its call to the obsolete
        /// GetContentDataFunc.
        /// </summary>
        [Fact, Obsolete("Calls the obsolete GetContentDataFunc")]
        public async Task ContentDataFunc_WithAParentAndACustomSort_ListsItsChildren()
        {
            seed(("gf-1", "Rodič", null), ("gf-2", "Dítě", "gf-1"), ("gf-3", "Jiný", null));
            var data = bunit.Services.GetRequiredService<Elvavex.Web.Services.DevGridService>()
                .GetContentDataFunc<Language>((q, db) => q.Where(l => l.UUID.StartsWith("gf-")), (q, db, sort, direction) => null, "base");
            // With gf-1 as the parent, only gf-2 comes back; gf-3 also matches the filter but is
            // top-level.
            var rows = await data(new Elvavex.Web.Services.GetDataContext<Language> { Parent = stored("gf-1"), RepositoryName = "base" });
            Assert.Equal(new[] { "gf-2" }, rows.Select(l => l.UUID));
        }

        [Fact]
        public void Grid_SortsByAColumnAndPages()
        {
            seed(("gs-1", "Baskičtina & spol.", null), ("gs-2", "Angličtina", null), ("gs-3", "Dánština", null));
            var g = grid("gs-", column<DevGridColumn<Language>>(l => l.LanguageName), pageSize: 2);

            // The first click sorts by the column in ascending order, so page one holds the first
            // two of the three names.
            g.Find("th a").Click();
            Assert.Equal(new[] { "Angličtina", "Baskičtina & spol." }, cells(g));
            // The stats read "1 - 2 z 3": rows 1 to 2 of 3.
            Assert.Equal("1 - 2 z 3", g.Find(".page-stats").TextContent);

            g.Find(".page-next").Click();
            Assert.Equal(new[] { "Dánština" }, cells(g));

            // A second click reverses the order and shows page one again: Dánština and Baskičtina
            // rather than what was left on page two.
            g.Find("th a").Click();
            Assert.Equal(new[] { "Dánština", "Baskičtina & spol." }, cells(g));
        }

        [Fact]
        public void ColumnWithItsOwnSort_OrdersTheRowsByIt()
        {
            seed(("gc-1", "Zulu", null), ("gc-2", "Alfa", null));
            RenderFragment columns = b =>
            {
                b.OpenComponent<DevGridColumn<Language>>(0);
                b.AddComponentParameter(1, nameof(DevGridColumn<Language>.Property), (Expression<Func<Language, object>>)(l => l.LanguageName));
                // The column's own sort orders by UUID, so clicking its header lists gc-1 (Zulu)
                // before gc-2 (Alfa), the reverse of name order.
                b.AddComponentParameter(2, nameof(DevGridColumn<Language>.CustomSort), (Func<IQueryable<Language>, DbContext, ListSortDirection, IQueryable<Language>>)((q, db, dir) => q.OrderBy(l => l.UUID)));
                b.CloseComponent();
            };
            var g = grid("gc-", columns);

            g.Find("th a").Click();

            Assert.Equal(new[] { "Zulu", "Alfa" }, cells(g));
        }

        [Fact]
        public void TreeRow_OnALaterPage_LoadsItsChildRows()
        {
            seed(("gt-a", "A", null), ("gt-b", "B", null), ("gt-c", "C", null), ("gt-c1", "C1", "gt-c"), ("gt-c2", "C2", "gt-c"));
            // Sorted by UUID from the start. Only gt-a, gt-b and gt-c are top-level, so gt-c lands
            // alone on page two.
            var g = grid("gt-", column<DevGridColumn<Language>>(l => l.UUID, ListSortDirection.Ascending), pageSize: 2, tree: GridTree.Expand);
            Assert.Equal(new[] { "gt-a", "gt-b" }, cells(g, "UUID"));

            g.Find(".page-next").Click();
            // Expanding gt-c on that page loads its two child rows beneath it.
            g.Find("td.dev-grid-tree button").Click();

            Assert.Equal(new[] { "gt-c", "gt-c1", "gt-c2" }, cells(g, "UUID"));
        }

        [Fact]
        public void TreeRow_Expanded_KeepsThePagerOfTheTopLevel()
        {
            seed(("gx-a", "A", null), ("gx-b", "B", null), ("gx-c", "C", null), ("gx-a1", "A1", "gx-a"));
            var g = grid("gx-", column<DevGridColumn<Language>>(l => l.UUID, ListSortDirection.Ascending), pageSize: 2, tree: GridTree.Expand);

            // The first tree button belongs to gx-a on page one.
            g.Find("td.dev-grid-tree button").Click();

            Assert.Equal(new[] { "gx-a", "gx-a1", "gx-b" }, cells(g, "UUID"));
            // The child row is shown under its parent, but the pager still counts only the three
            // top-level rows.
            Assert.Equal("1 - 2 z 3", g.Find(".page-stats").TextContent);
        }

        /// <summary>
        /// An identifiable row of a load-more grid: five top-level rows, the first with one child.
        /// </summary>
        private record Row(int Key, int? Parent) : Elvavex.Common.IIdentifiable
        {
            /// <summary>
            /// The grid identifies a row by its Key.
            /// </summary>
            public object Id => Key;
        }

        private IRenderedComponent<DevGrid<Row>> loadMoreGrid() => bunit.Render<DevGrid<Row>>(p => p
            .Add(g => g.PageSize, 2)
            .Add(g => g.PagingType, GridPaging.LoadMore)
            .Add(g => g.TreeStyle, GridTree.Expand)
            .Add(g => g.OnGetDataAsync, c =>
            {
                // Rows 1 to 5 are top-level and row 11 is the child of row 1; each call returns
                // the level under c.Parent, or the top level when it is null.
                var level = Enumerable.Range(1, 5).Select(i => new Row(i, null)).Append(new Row(11, 1)).Where(r => r.Parent == c.Parent?.Key);
                // An unsorted or ascending request keeps the keys in order, and a descending one
                // reverses them.
                level = c.Sort == null || c.Direction == ListSortDirection.Ascending ? level : level.Reverse();
                // The top level is paged by c.Page, while a parent's children always come from
                // page 0 with the same page size.
                return Task.FromResult<IEnumerable<Row>>(new PagedList<Row>(level.ToList().AsQueryable(), c.Parent == null ? c.Page : 0, c.PageSize));
            })
            .Add(g => g.Columns, (RenderFragment)(b =>
            {
                b.OpenComponent<DevGridColumn<Row>>(0);
                b.AddComponentParameter(1, nameof(DevGridColumn<Row>.Property), (Expression<Func<Row, object>>)(r => r.Key));
                b.CloseComponent();
            })));

        [Fact]
        public void LoadMoreGrid_KeepsLoadMoreAfterAnExpand_AndSortsFromTheFirstPage()
        {
            var g = loadMoreGrid();
            // Expanding row 1 puts 11 under it on the first page of two top-level rows.
            g.Find("td.dev-grid-tree button").Click();
            Assert.Equal(new[] { "1", "11", "2" }, cells(g, "Key"));
            g.Find(".btn-load-more").Click();
            // Load more appends the next two top-level rows, 3 and 4, under the rows already
            // shown.
            Assert.Equal(new[] { "1", "11", "2", "3", "4" }, cells(g, "Key"));

            // Sorting reloads from the first page: rows 1 and 2, with 11 still shown under 1, and
            // the load-more button still present.
            g.Find("th a").Click();

            Assert.Equal(new[] { "1", "11", "2" }, cells(g, "Key"));
            Assert.NotEmpty(g.FindAll(".btn-load-more"));
        }

        [Fact]
        public void EditColumn_EditsTheRowInTheModal()
        {
            seed(("ge-1", "Slovenstina", null));
            var g = grid("ge-", column<DevGridEditColumn<Language>>(l => l.LanguageName));
            // The edit column shows the value in strong text, with a link that opens the dialog.
            Assert.Equal("Slovenstina", g.Find("td strong").TextContent);

            g.Find("td a").Click();
            modal.Find("input[name=LanguageName]").Change("Slovenčina");
            modal.FindAll("button").First(b => b.TextContent == "Potvrdit").Click();

            Assert.Equal("Slovenčina", stored("ge-1").LanguageName);
            // The cell shows the edited name without a new render call from the test.
            Assert.Equal(new[] { "Slovenčina" }, cells(g));
        }

        [Fact]
        public void ActionColumn_DeletesTheRowAfterConfirmation()
        {
            seed(("gd-1", "Maďarština", null), ("gd-2", "Finština", null));
            RenderFragment columns = b =>
            {
                b.AddContent(0, column<DevGridColumn<Language>>(l => l.UUID, ListSortDirection.Ascending));
                b.AddContent(1, column<DevGridActionColumn<Language>>(l => l.LanguageName));
            };
            var g = grid("gd-", columns);

            // The trash button is the icon's parent element; with the UUID order, the first one
            // belongs to gd-1.
            g.Find("i.fa-trash").ParentElement.Click();
            Assert.Contains("Opravdu chcete smazat", modal.Find(".modal-description").TextContent);
            // Only after "Ano" in the confirm dialog is the row deleted, from both the store and
            // the grid.
            modal.FindAll("button").First(b => b.TextContent == "Ano").Click();

            Assert.Null(stored("gd-1"));
            Assert.Equal(new[] { "gd-2" }, cells(g, "UUID"));
        }

        [Fact]
        public void NewAction_AddsARecord()
        {
            RenderFragment actions = b =>
            {
                b.OpenComponent<DevGridNewAction<Language>>(0);
                // OnInit gives the new record a UUID under this test's prefix, so the filtered
                // grid lists it once it is saved.
                b.AddComponentParameter(1, nameof(DevGridNewAction<Language>.OnInit), (Func<Language>)(() => new Language { UUID = "gn-1" }));
                b.CloseComponent();
            };
            var g = grid("gn-", column<DevGridColumn<Language>>(l => l.LanguageName), actions: actions);

            g.Find(".dev-grid-actions button").Click();
            modal.Find("input[name=LanguageName]").Change("Norština");
            modal.FindAll("button").First(b => b.TextContent == "Potvrdit").Click();

            Assert.Equal("Norština", stored("gn-1").LanguageName);
            Assert.Equal(new[] { "Norština" }, cells(g));
        }
    }
}
