namespace Elvavex.Config
{
    /// <summary>
    /// The system configuration record; a host may store it as a subclass (see
    /// FilePersistableOverrideService).
    /// </summary>
    public class SystemConfig : ConfigBase, ISystemConfig
    {
        public SystemConfig()
        {
            singleUUID = nameof(SystemConfig);
        }
    }
}
