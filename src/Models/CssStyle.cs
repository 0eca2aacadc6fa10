/*
 * Plain data holder for one stylesheet: a name, a relative path and a file path, with no logic.
 */
namespace Elvavex.Web.Models
{
    public class CssStyle
    {
        public string Name { get; set; }
        public string RelativePath { get; set; }
        public string FilePath { get; set; }
        public CssStyle() { }
    }
}
