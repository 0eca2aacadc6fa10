/*
 * Pairs a front component's module key with its module configuration.
 */
using Elvavex.Config;

namespace Elvavex.Web.Components {
    public interface IFrontComponentConfig {
        string ModuleKey { get; }
        IModuleConfig Config { get; }
    }
}
