namespace Elvavex.Web.Components.Editable
{
    /// <summary>
    /// Chooses how a lookup field offers its options to the user.
    /// </summary>
    public enum LookupType
    {
        /// <summary>
        /// Select or radiogroup
        /// </summary>
        Select,
        /// <summary>
        /// Custom autocomplete
        /// </summary>
        Autocomplete,
        /// <summary>
        /// Display text only
        /// </summary>
        DisplayOnly,
        /// <summary>
        /// Generic implementation - multi view container
        /// </summary>
        MultiCheck
    }
}
