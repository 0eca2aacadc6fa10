namespace Elvavex.Helpers
{
    /// <summary>
    /// Imported with "using static" by the web layer.
    /// </summary>
    public static class LocalizationHelper
    {
    }
}
