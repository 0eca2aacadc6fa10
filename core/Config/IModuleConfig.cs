namespace Elvavex.Config
{
    /// <summary>
    /// The configuration of the module that renders an item.
    /// </summary>
    public interface IModuleConfig
    {
    }
}
