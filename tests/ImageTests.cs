/*
 * Checks the cached image URLs that ImageService builds and the files served at them, by fetching
 * each URL from the example host and decoding the bytes with NetVips. GetCachedImageUrl turns a
 * source path and a box size into a /cache URL whose file name carries the size, any option marks
 * and the output extension. The tests then compare the served dimensions, content type and pixels.
 * The host is shared through the "host" collection, so files copied into the example data stay
 * there for later tests.
 */
using System.Net;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Razor.TagHelpers;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Elvavex.Web.Tests
{
    /// <summary>
    /// Images through ImageService as AddImageService registers it, on the example's images.
    /// </summary>
    [Collection("host")]
    public class ImageTests
    {
        /// <summary>
        /// The three sources cover a theme image, a content item's attachment and a file under
        /// /files. Each gets its own prefix in the cache URL.
        /// </summary>
        const string ThemeImage = "/Cms_Data/Sites/base/Themes/default/images/header.jpg";
        const string ContentImage = "/Cms_Data/Contents/base/Schemas/Article/sample/~contents/photo.jpg";
        const string FilesImage = "/files/images/banner.png";

        private readonly ExampleHost host;

        public ImageTests(ExampleHost host)
        {
            this.host = host;
        }

        ImageService service(IServiceScope scope) => scope.ServiceProvider.GetRequiredService<ImageService>();

        /// <summary>
        /// Fetches the URL with a fresh client, requires status 200 and the given media type, then
        /// decodes the body into an image that the caller disposes.
        /// </summary>
        async Task<NetVips.Image> get(string url, string contentType)
        {
            var response = await host.CreateClient().GetAsync(url);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(contentType, response.Content.Headers.ContentType.MediaType);
            return NetVips.Image.NewFromBuffer(await response.Content.ReadAsByteArrayAsync());
        }

        [Fact]
        public async Task CachedImageUrl_ThemeContentAndFilesImages_ServeResizedImages()
        {
            using var scope = host.Services.CreateScope();
            var theme = service(scope).GetCachedImageUrl(ThemeImage, 200, 150);
            var content = service(scope).GetCachedImageUrl(ContentImage, 100, 100);
            var files = service(scope).GetCachedImageUrl(FilesImage, 75, 100, null, OutputFormat.WebP);

            // For a theme image the URL drops Cms_Data/Sites and Themes and appends the size:
            // header.jpg plus _200_150 plus .jpg. The 400×300 source fills 200×150 exactly.
            Assert.Equal("/cache/img/themes/base/default/images/header.jpg_200_150.jpg", theme);
            using (var image = await get(theme, "image/jpeg"))
                Assert.Equal((200, 150), (image.Width, image.Height));
            // For content, the schema and item folders are left out of the URL. The photo fits
            // inside 100×100 keeping its proportions, so 100 wide gives 75 high.
            Assert.Equal("/cache/img/contents/base/photo.jpg_100_100.jpg", content);
            using (var image = await get(content, "image/jpeg"))
                Assert.Equal((100, 75), (image.Width, image.Height));
            // Choosing WebP as the output format changes the extension to .webp and the served
            // type to image/webp.
            Assert.Equal("/cache/img/files/images/banner.png_75_100.webp", files);
            using (var image = await get(files, "image/webp"))
                Assert.Equal((75, 100), (image.Width, image.Height));
        }

        [Fact]
        public void CachedImageUrl_SecondCall_ReusesCachedFile()
        {
            var source = Path.Combine(host.CmsData, "Sites", "base", "Themes", "default", "images");
            // A copy under a new name keeps this test's cache entry apart from the header.jpg
            // entries that the other tests create.
            File.Copy(Path.Combine(source, "header.jpg"), Path.Combine(source, "reuse.jpg"));
            using var scope = host.Services.CreateScope();
            var first = service(scope).GetCachedImageUrl("/Cms_Data/Sites/base/Themes/default/images/reuse.jpg", 40, 30);

            // Without its source the cached file is still found, not replaced by the placeholder.
            File.Delete(Path.Combine(source, "reuse.jpg"));
            Assert.Equal(first, service(scope).GetCachedImageUrl("/Cms_Data/Sites/base/Themes/default/images/reuse.jpg", 40, 30));
        }

        [Fact]
        public async Task CachedImageUrl_MissingImage_GivesBlankPlaceholder()
        {
            using var scope = host.Services.CreateScope();
            // A missing source gives the placeholder URL and writes blank.jpg into
            // Cms_Data/Config. The served placeholder fits within the requested 50×50.
            var url = service(scope).GetCachedImageUrl("/files/images/missing.jpg", 50, 50);

            Assert.Equal("/cache/blank.jpg", url);
            Assert.True(File.Exists(Path.Combine(host.CmsData, "Config", "blank.jpg")));
            using var image = await get(url, "image/jpeg");
            Assert.True(image.Width <= 50 && image.Height <= 50);
        }

        [Fact]
        public async Task CachedImageUrl_OversizeLargerThanSource_OwnFileNotEnlarged()
        {
            using var scope = host.Services.CreateScope();
            // With Oversize set, the 800×600 box is larger than the 400×300 source. The URL gains
            // _oversize, but the served file keeps the source size.
            var url = service(scope).GetCachedImageUrl(ThemeImage, 800, 600, o => o.Oversize = true);

            Assert.Equal("/cache/img/themes/base/default/images/header.jpg_800_600_oversize.jpg", url);
            using var image = await get(url, "image/jpeg");
            Assert.Equal((400, 300), (image.Width, image.Height));
        }

        [Fact]
        public async Task CachedImageUrl_Watermark_ServesImageWithText()
        {
            using var scope = host.Services.CreateScope();
            // A watermark text adds _w to the file name, so the watermarked and plain versions are
            // cached side by side.
            var url = service(scope).GetCachedImageUrl(ThemeImage, 200, 150, o => o.WatermarkText = "Elvavex");

            Assert.Equal("/cache/img/themes/base/default/images/header.jpg_200_150_w.jpg", url);
            using var image = await get(url, "image/jpeg");
            using var plain = await get(service(scope).GetCachedImageUrl(ThemeImage, 200, 150), "image/jpeg");
            // The absolute pixel difference between the two 200×150 images must exceed 50
            // somewhere, which holds only where the text changed pixels.
            Assert.True((image - plain).Abs().Max() > 50);
        }

        [Fact]
        public void ImageTagHelper_WritesPictureWithCachedSources()
        {
            using var scope = host.Services.CreateScope();
            // The tag helper is called directly, with an empty attribute list, empty child content
            // and the unique id "id".
            var helper = new ImageTagHelper(service(scope)) { Src = ThemeImage, Width = 120, Height = 90, Alt = "Header" };
            var output = new TagHelperOutput("image", new TagHelperAttributeList(), (_, _) => Task.FromResult<TagHelperContent>(new DefaultTagHelperContent()));
            helper.Process(new TagHelperContext(new TagHelperAttributeList(), new Dictionary<object, object>(), "id"), output);

            var html = output.Content.GetContent();
            // The output is a picture holding a WebP source and a JPEG img fallback, both at
            // 120×90. The markup is matched exactly, spacing included.
            Assert.StartsWith("<picture", html);
            Assert.Contains("<source type=\"image/webp\"  srcset=\"/cache/img/themes/base/default/images/header.jpg_120_90.webp\" />", html);
            Assert.Contains("<img src=\"/cache/img/themes/base/default/images/header.jpg_120_90.jpg\" alt=\"Header\"", html);
        }

        [Fact]
        public void ResizeImageStream_ReturnsResizedImage()
        {
            using var scope = host.Services.CreateScope();
            using var source = File.OpenRead(Path.Combine(host.CmsData, "Contents", "base", "Schemas", "Article", "sample", "~contents", "photo.jpg"));
            // ResizeImageStream works on a stream and returns a stream. AsSource keeps the input
            // format, and the 80×80 box gives 80×60 for this photo.
            using var result = service(scope).ResizeImageStream(source, 80, 80, new ImageOptions(), OutputFormat.AsSource);

            using var image = NetVips.Image.NewFromStream(result);
            Assert.Equal((80, 60), (image.Width, image.Height));
        }
    }
}
