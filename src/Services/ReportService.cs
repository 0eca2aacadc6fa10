/*
 * Stores report definitions and their sources through FilePersistableServiceBase and produces
 * reports from them. HTML is rendered by the view render service from the report's view path. PDF
 * output is delegated to one of the registered IReportService implementations, chosen per
 * definition. GetReportModel and the preview branch of GetAsHtml supply a model from the
 * definition's ModelType when the caller has none.
 */
using Elvavex.Config;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Web.Models;
using Microsoft.Extensions.Caching.Memory;
using System.Text;
using System.Text.Json;

namespace Elvavex.Web.Services;

public class ReportService : FilePersistableServiceBase<ReportConfig>
{
    private IViewRenderService renderService;

    /// <summary>
    /// When set, used instead of the first registered report service for definitions without
    /// ImplementationType.
    /// </summary>
    public static IReportService DefaulReportService { get; set; }

    public ReportService(ConfigSerializer serializer, ConfigPaths cfgPath, IMemoryCache cache, IViewRenderService renderService)
        : base(serializer, cfgPath, cache)
    {
        this.renderService = renderService;
    }

    /// <summary>
    /// Looks the definition up by name within the given site, "base" by default.
    /// </summary>
    public ReportConfig Get(string reportName, string siteName = "base")
    {
        return Get(new ReportConfig(new Sites.Site(siteName), reportName));
    }
    public string GetReportSourceAsString(IReportConfig cfg)
    {
        using var src = GetReportSource(cfg);
        if (src == null) return null;
        using (StreamReader rd = new StreamReader(src))
        {
            return rd.ReadToEnd();
        }
    }

    public Stream GetReportSource(IReportConfig cfg)
    {
        if (cfg is not ReportConfig) throw new NotImplementedException($"Reportmanager cannot handle config of type {cfg.GetType()}");

        var datafile = "";
        // Definitions with an external DataFile always make this method throw. Otherwise the
        // stored data file is opened, or null is returned when it does not exist.
        if (!string.IsNullOrEmpty(cfg.DataFile))
        {
            datafile = cfg.DataFile;

            throw new Exception($"Cannot get data for report {((ReportConfig)cfg).UUID} from external file {cfg.DataFile}.");
        }

        datafile = GetDataFilePath((ReportConfig)cfg);
        if (File.Exists(datafile)) return File.OpenRead(datafile);
        return null;
    }

    public void SetReportSource(ReportConfig cfg, string data, Encoding encoding = null)
    {
        // Text is stored as UTF-8 unless another encoding is given.
        var enc = encoding ?? System.Text.Encoding.UTF8;
        var bt = enc.GetBytes(data);
        using (var ms = new MemoryStream(bt))
        {
            SetReportSource(cfg, ms);
        }
    }

    public void SetReportSource(ReportConfig cfg, Stream data)
    {
        // Stored sources are only for reports without an external DataFile.
        if (!string.IsNullOrEmpty(cfg.DataFile)) throw new Exception("Cannot set data for report " + cfg.UUID + " if has external file.");
        SetData(cfg, data);
    }

    /// <summary>
    /// Shared by all instances and filled once, on first use under the lock, with every registered
    /// IReportService.
    /// </summary>
    static IEnumerable<IReportService> reportServices = null;
    static object servicesLocker = new object();
    private IReportService getService(ReportConfig cfg)
    {
        lock (servicesLocker)
        {
            if (reportServices == null)
                reportServices = Environment.GetService<IEnumerable<IReportService>>(null, false).ToList();
        }

        var res = DefaulReportService ?? reportServices.FirstOrDefault();

        // A named ImplementationType replaces the default and is matched by full type name first,
        // then by short name. No match throws, even when a default exists.
        if (!string.IsNullOrEmpty(cfg.ImplementationType))
        {
            res = reportServices.FirstOrDefault(it => it.GetType().FullName == cfg.ImplementationType)
                ?? reportServices.FirstOrDefault(it => it.GetType().Name == cfg.ImplementationType);
        }

        if (res == null) throw new Exception("Cannot find registered report service for report " + cfg.UUID);

        return res;
    }

