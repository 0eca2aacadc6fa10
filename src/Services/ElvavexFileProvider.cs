using Elvavex.Environments;
using Elvavex.Helpers;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using static System.Net.Mime.MediaTypeNames;
using Environment = Elvavex.Environments.Environment;

namespace Elvavex.Web.Services
{
    //https://learn.microsoft.com/en-us/aspnet/core/fundamentals/static-files?view=aspnetcore-9.0#serve-static-content-without-the-staticfileoptions-object
    //https://learn.microsoft.com/en-us/aspnet/core/fundamentals/static-files?view=aspnetcore-6.0
    public class ElvavexFileProvider : IFileProvider, IContentTypeProvider
    {
        IFileProvider rootProvider;
        Environments.IEnvironment environment;

        /// <summary>
        /// Static, so mappings added through AddContentTypeMapping apply to every instance. An
        /// extension that is already mapped keeps its first content type.
        /// </summary>
        static FileExtensionContentTypeProvider contentTypeProvider = new();
        public static void AddContentTypeMapping(string ext, string contentType) {
            if (!contentTypeProvider.Mappings.ContainsKey(ext)) contentTypeProvider.Mappings.Add(ext, contentType);
        }

        public ElvavexFileProvider(IFileProvider rootProvider, Environments.IEnvironment environment)
        {
            this.rootProvider = rootProvider;
            this.environment = environment;
        }
        public IDirectoryContents GetDirectoryContents(string subpath)
        {
            return rootProvider.GetDirectoryContents(subpath);
        }

        /// <summary>
        /// Case-insensitive. It matches "/Themes/&lt;one folder&gt;/", "/Scripts/" or "/~contents/"
        /// only when nothing after that point contains ".json". So "/Cms_Data/Themes/Blue/site.css"
        /// passes, while "/Cms_Data/Themes/Blue/cfg.json" and "/Cms_Data/Other/a.css" do not.
        /// </summary>
        static Regex cmsDataValidPaths = new Regex(@"/(Themes/[^/]*|Scripts|~contents)/(?!.*\.json)", RegexOptions.IgnoreCase);

        private bool isAllowedPath(string path)
        {
            if (cmsDataValidPaths.IsMatch(path)) return true;

            return false; 
        }


        [Obsolete("We using ZFS case insensitive")]
        public virtual string CheckOSFilePath(string path)
        {
            // On other platforms, or when the file already exists, the input path comes back
            // unchanged. Otherwise it walks the path from the root one segment at a time, matching
            // names case-insensitively. It returns the original path as soon as a segment cannot
            // be found.
            if (Environment.Current.OSPlatform == OSPlatform.Linux)
            {
                FileInfo check = new(path);
                if (!check.Exists) //Conter Font-Case problem
                {
                    string[] segments = check.FullName.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    string currentFolder = "/";


                    //moving folder by folder on the file path and check that the path exists in casesensetive manner
                    for (int i = 0; i < segments.Length; i++)
                    {
                        var seg = segments[i];
                        if (i == segments.Length - 1) //the segment may be file name
                        {
                            var corretFileNameCase = Directory.GetFiles(currentFolder).FirstOrDefault(it => Path.GetFileName(it).ToLower() == seg.ToLower());
                            if (corretFileNameCase == null)
                            {
                                if (Environment.Current.AllowDebug)
                                    Console.WriteLine($"EnvironmentBase.CheckOSFilePath: {path} not found in {currentFolder} ");

                                return path;
                            }
                            currentFolder = Path.Combine(currentFolder, corretFileNameCase); //for debuging
                            if (Environment.Current.AllowDebug)
                                Console.WriteLine($"EnvironmentBase.CheckOSFilePath: {path} => {currentFolder} ");
                            return currentFolder;
                        }
                        var corretFolderNameCase = Directory.GetDirectories(currentFolder).FirstOrDefault(it => Path.GetFileName(it).ToLower() == seg.ToLower());
                        if (corretFolderNameCase == null) return path;
                        currentFolder = Path.Combine(currentFolder, corretFolderNameCase);
                    }
                }
            }
            return path;
        }




        /// <summary>
        /// Checks run in order: the debug folder when AllowDebug is set, then Cms_Data, then the
        /// root provider. A Cms_Data path never reaches the root provider.
        /// </summary>
        public IFileInfo GetFileInfo(string subpath)
        {
            IFileInfo res;
            /* we use CMS Data Content folder as the "brain" of the CMS and we want to allow visitors just to some specific 
             * file types and folders. (json can include a json script as well).
             */

            if ((environment?.AllowDebug ?? false) && subpath.ToLower().StartsWith("/dev-debug-files/"))
            {
                //we have a files folder at the project root for debuging to use elvavex tag
                var fullPath = System.IO.Path.Combine("c:\\Elvavex\\Code\\ElvavexCoreCMS", subpath.Substring(17));
                var fileInfo = new FileInfo(fullPath);
                return new Microsoft.Extensions.FileProviders.Physical.PhysicalFileInfo(fileInfo);
            }
            else if (subpath.StartsWith("/Cms_Data/", StringComparison.OrdinalIgnoreCase))
            {
                // A rejected path comes back as NotFoundFileInfo, so static file middleware treats
                // it as missing rather than forbidden. A parent segment would lead out of the allowed
                // folder, so such a path is rejected too.
                if (!isAllowedPath(subpath) || subpath.Split('/', '\\').Contains(".."))
                    return new Microsoft.Extensions.FileProviders.NotFoundFileInfo(subpath);

                // The request path is split on both separators and recombined with the platform
                // separator before it is joined to CmsDataPhysicalPath.
                subpath = Path.Combine(CoreHelper.TrimPathStart.Replace(subpath, "").Split('/', '\\') );
                var filePath = Elvavex.Environments.Environment.Current.CmsDataPhysicalPath;
                var fileInfo = new FileInfo(Path.Combine((filePath!), subpath));
                return new Microsoft.Extensions.FileProviders.Physical.PhysicalFileInfo(fileInfo);
            }
            else
            {
                res = rootProvider.GetFileInfo(subpath);
                // Falls back to MapVirtualPath only for "/files/" paths that the root provider
                // does not have and that hold no parent segment.
                if (!res.Exists && subpath.StartsWith("/files/", StringComparison.OrdinalIgnoreCase) && !subpath.Split('/', '\\').Contains("..")) //include cse-insentive here because its from the code not URL
                {
                    var filePath = Environment.Current.MapVirtualPath(subpath);
                    var fileInfo = new FileInfo(filePath);
                    return new Microsoft.Extensions.FileProviders.Physical.PhysicalFileInfo(fileInfo);
                }
                else
                    return res;
            }
        }

        public IChangeToken Watch(string filter)
        {
            return rootProvider.Watch(filter);
        }

        /// <summary>
        /// Looks up the shared static mapping table, including any extensions added at runtime.
        /// </summary>
        public bool TryGetContentType(string subpath, out string contentType)
        {
            return contentTypeProvider.TryGetContentType(subpath, out contentType);
        }

    }
}
