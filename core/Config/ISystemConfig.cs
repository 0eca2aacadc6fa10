namespace Elvavex.Config
{
    /// <summary>
    /// Marks a system-wide configuration (not a per-site one).
    /// </summary>
    public interface ISystemConfig
    {
    }
}
