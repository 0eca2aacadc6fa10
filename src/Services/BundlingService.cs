using Elvavex.Sites;
using Elvavex.Web.Models.Mvc;
using Microsoft.Extensions.FileProviders;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Elvavex.Web.Services
{
    /// <summary>
    /// Writes the links of one location in their order. Consecutive links that allow bundling and
    /// whose files the file provider has are minified into one bundle file under
    /// /Cms_Data/~contents/bundles/ and written as one link; the others are written as they are.
    /// </summary>
    public abstract class BundlingService
    {
        public const string BundleFolder = "/Cms_Data/~contents/bundles/";

        private static readonly object bundleLock = new object();

        protected string extension;
        protected IFileProvider fileProvider;

        protected BundlingService(string extension, IFileProvider fileProvider)
        {
            this.extension = extension;
            this.fileProvider = fileProvider;
        }

        /// <summary>
        /// Minifies the content of the file at relativeUrl.
        /// </summary>
        protected abstract string uglify(string data, string relativeUrl);

        /// <summary>
        /// The HTML link of a bundle URL.
        /// </summary>
        protected abstract string getLink(string url);

        public void Render(TextWriter writer, IEnumerable<FrontLink> links, Site site, FrontLinkLocation location)
        {
            var selected = links
                .Where(it => it.Location == location && !string.IsNullOrEmpty(it.Url))
                .OrderBy(it => it.Order)
                .DistinctBy(it => it.Url.ToLowerInvariant())
                .ToList();

            var run = new List<(FrontLink link, IFileInfo file)>();
            foreach (var link in selected)
            {
                var file = link.AllowBundle ? getFile(link.Url) : null;
                if (file != null)
                {
                    run.Add((link, file));
                    continue;
                }
                writeBundle(writer, run, site, location);
                run.Clear();
                writer.WriteLine(link.Render(true));
            }
            writeBundle(writer, run, site, location);
        }

        /// <summary>
        /// The file of a local URL, or null when the provider does not have it.
        /// </summary>
        protected virtual IFileInfo getFile(string url)
        {
            if (fileProvider == null || !url.StartsWith("/") || url.StartsWith("//"))
                return null;
            var path = url.Split('?', '#')[0];
            var file = fileProvider.GetFileInfo(path);
            return file.Exists && !file.IsDirectory ? file : null;
        }

        private void writeBundle(TextWriter writer, List<(FrontLink link, IFileInfo file)> run, Site site, FrontLinkLocation location)
        {
            if (run.Count == 0)
                return;

            // The name changes with the files and their modification times, so an edited file
            // gives a new bundle.
            var key = string.Join("|", run.Select(it => it.link.Url + ";" + it.file.LastModified.UtcTicks));
            var hash = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(key))).Substring(0, 16).ToLowerInvariant();
            var url = BundleFolder + (site?.Name ?? "all") + "-" + location.ToString().ToLowerInvariant() + "-" + hash + "." + extension;

            var path = Environment.Current.MapVirtualPath(url);
            lock (bundleLock)
            {
                if (!File.Exists(path))
                {
                    var content = new StringBuilder();
                    foreach (var (link, file) in run)
                    {
                        using var reader = new StreamReader(file.CreateReadStream());
                        content.AppendLine(uglify(reader.ReadToEnd(), link.Url.Split('?', '#')[0]));
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, content.ToString());
                }
            }
            writer.WriteLine(getLink(url));
        }
    }
}
