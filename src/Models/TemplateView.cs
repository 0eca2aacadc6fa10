/*
 * Site-persisted template view record; its Name is its UUID and is not serialized to JSON.
 */
using Elvavex.Sites;
using System.Text.Json.Serialization;

namespace Elvavex.Web.Models
{
    public class TemplateView : SitePersistableBase
    {
        public TemplateView() { }

        public TemplateView(Site site, string name) : base(site, name) { }

        [JsonIgnore]
        public string Name { get { return UUID; } }
    }
}
