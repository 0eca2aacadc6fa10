namespace Elvavex.Web.Config
{
    /// <summary>
    /// Chooses which items a search covers with regard to localization.
    /// </summary>
    public enum LocalizedSearchType
    {
        /// <summary>
        /// Only localized items.
        /// </summary>
        LocalizedOnly,

        /// <summary>
        /// Items without localization.
        /// </summary>
        Base,

        /// <summary>
        /// Both.
        /// </summary>
        Both,
    }
}
