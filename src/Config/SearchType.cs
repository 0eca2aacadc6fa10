namespace Elvavex.Web.Config
{
    /// <summary>
    /// Chooses how a search is carried out.
    /// </summary>
    public enum SearchType
    {
        /// <summary>
        /// Search in definde columns, using like operator.
        /// </summary>
        Columns,

        /// <summary>
        /// Search using a full text search, Fulltext Container mus be defined.
        /// </summary>
        FullText,

        /// <summary>
        /// Delegate custom implementation.
        /// </summary>
        Custom,
    }
}
