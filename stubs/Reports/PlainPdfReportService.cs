// Stands in for a PDF report renderer, which the host hands in as IReportService: writes the
// report's HTML as plain text lines on one PDF 1.4 page. Compiled into the example (it needs the
// web layer's types), not into Elvavex.Stubs.
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Elvavex.Web.Models;
using Elvavex.Web.Services;

namespace Elvavex.Stubs.Reports
{
    /// <summary>
    /// Renders the report to HTML through the report service, strips the tags and writes each
    /// non-empty text line in Helvetica on one A4 page.
    /// </summary>
    public class PlainPdfReportService : IReportService
    {
        public async Task ReportAsPdf(ReportService reportManager, IReportConfig reportDefinition, object model, Stream outStream, bool preview)
        {
            var html = await reportManager.GetAsHtml(reportDefinition, model, preview);
            var text = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", ""));
            var lines = text.Split('\n').Select(it => it.Trim()).Where(it => it.Length > 0);

            var content = new StringBuilder("BT /F1 12 Tf 14 TL 50 800 Td\n");
            foreach (var line in lines)
                content.Append('(').Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
            content.Append("ET");
            var stream = Encoding.Latin1.GetBytes(content.ToString());

            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Length " + stream.Length + " >>\nstream\n" + Encoding.Latin1.GetString(stream) + "\nendstream"
            };

            // Byte offsets of the objects for the cross-reference table (Latin1: one byte a char).
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");

            var bytes = Encoding.Latin1.GetBytes(pdf.ToString());
            await outStream.WriteAsync(bytes);
        }
    }
}
