/*
 * Site-persisted layout record; its Name is just its UUID and is left out of JSON.
 */
using Elvavex.Sites;
using System.Text.Json.Serialization;

namespace Elvavex.Web.Models
{
    public class Layout : SitePersistableBase
    {
        public Layout() { }
        public Layout(Site site, string name) : base(site, name) { }

        [JsonIgnore]
        public string Name { get { return UUID; } }
    }
}
