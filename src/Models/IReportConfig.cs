/*
 * Persistable report definition naming the implementation and model types, with preview data,
 * print options and a data file.
 */
using Elvavex.Persistency;

namespace Elvavex.Web.Models;

public interface IReportConfig : ISitePersistable
{
    string ImplementationType { get; set; }
    string ModelType { get; set; }
    string PreviewData { get; set; }
    string PrintOptions { get; set; }
    string DataFile { get; set; }
}
