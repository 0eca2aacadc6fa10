/*
 * Sets an OnGetData callback on page admin options. The callback loads grid rows through
 * DevGridService after customizeSet has shaped the DbContext query.
 */
using Elvavex.Contents;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Elvavex.Sites;
using Elvavex.Web.Components;
using Elvavex.Web.Services;

namespace Elvavex.Web.Models.Admin
{
    public static class PageAdminOptionsHelper
    {
        /// <summary>
        /// The Obsolete attribute with error set to true means no compiled code can call this. The
        /// callback builds its data function with the captured gridService, not with the service
        /// argument it receives.
        /// </summary>
        [Obsolete("Implement with GetRepositoryData", true)]
        public static PageAdminOptions<TItem> WithCustomizedSet<TItem>(this PageAdminOptions<TItem> opts, DevGridService gridService, Func<DbContext, IQueryable<TItem>> customizeSet) where TItem : ContentBase
        {
            opts.OnGetData = (DevGridService service, DevGrid<TItem> grid, GetDataContext<TItem> context) =>
            {
                DevContentGrid<TItem> content_grid = grid as DevContentGrid<TItem>;
                Func<GetDataContext<TItem>, Task<IEnumerable<TItem>>> contentData = gridService.GetContentDataFunc(content_grid, customizeSet);
                return contentData(context);
            };
            return opts;
        }
    }
}
