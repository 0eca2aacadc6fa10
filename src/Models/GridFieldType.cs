namespace Elvavex.Web.Models
{
    /// <summary>
    /// Chooses how a grid column shows its value.
    /// </summary>
    public enum GridFieldType
    {
        None,
        Text,
        Numeric,
        Date,
        Time,
        DateTime,
        Check,
        Template,
        EditLink,
        /// <summary>
        /// Left out of the list grid.
        /// </summary>
        NoGrid,
    }
}
