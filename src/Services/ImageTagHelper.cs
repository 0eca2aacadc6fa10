using Microsoft.AspNetCore.Razor.TagHelpers;
using System.Collections.Generic;

namespace Elvavex.Web.Services
{
    /// <summary>
    /// &lt;image src="..." width="..." height="..." /&gt;: writes a &lt;picture&gt; with the image
    /// resized to the size (plus its WebP variant) through ImageService.
    /// </summary>
    public class ImageTagHelper : TagHelper
    {
        /// <summary>
        /// One image variant of the picture.
        /// </summary>
        public class ImageEntry
        {
            public string Url { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }
            public int MediaMinWidth { get; set; }
            public bool MainImage { get; set; }
            public bool AddWebP { get; set; }
        }

        private readonly ImageService imageService;

        public ImageTagHelper(ImageService imageService)
        {
            this.imageService = imageService;
        }

        public string Title { get; set; }
        public string ImageClass { get; set; }
        public string Alt { get; set; }

        /// <summary>
        /// URL and size of the main image.
        /// </summary>
        public string Src { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        internal List<ImageEntry> images = new List<ImageEntry>();

        public override void Process(TagHelperContext context, TagHelperOutput output)
        {
            if (!string.IsNullOrEmpty(Src))
                images.Add(new ImageEntry() { Url = Src, Width = Width, Height = Height, MainImage = true, AddWebP = true });

            output.TagName = null;
            output.Content.SetHtmlContent(imageService.RenderImageTag(this));
        }
    }
}
