using Elvavex.Web.Components;
using Elvavex.Web.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Elvavex.Web.Models.Admin
{
    /// <summary>
    /// Options of one admin grid page of T.
    /// </summary>
    public class PageAdminOptions<T>
    {
        public string ModuleKey { get; set; }

        /// <summary>
        /// Property name and direction the grid is first sorted by.
        /// </summary>
        public Tuple<string, ListSortDirection> InitialSort { get; set; }

        public int PageSize { get; set; }

        public GridPaging PagingType { get; set; }

        /// <summary>
        /// Loads the grid rows; when null, the rows come from the content repository.
        /// </summary>
        public Func<DevGridService, DevGrid<T>, GetDataContext<T>, Task<IEnumerable<T>>> OnGetData { get; set; }
    }
}
