/*
 * Holds the image settings that ImageService reads: cache-name flags, watermark text, placeholder
 * image, default output format and encoder quality.
 */
using Elvavex.Config;

namespace Elvavex.Web.Services
{
    public class ImageOptions : ConfigBase, ISystemConfig
    {
        private OutputFormat? defaultImageFormat;

        public ImageOptions()
        {
            singleUUID = nameof(ImageOptions);
        }
        /// <summary>
        /// Adds "_oversize" to cache file names.
        /// </summary>
        public bool Oversize { get; set; }
        public bool AllowWebP { get; set; } = false;
        public string WatermarkText { get; set; }
        public string EmptyImageUrl { get; set; } = "/Cms_Data/Config/blank.jpg";
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = "<Ausstehend>")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1720:Bezeichner dürfen keine Typnamen enthalten", Justification = "<Ausstehend>")]
        public OutputFormat? DefaultImageFormat { get => defaultImageFormat; set => defaultImageFormat = value; }
        /// <summary>
        /// Passed as Quality to each ImageProcessing that ImageService builds.
        /// </summary>
        public int Quality { get; set; } = 95;

        /// <summary>
        /// True for any non-empty WatermarkText; this adds "_w" to cache names, and the same text
        /// makes imageProcessing apply a watermark.
        /// </summary>
        internal bool IsWatermark()
        {
            if (!string.IsNullOrEmpty(WatermarkText))
                return true;
            return false;
        }
    }
}
