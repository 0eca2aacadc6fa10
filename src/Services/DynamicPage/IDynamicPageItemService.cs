/*
 * A factory builds a service for each dynamic page item of a page and names the component types
 * for the page head and editor. Each service lists default parameters, holds a flag for multiple
 * items, tells whether a user may edit an item, is initialised with page and item, and returns a
 * render callback.
 */
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace Elvavex.Web.Services.DynamicPage
{
    public interface IPageItemFactory
    {
        IPageItemService CreateService(Page page, DynamicPageItem item); 
        
        Type DynamicPageHeadComponentType { get; }
        Type DynamicPageEditorComponentType { get; }
    }

    public interface IPageItemService
    { 
        List<DefaultParameter> DefaultParameters { get;  }

        bool AllowMultiple { get; set; }

        bool IsEditable(DynamicPageItem item,IPrincipal user);
        void Init(Page page, DynamicPageItem item);

       Func< RenderFragment> RenderComponent();
    }
}
