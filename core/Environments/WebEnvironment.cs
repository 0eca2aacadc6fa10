using System.IO;
using System.Runtime.InteropServices;
using Elvavex.Enums;

namespace Elvavex.Environments
{
    /// <summary>
    /// The environment of a web host: its web root, its Cms_Data folder and a data folder for
    /// logs and statistics (App_Data under the content root).
    /// </summary>
    public class WebEnvironment : IEnvironment
    {
        /// <param name="contentRootPath">The host's content root.</param>
        /// <param name="webRootPath">The host's web root; null means "wwwroot" under the content root.</param>
        /// <param name="cmsDataPath">The Cms_Data folder; Razor views stored there are found when it sits
        /// under the content root (as "Cms_Data").</param>
        public WebEnvironment(string contentRootPath, string webRootPath, string cmsDataPath, EnvironmentType environmentType, bool allowDebug)
        {
            WebRootPath = webRootPath ?? Path.Combine(contentRootPath, "wwwroot");
            CmsDataPhysicalPath = cmsDataPath;
            DataPath = Path.Combine(contentRootPath, "App_Data");
            EnvironmentType = environmentType;
            AllowDebug = allowDebug;
        }

        public string WebRootPath { get; }

        public string CmsDataPhysicalPath { get; }

        /// <summary>
        /// The folder MapDataPath maps into.
        /// </summary>
        public string DataPath { get; }

        public EnvironmentType EnvironmentType { get; }

        public bool AllowDebug { get; }

        public OSPlatform OSPlatform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? OSPlatform.Windows
            : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? OSPlatform.OSX
            : RuntimeInformation.IsOSPlatform(OSPlatform.FreeBSD) ? OSPlatform.FreeBSD
            : OSPlatform.Linux;

        /// <summary>
        /// "/x" (or "~/x") → under the web root; "/Cms_Data/x" → under the Cms_Data folder.
        /// </summary>
        public string MapVirtualPath(string virtualPath)
        {
            var path = virtualPath.TrimStart('~').Replace('\\', '/').TrimStart('/');
            var root = WebRootPath;

            if (path.StartsWith("Cms_Data/", System.StringComparison.OrdinalIgnoreCase) || path.Equals("Cms_Data", System.StringComparison.OrdinalIgnoreCase))
            {
                root = CmsDataPhysicalPath;
                path = path.Substring("Cms_Data".Length).TrimStart('/');
            }

            return Path.Combine(root, path.Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// A path relative to the data folder, e.g. "/logs/stats" → App_Data/logs/stats.
        /// </summary>
        public string MapDataPath(string relativePath)
        {
            var path = relativePath.TrimStart('~').Replace('\\', '/').TrimStart('/');
            return Path.Combine(DataPath, path.Replace('/', Path.DirectorySeparatorChar));
        }
    }
}
