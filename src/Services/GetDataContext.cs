/*
 * Holds the parameters of a paged, sorted query over T: a sort accessor and direction, page index
 * and size, a parent filter, a repository name and a parent item. It also carries two Entity
 * Framework Core hooks that take a DbContext, one building the base set and one reshaping the
 * query. By default the direction is ascending and page and page size are 0. The parameterless
 * constructor leaves RepositoryName null, while the full constructor defaults it to "base".
 */
using Elvavex.Common;
using Elvavex.Contents;
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace Elvavex.Web.Services
{
    public class GetDataContext<T>
    {
        public IPropertyAccessor<T> Sort { get; set; } = null;

        public ListSortDirection Direction { get; set; } = ListSortDirection.Ascending;

        public int Page { get; set; } = 0;

        public int PageSize { get; set; } = 0;

        public Expression<Func<T, bool>> ParentFilter { get; set; } = null;

        public string RepositoryName { get; set; } = null;

        public T Parent { get; set; }

        /// <summary>
        /// Returns query with custom includes that have to be disposed after descendants are created.
        /// </summary>
        public Func<IQueryable<T>, Microsoft.EntityFrameworkCore.DbContext, IQueryable<T>> CustomQuery { get; set; } = null;

        /// <summary>
        /// Delegate that customize set. Usefull to Include(..) 
        /// </summary>
        public Func<Microsoft.EntityFrameworkCore.DbContext, IQueryable<T>> CustomizeSet { get; set; } = null;

        public GetDataContext()
        {

        }

        /// <summary>
        /// Every property except Parent is set here, so Parent must be assigned separately when it
        /// is needed.
        /// </summary>
        public GetDataContext(IPropertyAccessor<T> sort, ListSortDirection direction, Expression<Func<T, bool>> parentFilter,
                            Func<IQueryable<T>, Microsoft.EntityFrameworkCore.DbContext, IQueryable<T>> custom, int page = 0, int pageSize = 0,
                            string repository = "base", Func<Microsoft.EntityFrameworkCore.DbContext, IQueryable<T>> customizeSet = null)
        {
            this.Sort = sort;
            this.Direction = direction;
            this.ParentFilter = parentFilter;
            this.CustomQuery = custom;
            this.Page = page;
            this.PageSize = pageSize;
            this.RepositoryName = repository;
            this.CustomizeSet = customizeSet;
        }

    }
}
