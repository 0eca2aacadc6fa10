/*
 * Carries one image job to an IImageProcessor: source and destination as file names or streams,
 * plus target size, format, watermark text and quality.
 */
using System.IO;

namespace Elvavex.Web.Services
{
    public class ImageProcessing
    {
        public Stream SourceStream { get; set; }
        public string SourceFile { get; set; }
        public OutputFormat Format { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string WatermarkText { get; set; }
        public string DestFile { get; set; }
        public Stream DestStream { get; set; }
        public int? Quality { get; set; }
    }
}
