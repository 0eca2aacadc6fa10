/*
 * Rendering model for a dynamic page. It holds factories for the header, the empty-state content,
 * and a RenderFragment factory for each item, keyed by UUID and type. It has no logic of its own.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;

namespace Elvavex.Web.Models
{
    public class DynamicPageModel
    {
        public Func<RenderFragment> Header { get; set; }
        public Func<RenderFragment> Empty { get; set; }
        public List<DynamicPageModelItem> Items { get; set; }
    }

    public class DynamicPageModelItem
    {
        public string UUID { get; set; }
        public string Type { get; set; }
        public Func<RenderFragment> Render { get; set; }
    }
}
