namespace Elvavex.Web.Config
{
    /// <summary>
    /// Chooses how a column search term is matched.
    /// </summary>
    public enum SearchColumnType
    {
        /// <summary>
        /// Exact match.
        /// </summary>
        Exact,

        /// <summary>
        /// Like 'XXXX%'.
        /// </summary>
        Start,

        /// <summary>
        /// Like '%XXXX%'
        /// </summary>
        Any,
    }
}
