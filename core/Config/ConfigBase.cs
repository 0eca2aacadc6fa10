using System;
using System.Text.Json.Serialization;
using Elvavex.Persistency;

namespace Elvavex.Config
{
    /// <summary>
    /// A stored configuration. A subclass that sets singleUUID has one record only
    /// (Cms_Data/Config/{singleUUID}.json).
    /// </summary>
    public abstract class ConfigBase : IPersistable
    {
        protected string singleUUID;

        string uuid;

        public string UUID { get => singleUUID ?? uuid; set => uuid = value; }

        [JsonIgnore]
        public bool IsDummy { get; set; } = true;

        public DateTime UtcCreationDate { get; set; }

        public DateTime UtcLastModificationDate { get; set; }

        public string UserId { get; set; }

        public void Init(IPersistable dummy)
        {
            IsDummy = false;
        }
    }
}
