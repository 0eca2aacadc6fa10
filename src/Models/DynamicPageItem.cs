/*
 * One item placed on a dynamic page: a type name, an order, free-form parameters, and a back
 * reference to its Page.
 */
using Elvavex.Contents;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Elvavex.Helpers;
using Elvavex.Sites;

namespace Elvavex.Web.Models
{
    /// <summary>
    /// Položka stránky
    /// </summary>
    public class DynamicPageItem
    {
        /// <summary>
        /// Shared static instances with fixed UUID and TypeName, used as marker items. They are
        /// mutable and shared by every caller.
        /// </summary>
        public static DynamicPageItem EmptyItem = new DynamicPageItem() { UUID = "Empty", TypeName = "Empty" };
        public static DynamicPageItem PageHeadItem = new DynamicPageItem() { UUID = "PageHead", TypeName = "PageHead" };

        public DynamicPageItem()
        {
            // Every new item gets a fresh 8-character id from GetBase32UniqueId(8), and Order
            // starts at 1.
            UUID = new UUIDGenerator().GetBase32UniqueId(8);
            Order = 1;
        }

        public Dictionary<string, object> Parameters { get; set; } = new Dictionary<string, object>();

        public string UUID { get; set; }
        public int Order { get; set; }
        public string TypeName { get; set; }

        /// <summary>
        /// Excluded from JSON, so a serialized item does not carry its page.
        /// </summary>
        [JsonIgnore]
        public Page Page { get; set; }
    }
}
