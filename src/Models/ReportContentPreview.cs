/*
 * Holds a preview's UUID, repository name and included item names as settable properties.
 */
namespace Elvavex.Web.Models;

public class ReportContentPreview
{
    public string UUID { get; set; }
    public string Repository { get; set; }
    public string[] Includes { get; set; }
}
