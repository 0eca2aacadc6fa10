using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Elvavex.Contents
{
    /// <summary>
    /// One page of rows plus the paging numbers of the whole result.
    /// </summary>
    public class PagedList<T> : IPagedList, IEnumerable<T>
    {
        private List<T> items;

        /// <summary>
        /// Counts the query (unless totalCount is given) and loads the page's rows at once, so the
        /// query's context may be disposed afterwards.
        /// </summary>
        public PagedList(IQueryable<T> query, int pageIndex, int pageSize, int? totalCount = null)
        {
            PageIndex = pageIndex;
            PageSize = pageSize;
            TotalCount = totalCount ?? query.Count();
            items = query.Skip(pageIndex * pageSize).Take(pageSize).ToList();
        }

        /// <summary>
        /// The given rows are the page's rows.
        /// </summary>
        public PagedList(IEnumerable<T> pageItems, int pageIndex, int pageSize, int totalCount)
        {
            PageIndex = pageIndex;
            PageSize = pageSize;
            TotalCount = totalCount;
            items = pageItems.ToList();
        }

        public int TotalCount { get; }

        public int PageIndex { get; }

        public int PageSize { get; }

        public int PageCount => PageSize > 0 ? (TotalCount + PageSize - 1) / PageSize : 1;

        public IEnumerable<KeyValuePair<int, bool>> GetPages(int max)
        {
            if (PageCount <= max)
            {
                for (var i = 0; i < PageCount; i++)
                    yield return new KeyValuePair<int, bool>(i, true);
                yield break;
            }

            // First page, a window around the current page, last page; the gaps between them become
            // ellipses.
            var window = Math.Max(max - 4, 1);
            var last = PageCount - 1;
            var start = Math.Max(PageIndex - window / 2, 1);
            var end = start + window - 1;
            if (end > last - 1)
            {
                end = last - 1;
                start = Math.Max(end - window + 1, 1);
            }

            yield return new KeyValuePair<int, bool>(0, true);
            if (start == 2)
                yield return new KeyValuePair<int, bool>(1, true);
            else if (start > 2)
                yield return new KeyValuePair<int, bool>((1 + start - 1) / 2, false);
            for (var i = start; i <= end; i++)
                yield return new KeyValuePair<int, bool>(i, true);
            if (end == last - 2)
                yield return new KeyValuePair<int, bool>(last - 1, true);
            else if (end < last - 2)
                yield return new KeyValuePair<int, bool>((end + 1 + last - 1) / 2, false);
            yield return new KeyValuePair<int, bool>(last, true);
        }

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
