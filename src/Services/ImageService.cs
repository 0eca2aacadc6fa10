/*
 * Turns a source image URL into the URL of a resized copy under /cache, generating the copy
 * through the IImageProcessor service on first request and reusing it afterwards. Cache paths are
 * derived by regex from the source URL, size, option flags and format, so the same inputs map to
 * the same file. Generation runs one image at a time behind a static semaphore. RenderImageTag
 * builds a picture element from these cached URLs, and ClearCache deletes the files beside a
 * cached copy.
 */
using Elvavex.Config;
using Elvavex.Helpers;
using Elvavex.Services;
using Microsoft.AspNetCore.Hosting;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Elvavex.Web.Services
{
    public class ImageService : FileService
    {
        private ImageOptions imageOptions;
        /// <summary>
        /// One permit shared by all instances, so only one image is generated at a time; waiters
        /// give up after SemaphoreTimeout milliseconds.
        /// </summary>
        private static SemaphoreSlim semaphore = new SemaphoreSlim(1);
        public static int SemaphoreTimeout = 30000;

        /// <summary>
        /// getCacheUrl tries these in the order contents, themes, files; each captures the parts
        /// that become the cache path.
        /// </summary>
        protected Regex cms_contents_img = new Regex("~?/?(files|Cms_Data)/Contents/(?<repo>.*)/(Folders|Schemas)/.*/~contents/(?<img>.*)", RegexOptions.IgnoreCase);
        protected Regex cms_themes_img = new Regex("~?/?Cms_Data/Sites/(?<repo>.*)/Themes/(?<img>.*)", RegexOptions.IgnoreCase);
        protected Regex cms_files_img = new Regex("~?/?(files)(?<path>.*)/(?<img>.*)", RegexOptions.IgnoreCase);

        public ImageService()
        {
            // Options are loaded once per instance; callers change a Clone of them, not this
            // field.
            imageOptions = new ImageOptions().AsActualOrCreate<ImageOptions>();
        }

        public virtual bool ImageExist(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return false;
            url = checkImageUrl(url);
            return base.FileExist(url);
        }

        protected virtual string checkImageUrl(string imgUrl)
        {
            // Drops a URL fragment; for example, "a.png#top" becomes "a.png".
            if (imgUrl.Contains("#")) imgUrl = imgUrl.Substring(0, imgUrl.IndexOf("#"));
            return imgUrl;
        }

        /// <summary>
        /// Builds a lower-cased path plus "_width_height", an optional "_oversize" and "_w", and
        /// the output extension. For example, "/Cms_Data/Sites/main/Themes/img/logo.png" at
        /// 200x100, with no flags and AsSource, matches the themes pattern with repo "main" and img
        /// "img/logo.png". That gives "/cache/img/themes/main/img/logo.png_200_100.png". A URL that
        /// matches no pattern throws.
        /// </summary>
        protected virtual string getCacheUrl(string imgUrl, int imgWidth, int imgHeight, ImageOptions o, OutputFormat format)
        {
            if (string.IsNullOrEmpty(imgUrl) || imgUrl == o.EmptyImageUrl) return "/cache/blank.jpg";

            if (format == OutputFormat.Undefined) format = OutputFormat.AsSource;
            var ext = Path.GetExtension(imgUrl);
            switch (format)
            {
                // Only WebP changes the extension; every other format keeps the source's
                // extension.
                case OutputFormat.WebP:
                    ext = ".webp";
                    break;
            }
            var postfix = "_" + imgWidth.ToString() + "_" + imgHeight.ToString() + (o.Oversize ? "_oversize" : "") + (o.IsWatermark() ? "_w" : "") + ext;

            var m = this.cms_contents_img.Match(imgUrl);
            if (m.Success) return string.Format("/cache/img/contents/{0}/{1}{2}", m.Groups["repo"].Value, m.Groups["img"].Value, postfix).ToLower();

            m = this.cms_themes_img.Match(imgUrl);
            if (m.Success) return string.Format("/cache/img/themes/{0}/{1}{2}", m.Groups["repo"].Value, m.Groups["img"].Value, postfix).ToLower();

            if (imgUrl.ToLower().StartsWith("/config/")) return string.Format("/cache/img/{0}{1}", imgUrl, postfix).ToLower();
            m = this.cms_files_img.Match(imgUrl);
            if (m.Success) return string.Format("/cache/img/files/{0}/{1}{2}", m.Groups["path"].Value, m.Groups["img"].Value, postfix).ToLower();

            throw new NotImplementedException("Image path " + imgUrl + " is not implemented.");
        }

        /// <summary>
        /// Returns the cache URL, creating the file first if it is missing. Failures outside
        /// resizing return "ERROR: " plus the message instead of throwing.
        /// </summary>
        public string GetCachedImageUrl(string imgUrl, int imgWidth, int imgHeight, Action<ImageOptions> changeOptions = null,  OutputFormat format = OutputFormat.Undefined)
        {
            var o = imageOptions.Clone();
            if (changeOptions != null) changeOptions(o);

            // An empty URL is served as the placeholder; changeOptions is not passed on, so the
            // placeholder uses the stored options.
            if (string.IsNullOrEmpty(imgUrl)) return GetCachedImageUrl(o.EmptyImageUrl, imgWidth, imgHeight, null, OutputFormat.Undefined);
            imgUrl = checkImageUrl(imgUrl);
            if (format == OutputFormat.Undefined) format = o.DefaultImageFormat ?? OutputFormat.AsSource;
            var url = getCacheUrl(imgUrl, imgWidth, imgHeight, o, format);
            // Collapses duplicate slashes; backslashes are turned into slashes only while a "//"
            // is present.
            while (url.Contains("//"))
            {
                url = url.Replace("\\", "/").Replace("//", "/");
            }
            
            // check url is not thread safe
            if (FileExist(url)) return url;

            var acquired = false;
            try
            {
                // Wait returns false after the timeout, and the thrown exception becomes an
                // "ERROR: " result in the catch below.
                if (!semaphore.Wait(SemaphoreTimeout)) throw new Exception("Timeout on Image processing.");
                acquired = true;

                // A missing source is replaced by the placeholder, and the embedded blank.jpg is
                // written to the placeholder's path if it is absent.
                if (string.IsNullOrEmpty(imgUrl) || !FileExist(imgUrl))
                {
                    var mappedPath = MapVirtualPath(o.EmptyImageUrl.Replace("\\", "/"));
                    if (!IOHelper.FileExists(mappedPath)) IOHelper.SaveToFile(GetType().Assembly.GetManifestResourceStream("Elvavex.Web.Resources.blank.jpg"), mappedPath, false);
                    // The permit is released before recursing, because the recursive call waits on
                    // the same single-permit semaphore; acquired is cleared so finally does not
                    // release it twice.
                    semaphore.Release();
                    acquired = false;
                    return GetCachedImageUrl(o.EmptyImageUrl, imgWidth, imgHeight, null, OutputFormat.Undefined);
                }

                var fs = GetInfo(url);
                if (!fs.Directory.Exists) fs.Directory.Create();

                var srcFs = GetInfo(imgUrl);

                try
                {
                    ResizeImage(srcFs.FullName, fs.FullName, imgWidth, imgHeight, o, format);
                } 
                catch(Exception exResize)
                {
                    // A failed resize removes any partial output so the FileExist fast path does
                    // not serve it; the URL is still returned.
                    if (fs.Exists) fs.Delete();
                    exResize.LogException<ImageService>();
                }
                return url;
            }
            catch (Exception ex)
            {
                ex.LogException<ImageService>();
                return "ERROR: " + ex.Message;
            }
            finally
            {
                if (acquired) semaphore.Release();
            }
        }

        public Stream ResizeImageStream(Stream srcFile, int imgWidth, int imgHeight, ImageOptions o, OutputFormat format)
        {
            // Resizes into a new MemoryStream, rewound to position 0 so the caller reads it from
            // the start; the caller owns the returned stream.
            var resultStream = new MemoryStream();
            var img = new ImageProcessing
            {
                SourceStream = srcFile,
                DestStream = resultStream,
                Width = imgWidth,
                Height = imgHeight,
                WatermarkText = o.WatermarkText,
                Format = format,
                Quality = o.Quality
            };
            ResizeImage(img, (processor, i, pRef) => processor.Save(i, pRef));
            resultStream.Position = 0;

            return resultStream;
        }

        public void ResizeImage(string srcFileName, string dstFileName, int imgWidth, int imgHeight, ImageOptions o, OutputFormat format, Action<IImageProcessor, ImageProcessing, object> finishAction = null)
        {
            var img = new ImageProcessing
            {
                SourceFile = srcFileName,
                DestFile = dstFileName,
                Width = imgWidth,
                Height = imgHeight,
                WatermarkText = o.WatermarkText,
                Format = format,
                Quality = o.Quality
            };
            // The default finish step saves the result through the processor.
            if (finishAction == null) finishAction = (IImageProcessor processing, ImageProcessing img, object pRef) => processing.Save(img, pRef);
            ResizeImage(img, finishAction);
        }

        /// <summary>
        /// Runs Init, the processing steps and finishAction on one processor, passing the object
        /// returned by Init to every call. Errors in Init or processing are rethrown as a new
        /// exception whose message names the source file. Finish runs after finishAction even when
        /// finishAction throws.
        /// </summary>
        public void ResizeImage(ImageProcessing img, Action<IImageProcessor, ImageProcessing, object> finishAction = null)
        {
            var processor = Environment.GetService<IImageProcessor>();
            object pRef = null;
            try
            {
                pRef = processor.Init(img);
                imageProcessing(processor, img, pRef);
            } 
            catch(Exception ex)
            {
                throw new Exception("Error processing image: '" + img.SourceFile + "' : " + ex.Message);
            }
            try
            {
                finishAction?.Invoke(processor, img, pRef);
            }
            finally
            {
                processor.Finish(img, pRef);
                pRef = null;
                img = null;
            }
        }

        protected virtual void imageProcessing(IImageProcessor processing, ImageProcessing img, object pRef)
        {
            // Resize is called first; Watermark is called afterwards, and only for non-empty text.
            processing.Resize(img, pRef);
            if (!string.IsNullOrEmpty(img.WatermarkText)) processing.Watermark(img, pRef);
        }

        /// <summary>
        /// Builds a picture element. Each non-main image becomes a source with its cached URL and
        /// MIME type, WebP sources are added when allowed, and the main image is written last as
        /// the img fallback. The changed options decide only AllowWebP; the cached URLs use the
        /// stored options.
        /// </summary>
        internal string RenderImageTag(ImageTagHelper helper, Action<ImageOptions> changeOptions = null)
        {
            var o = imageOptions.Clone();
            if (changeOptions != null) changeOptions(o);

            var sb = new StringBuilder();
            var title = string.IsNullOrEmpty(helper.Title) ? "" : "title=\"" + helper.Title + "\"";
            sb.AppendLine($"<picture {title}>");
            var baseClass = string.IsNullOrEmpty(helper.ImageClass) ? "" : "class=\"" + helper.ImageClass + "\"";
            foreach (var src in helper.images)
            {
                var media = src.MediaMinWidth > 0 ? $"media=\"(min-width:{src.MediaMinWidth}px)\"" : "";
                if (!src.MainImage)
                {
                    var encimg = GetCachedImageUrl(src.Url, src.Width, src.Height);
                    var timg = GetMimeType(encimg);
                    sb.AppendLine($"<source type=\"{timg}\" {media} srcset=\"{encimg}\" />");
                }
                // Applies to the main image as well, and skips URLs that already end in webp.
                if (o.AllowWebP && src.AddWebP && !src.Url.ToLower().EndsWith("webp"))
                    sb.AppendLine($"<source type=\"image/webp\" {media} srcset=\"{GetCachedImageUrl(src.Url, src.Width, src.Height, null, OutputFormat.WebP)}\" />");
            }
            var main = helper.images.FirstOrDefault(it => it.MainImage);
            if (main != null) sb.AppendLine($"<img src=\"{GetCachedImageUrl(main.Url, main.Width, main.Height)}\" alt=\"{helper.Alt}\" {baseClass} />");
            sb.AppendLine("</picture>");
            return sb.ToString();
        }

        private string GetMimeType(string imageUrl)
        {
            var url = checkImageUrl(imageUrl);
            // A url without an extension, such as an "ERROR: " result, or with an unknown one gives
            // an empty type, so browsers skip that source and the picture still renders.
            var fileEXT = Path.GetExtension(url);
            switch (fileEXT.ToLower().Trim())
            {
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".png":
                    return "image/png";
                case ".webp":
                    return "image/webp";
                case ".gif":
                    return "image/gif";
                default:
                    return "";
            }
        }

        /// <summary>
        /// 删除此图片的缓存.
        /// </summary>
        /// <param name="imgUrl"></param>
        public virtual void ClearCache(string imgUrl)
        {
            var ext = Path.GetExtension(imgUrl);
            string cachedUrl = this.GetCachedImageUrl(imgUrl, 1, 1);
            // Strips "_1_1" plus the extension, then the file name, which leaves the cache
            // directory. For example, ".../logo.png_1_1.png" loses 8 characters to become
            // ".../logo.png", then is cut at the last slash. This assumes the stored options add
            // no "_oversize" or "_w" and keep the source extension.
            cachedUrl = cachedUrl.Substring(0, cachedUrl.Length - ext.Length - 4);
            var i = cachedUrl.LastIndexOf("/");
            cachedUrl = cachedUrl.Substring(0, i);

            try
            {
                cachedUrl = Environment.Current.MapVirtualPath(cachedUrl);

                DirectoryInfo dirInfo = new DirectoryInfo(cachedUrl);
                FileInfo[] files = dirInfo.GetFiles();

                // Every file in that directory is deleted, not only this image's variants; a file
                // that cannot be deleted is skipped.
                foreach (FileInfo f in files)
                {
                    try
                    {
                        if (f.Exists)
                        {
                            f.Delete();
                        }
                    }
                    // Eats the exception if we're unable to delete any of the cached items
                    catch (Exception)
                    {
                    }
                }
            }
            catch(Exception e)
            {
                // A failure to map or list the directory is logged, not thrown.
                e.LogException<ImageService>();
            }
        }

    }
}
