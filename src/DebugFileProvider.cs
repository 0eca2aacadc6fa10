/*
 * Combines several physical directories into one read-only file provider. Each lookup tries the
 * providers in the order the directories were given and returns the first existing directory or
 * file, so an earlier directory hides the same subpath in later ones. Relative directories are
 * resolved against the CMS data path from Environment.Current. Change watching merges the tokens
 * of every provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;

namespace Elvavex.Web
{
    public class DebugFileProvider : IFileProvider
    {
        List<PhysicalFileProvider> providers = new List<PhysicalFileProvider>();

        /// <summary>
        /// With no directories the provider list stays empty, so every lookup returns a not-found
        /// result.
        /// </summary>
        public DebugFileProvider()
        {

        }

        public DebugFileProvider(params string[] directories)
        {
            providers = directories.Select(it => new PhysicalFileProvider(toAbsolute(it))).ToList();
        }

        string toAbsolute(string dir)
        {
            if (Path.IsPathRooted(dir))
                return dir;

            // Rooted paths were returned unchanged above; after the combine, GetFullPath
            // normalizes segments such as "..".
            dir = Path.Combine(Environment.Current.CmsDataPhysicalPath, dir);
            dir = Path.GetFullPath(dir);
            return dir;
        }

        public IDirectoryContents GetDirectoryContents(string subpath)
        {
            foreach (var provider in providers)
            {
                var contents = provider.GetDirectoryContents(subpath);

                if (contents != null && contents.Exists)
                    return contents;
            }
            return NotFoundDirectoryContents.Singleton;
        }

        public IFileInfo GetFileInfo(string subpath)
        {
            foreach (var provider in providers)
            {
                var contents = provider.GetFileInfo(subpath);

                if (contents != null && contents.Exists)
                    return contents;
            }
            return new NotFoundFileInfo(subpath);
        }

        public IChangeToken Watch(string filter)
        {
            return new CompositeChangeToken(providers.Select(it => it.Watch(filter)).ToList());
        }
    }

}