    /// <summary>
    /// Render report to HTML string
    /// </summary>
    /// <param name="cfg"></param>
    /// <param name="model"></param>
    /// <param name="preview"></param>
    /// <returns></returns>

    public Task<string> GetAsHtml(IReportConfig cfg, object model, bool preview)
    {

        string viewSrc;
        // An external DataFile is a view of the site, rendered below; GetReportSource reads only
        // the stored source.
        if (string.IsNullOrEmpty(cfg.DataFile))
            using (StreamReader rd = new StreamReader(GetReportSource(cfg)))
            {
                viewSrc = rd.ReadToEnd();
            }

        // For a preview without a model, ModelType is instantiated from the PreviewData JSON or
        // from "{}". A datasource model then prepares its own preview data.
        if (model == null & preview && !string.IsNullOrEmpty(cfg.ModelType))
        {
            var t = Elvavex.Helpers.ReflectionHelper.FindType(cfg.ModelType);
            model = JsonSerializer.Deserialize(!string.IsNullOrEmpty(cfg.PreviewData) ? cfg.PreviewData : "{}", t);
            if (model is IReportDatasource ds) ds.PreparePreview(cfg, this);
        }

        // An external DataFile is used as the view path directly; otherwise the stored file's path
        // relative to the site is used.
        var viewPath = cfg.DataFile;
        if (string.IsNullOrEmpty(viewPath))
        {
            viewPath = GetRelativeDataFilePath((ReportConfig)cfg);
        }

        return renderService.RenderToStringAsync(cfg.SiteName, viewPath, model);
    }


    public Task GetAsPdf(ReportConfig reportDefinition, object model, Stream outStream, bool preview = false)
    {
        var svc = getService(reportDefinition);
        return svc.ReportAsPdf(this, reportDefinition, model, outStream, preview);
    }

    /// <summary>
    /// Render report into temporary file and return relative path to site root
    /// </summary>
    /// <param name="reportDefinition"></param>
    /// <param name="model"></param>
    /// <param name="relativeFilePath"></param>
    /// <returns>Relative path to virtual site root</returns>
    public async Task<string> GetAsPdfFile(ReportConfig reportDefinition, object model, bool preview = false, string relativeFilePath = null)
    {
        var svc = getService(reportDefinition);

        // Without a path, a unique upper-case name derived from a new GUID is created in /tmp, and
        // /tmp is created when missing.
        if (string.IsNullOrEmpty(relativeFilePath))
        {
            var dir = Environment.Current.MapVirtualPath("/tmp");
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            relativeFilePath = "/tmp/" + Guid.NewGuid().ToString().Replace("-", "").ToUpper().FormatAsClassname() + ".pdf";
        }

        var path = Environment.Current.MapVirtualPath(relativeFilePath);
        // File.Create replaces any existing file at the path; the stream is flushed before it is
        // closed.
        using (FileStream st = File.Create(path))
        {
            await svc.ReportAsPdf(this, reportDefinition, model, st, preview);
            await st.FlushAsync();
        }

        return relativeFilePath;
    }

    public object GetReportModel(IReportConfig reportDefinition, object modelRef)
    {
        // use provided model
        if (!string.IsNullOrEmpty(reportDefinition.ModelType))
        {
            var t = Elvavex.Helpers.ReflectionHelper.FindType(reportDefinition.ModelType);
            // A supplied model whose type is assignable to ModelType is returned as is. Otherwise
            // a datasource type is created with its parameterless constructor and initialised from
            // modelRef. Every other case returns null.
            if (modelRef != null && modelRef.GetType().IsAssignableTo(t)) return modelRef;

            if (t.IsAssignableTo(typeof(Models.IReportDatasource)))
            {
                var ds = (Models.IReportDatasource)Activator.CreateInstance(t);
                ds.Init(this, reportDefinition, modelRef);

                return ds;
            }
        }
        return null;
    }
}
