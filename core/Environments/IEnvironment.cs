using System.Runtime.InteropServices;
using Elvavex.Enums;

namespace Elvavex.Environments
{
    /// <summary>
    /// The host's folders and mode.
    /// </summary>
    public interface IEnvironment
    {
        /// <summary>
        /// The physical Cms_Data folder.
        /// </summary>
        string CmsDataPhysicalPath { get; }

        /// <summary>
        /// Physical path of a virtual path ("/x" under the web root, "/Cms_Data/x" under Cms_Data).
        /// </summary>
        string MapVirtualPath(string virtualPath);

        /// <summary>
        /// Physical path of a path relative to the data folder.
        /// </summary>
        string MapDataPath(string relativePath);

        OSPlatform OSPlatform { get; }

        bool AllowDebug { get; }

        EnvironmentType EnvironmentType { get; }
    }
}
