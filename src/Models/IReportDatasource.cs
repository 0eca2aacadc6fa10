/*
 * Report data source set up from the report service, configuration and model, and able to prepare
 * preview data.
 */
using Elvavex.Web.Services;

namespace Elvavex.Web.Models
{
    public interface IReportDatasource
    {
        void Init(ReportService reportManager, IReportConfig reportDefinition, object modelRef);

        void PreparePreview(IReportConfig cfg, ReportService reportManager);
    }
}
