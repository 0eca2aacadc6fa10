namespace Elvavex.Helpers
{
    /// <summary>
    /// Imported with "using static" by the web layer; it has no members in use.
    /// </summary>
    public static class LocalizationHelper
    {
    }
}
