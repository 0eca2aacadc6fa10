using Elvavex.Contents;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Elvavex.Web.Components
{
    /// <summary>
    /// A grid over the content rows of one repository. Without OnGetDataAsync the rows are loaded
    /// by DevGridService.GetRepositoryData (in a tree grid, the children of the expanded row).
    /// </summary>
    public class DevContentGrid<T> : DevGrid<T> where T : ContentBase
    {
        [Inject]
        protected DevGridService devGridService { get; set; }

        /// <summary>
        /// Narrows the rows of the repository.
        /// </summary>
        [Parameter]
        public Func<IQueryable<T>, DbContext, IQueryable<T>> CustomFilter { get; set; }

        /// <summary>
        /// The repository of the rows; null = "base".
        /// </summary>
        [Parameter]
        public string RepositoryName { get; set; }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            if (OnGetDataAsync == null)
                OnGetDataAsync = getRepositoryData;
        }

        private Task<System.Collections.Generic.IEnumerable<T>> getRepositoryData(GetDataContext<T> context)
        {
            context.RepositoryName ??= RepositoryName;
            context.CustomQuery ??= CustomFilter;
            if (TreeStyle != GridTree.None && context.ParentFilter == null)
                context.ParentFilter = devGridService.ParentFilter(context.Parent);
            return devGridService.GetRepositoryData(context);
        }
    }
}
