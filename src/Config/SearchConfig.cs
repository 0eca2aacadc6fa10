using Elvavex.Config;
using Elvavex.Contents;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elvavex.Web.Config
{
    /// <summary>
    /// A registered search of content T: in its columns, or by a custom query.
    /// </summary>
    public class SearchConfig<T> : ISearchConfig where T : ContentBase
    {
        public SearchConfig(string key)
        {
            Key = key;
        }

        public string Key { get; }
        public SearchType SearchType { get; set; } = SearchType.Columns;

        /// <summary>
        /// 0 = no limit.
        /// </summary>
        public int MaxResults { get; set; }

        /// <summary>
        /// 0 = no paging.
        /// </summary>
        public int PageSize { get; set; }
        public string Language { get; set; }

        /// <summary>
        /// Searched columns, the first ranks first.
        /// </summary>
        public List<SearchColumn<T>> Columns { get; } = new List<SearchColumn<T>>();

        /// <summary>
        /// The query of SearchType.Custom: (query, context, term).
        /// </summary>
        public Func<IQueryable<T>, RepositoryDbContext, string, IQueryable<T>> CustomSearch { get; set; }

        public Func<string, IModuleConfig> OnGetItemModuleConfig { get; set; }

        public Func<T, string> OnGetItemTitle { get; set; }
    }
}
