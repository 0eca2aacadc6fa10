using System.Collections.Generic;

namespace Elvavex.Contents
{
    /// <summary>
    /// One page of a longer result.
    /// </summary>
    public interface IPagedList
    {
        /// <summary>
        /// The number of rows in the whole result.
        /// </summary>
        int TotalCount { get; }

        /// <summary>
        /// Zero-based index of this page.
        /// </summary>
        int PageIndex { get; }

        int PageSize { get; }

        int PageCount { get; }

        /// <summary>
        /// At most max page links: key is the page index, value false marks an ellipsis standing for
        /// skipped pages (its key is the middle one of them).
        /// </summary>
        IEnumerable<KeyValuePair<int, bool>> GetPages(int max);
    }
}
