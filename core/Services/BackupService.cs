namespace Elvavex.Services
{
    /// <summary>
    /// Registered by the web layer.
    /// </summary>
    public class BackupService
    {
    }
}
