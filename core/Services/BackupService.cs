namespace Elvavex.Services
{
    /// <summary>
    /// Registered by the web layer; nothing calls it.
    /// </summary>
    public class BackupService
    {
    }
}
