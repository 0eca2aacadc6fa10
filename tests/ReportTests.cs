/*
 * Gets ReportService from a fresh scope of the shared host. The Invoice config, found by name, is
 * rendered as HTML with a dictionary model and also written as a PDF to a virtual path. A config
 * built by hand with a DataFile is rendered with a null model, and its text comes from the site's
 * Contact view.
 */
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Elvavex.Web.Tests
{
    /// <summary>
    /// The example's report (Sites/base/Reports/Invoice) as HTML and as a PDF file written by the
    /// PDF writer the example hands in.
    /// </summary>
    [Collection("host")]
    public class ReportTests
    {
        private readonly ExampleHost host;

        public ReportTests(ExampleHost host)
        {
            this.host = host;
        }

        [Fact]
        public async Task Report_RendersAsHtmlAndAsPdfFile()
        {
            using var scope = host.Services.CreateScope();
            var reports = scope.ServiceProvider.GetRequiredService<ReportService>();
            var cfg = reports.Get("Invoice");
            var model = new Dictionary<string, object> { ["Number"] = "2024-17", ["Customer"] = "ACME", ["Total"] = "1250" };

            // Only the Customer entry of the model has to reach the markup for this check to pass.
            Assert.Contains("<p>Customer: ACME</p>", await reports.GetAsHtml(cfg, model, false));

            var file = await reports.GetAsPdfFile(cfg, model);
            // The result is a virtual path with one segment under /tmp ending in .pdf. It is
            // mapped to a disk path before its size is read.
            Assert.Matches("^/tmp/[^/]+\\.pdf$", file);
            Assert.True(new FileInfo(Elvavex.Environment.Current.MapVirtualPath(file)).Length > 0);
        }

        [Fact]
        public async Task Report_WithExternalDataFile_RendersThatSiteView()
        {
            using var scope = host.Services.CreateScope();
            var reports = scope.ServiceProvider.GetRequiredService<ReportService>();
            // DataFile names the site view to use, so no model values are needed and null is
            // passed.
            var cfg = new ReportConfig(new Elvavex.Sites.Site("base"), "Contact") { DataFile = "Contact" };

            Assert.Contains("<p>Write to us at info@example.test.</p>", await reports.GetAsHtml(cfg, null, false));
        }
    }
}
