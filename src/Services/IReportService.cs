/*
 * Writes a report, built from its definition and a model, as a PDF to a stream, optionally as a
 * preview.
 */
using Elvavex.Web.Models;
using System.IO;
using System.Threading.Tasks;

namespace Elvavex.Web.Services
{
    public interface IReportService
    {
        Task ReportAsPdf(ReportService reportManager, IReportConfig reportDefinition, object model, Stream outStream, bool preview);
    }
}
