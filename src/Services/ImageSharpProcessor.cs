/*
 * Wraps ImageSharp behind IImageProcessor. Init decodes the source stream and returns an
 * ImageSharpProcessingInfo holding the image and its detected format. Callers pass that object
 * back as refObj to Resize, Watermark, Save and Finish, which cast it back, so Init must run
 * first. Finish disposes the image, so it must come last.
 */
using System;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Processing;
using SixLabors.ImageSharp.Drawing.Processing;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.Fonts;

namespace Elvavex.Web.Services
{
    public class ImageSharpProcessor : IImageProcessor
    {
        public class ImageSharpProcessingInfo
        {
            public Image Image { get; set; }
            /// <summary>
            /// A field rather than a property, because Init passes it as an out argument to
            /// Image.Load.
            /// </summary>
            public IImageFormat SourceFormat;
        }

        public object Init(ImageProcessing img)
        {
            if (img.SourceStream == null) { throw new Exception("Image source cannot be null."); }
            var res = new ImageSharpProcessingInfo();

            res.Image = Image.Load(img.SourceStream, out res.SourceFormat);

            return res;
        }

        public void Crop(ImageProcessing img, object refObj)
        {
            throw new NotSupportedException();
        }

        public void Resize(ImageProcessing img, object refObj)
        {
            var r = (ImageSharpProcessingInfo)refObj;
            r.Image.Mutate(i =>
            {
                var sz = i.GetCurrentSize(); // Current size of your image.
                // Only shrinks: an image already within both bounds is left untouched.
                if (sz.Width > img.Width || sz.Height > img.Height)
                {
                    // Max keeps the aspect ratio inside the box, e.g. 4000x3000 into 800x800
                    // becomes 800x600.
                    i.Resize(new ResizeOptions
                    {
                        Mode = ResizeMode.Max,
                        Size = new Size(img.Width, img.Height) // The image will now fit in this size.
                    });
                }
            });
        }
        public void Watermark(ImageProcessing img, object refObj)
        {
            var r = (ImageSharpProcessingInfo)refObj;
            Font font = SystemFonts.CreateFont("Arial", 10);
            r.Image.Mutate(new Action<IImageProcessingContext>(i =>
            {
                var sz = i.GetCurrentSize(); // Current size of your image.
                var color = Rgba32.ParseHex("ffffff50"); // Color and transparency.

                // Measured at size 10 so the ratio below can scale it.
                FontRectangle textSize = TextMeasurer.Measure(img.WatermarkText, new RendererOptions(font));

                // Fits the text to the tighter dimension. For example, a 1000x500 image with text
                // measuring 100x20 gives min(10, 25) = 10, so the font becomes size 100.
                var scalingFactor = Math.Min(sz.Width / textSize.Width, sz.Height / textSize.Height);
                var scaledFont = new Font(font, scalingFactor * font.Size);

                // Integer division, so odd sizes round down, e.g. width 1001 gives x = 500.
                PointF center = new PointF(sz.Width / 2, sz.Height / 2);

                var textGraphicOptions = new TextGraphicsOptions
                {
                    TextOptions =
                    {
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    }
                };
                i.DrawText(textGraphicOptions, img.WatermarkText, scaledFont, color, center);
            }));

        }

        public void Finish(ImageProcessing img, object refObj)
        {
            var r = (ImageSharpProcessingInfo)refObj;
            r.Image.Dispose();
            r.Image = null;
            // Frees the pooled buffers ImageSharp keeps after the dispose above, then forces a
            // collection.
            Configuration.Default.MemoryAllocator.ReleaseRetainedResources();
            System.GC.Collect();
        }
        public void Save(ImageProcessing img, object refObj)
        {
            var r = (ImageSharpProcessingInfo)refObj;

            var _format = r.SourceFormat;

            IImageEncoder _encoder = null;
            switch (img.Format)
            {
                case OutputFormat.WebP:
                    _encoder = new Shorthand.ImageSharp.WebP.WebPEncoder() { Quality = img.Quality };
                    break;
                case OutputFormat.AsSource:
                    switch (_format)
                    {
                        // Only PNG sources stay PNG, and the PNG encoder ignores Quality.
                        case SixLabors.ImageSharp.Formats.Png.PngFormat _:
                            _encoder = new SixLabors.ImageSharp.Formats.Png.PngEncoder() { };
                            break;
                        // Any other source format is re-encoded as JPEG at the requested quality.
                        default: _encoder = new SixLabors.ImageSharp.Formats.Jpeg.JpegEncoder() { Quality = img.Quality }; break;
                    }
                    break;
            }

            r.Image.Save(img.DestStream, _encoder);
        }
    }
}
