/*
 * Runs an image pipeline on libvips through NetVips. Init loads the source into a holder object,
 * which the caller passes to every later step. Resize and Watermark swap the held image through
 * mutate. Save writes WebP or a format chosen from the source loader, and Finish disposes the
 * image, so Save must come before Finish. Crop is not supported and throws.
 */
using Elvavex.Helpers;
using Elvavex.Sites;
using NetVips;
using static NetVips.Enums;

namespace Elvavex.Web.Services
{
    public class NetVipsProcessor : IImageProcessor
    {
        /// <summary>
        /// Carries the current image between pipeline steps; Dispose also clears the reference, so
        /// a second Dispose does nothing.
        /// </summary>
        public class NetVipsProcessingInfo : IDisposable
        {
            public Image? Image { get; set; }

            public void Dispose()
            {
                Image?.Dispose();
                Image = null;
            }
        }
        static NetVipsProcessor()
        {
        }
        /// <summary>
        /// The mutation returns a new image, or null to leave the image unchanged. The old image is
        /// disposed only after the swap, so the mutation can still read info.Image while it runs.
        /// </summary>
        protected virtual void mutate(NetVipsProcessingInfo info, Func<Image, Image?> mutation)
        {
            Image? copy = mutation(info.Image!);
            if (copy != null)
            {
                Image? oldImage = info.Image;
                info.Image = copy;
                oldImage?.Dispose();
            }
        }
        public object Init(ImageProcessing img)
        {
            if (img.SourceStream == null && String.IsNullOrEmpty(img.SourceFile)) throw new System.Exception("Image source cannot be null.");
            if (img.DestStream == null && String.IsNullOrEmpty(img.DestFile)) throw new System.Exception("Image dest cannot be null.");
            NetVipsProcessingInfo info = new NetVipsProcessingInfo();
            // When both a stream and a file are set, the stream is used.
            info.Image = img.SourceStream == null ? Image.NewFromFile(img.SourceFile) : Image.NewFromStream(img.SourceStream);
            return info;
        }
        public void Crop(ImageProcessing img, object refObj)
        {
            throw new NotSupportedException("Crop is not supported.");
        }
        public void Resize(ImageProcessing img, object refObj)
        {
            NetVipsProcessingInfo info = (NetVipsProcessingInfo)refObj;
            mutate(info, (i) =>
            {
                // Only scales down, keeping the aspect ratio. A 4000x3000 image with a 1000x1000
                // limit gives scales 0.25 and 0.333, so 0.25 is used and the result is 1000x750.
                // An image within both limits is left unchanged.
                if (i.Width > img.Width || i.Height > img.Height)
                {
                    double widthScale = (double)img.Width / i.Width;
                    double heightScale = (double)img.Height / i.Height;
                    double scale = Math.Min(widthScale, heightScale);
                    return i.Resize(scale);
                }
                else return null;
            });
        }
        public void Watermark(ImageProcessing img, object refObj)
        {
            NetVipsProcessingInfo info = (NetVipsProcessingInfo)refObj;
            if (!string.IsNullOrEmpty(img.WatermarkText))
            {
                mutate(info, (i) =>
                {
                    // Renders the text as a single-band mask in the font "arial 10".
                    using (Image r = Image.Text(img.WatermarkText, "arial 10"))
                    {
                        // A constant 255 band of the same size, which becomes the grey value, so
                        // the watermark is white.
                        using (Image alpha = r.NewFromImage([255]))
                        {
                            // 127.5/255 is 0.5, so a full-intensity text pixel gets alpha 127 and
                            // the text is blended at about half opacity.
                            double opacity = 127.5;
                            using (Image wm = (r * (opacity / 255)).Cast(BandFormat.Uchar))
                            {
                                using (Image image = alpha.Bandjoin(wm))
                                {
                                    // Centres the watermark, but clamps it to at least 5 px from
                                    // the top-left. A watermark larger than the image therefore
                                    // sits at (5, 5).
                                    int x = (info.Image.Width - image.Width) / 2;
                                    int y = (info.Image.Height - image.Height) / 2;
                                    x = Math.Max(5, x);
                                    y = Math.Max(5, y);
                                    // Text images are multiband; tagged as grey with alpha, the watermark
                                    // is converted to the image's colour space by the composite.
                                    using (Image grey = image.Copy(interpretation: Interpretation.Bw))
                                        return i.Composite(grey, BlendMode.Over, x, y);
                                }
                            }
                        }
                    }
                });
            }
        }
        public void Finish(ImageProcessing img, object refObj)
        {
            NetVipsProcessingInfo info = (NetVipsProcessingInfo)refObj;
            // Releases the native image; calling Save afterwards throws, because Image is then
            // null.
            info.Dispose();
        }
        public void Save(ImageProcessing img, object refObj)
        {
            NetVipsProcessingInfo info = (NetVipsProcessingInfo)refObj;
            if (info.Image == null) throw new System.Exception("Image cannot be null.");
            switch (img.Format)
            {
                // Quality defaults to 100, and metadata is stripped from the output.
                case OutputFormat.WebP:
                    if (img.DestStream == null)
                        info.Image.Webpsave(img.DestFile, img.Quality ?? 100, lossless: false, effort: 4, keep: ForeignKeep.None);
                    else
                        info.Image.WebpsaveStream(img.DestStream, img.Quality ?? 100, lossless: false, effort: 4, keep: ForeignKeep.None);
                    break;
                case OutputFormat.AsSource:
                    {
                        // The loader name recorded by libvips decides the output: any loader
                        // containing "png" gives PNG, and every other source, such as WebP or GIF,
                        // is written as JPEG.
                        string loader = info.Image.Get("vips-loader").ToString().ToLower();
                        if (loader.Contains("png"))
                        {
                            if (img.DestStream == null)
                                info.Image.Pngsave(img.DestFile, compression: 6, interlace: false, palette: true, keep: ForeignKeep.None);
                            else
                                info.Image.PngsaveStream(img.DestStream, compression: 6, interlace: false, palette: true, keep: ForeignKeep.None);
                        }
                        else
                        {
                            if (img.DestStream == null)
                                info.Image.Jpegsave(img.DestFile, img.Quality ?? 100, optimizeCoding: true, interlace: true, subsampleMode: ForeignSubsample.Auto, keep: ForeignKeep.None);
                            else
                                info.Image.JpegsaveStream(img.DestStream, img.Quality ?? 100, optimizeCoding: true, interlace: true, subsampleMode: ForeignSubsample.Auto, keep: ForeignKeep.None);
                        }
                    }
                    break;
            }
        }
    }
}
