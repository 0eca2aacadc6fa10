using System.Text.Json.Serialization;

namespace Elvavex.Sites
{
    /// <summary>
    /// A text label of a site, keyed by its name.
    /// </summary>
    public class Label : SitePersistableBase
    {
        public Label() { }

        public Label(Site site, string category, string key, string value) : base(site, key)
        {
            Category = category;
            Value = value;
        }

        [JsonIgnore]
        public string Name { get => UUID; set => UUID = value; }

        public string Value { get; set; }

        public string Category { get; set; }
    }
}
