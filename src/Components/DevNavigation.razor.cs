/*
 * Builds a trail of navigation links. refresh fills items from prerender state when it is there,
 * otherwise from the navigation service, and then makes sure a home entry carries HomeTitle.
 * Rendering either hands the whole list to the Content template or writes links separated by
 * Separator. Each NavigationChaneEvent from the scoped bus rebuilds the list.
 * persistDataInPrerender saves the list under the same key that refresh reads.
 */
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using EventAggregator.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Elvavex.Web.Components;

public class DevNavigation : FrontComponentBase, IHandle<NavigationChaneEvent>
{
    [Parameter]
    public RenderFragment<IEnumerable<NavigationItem>> Content { get; set; }

    [Parameter]
    public string HomeTitle { get; set; } = "Domů";

    [Parameter]
    public string HomeUrl { get; set; } = "";

    [Parameter]
    public string Separator { get; set; } = "&nbsp;&gt;&nbsp;";

    /// <summary>
    /// Replaced as a whole by each refresh; both rendering and persistence read it.
    /// </summary>
    protected List<NavigationItem> items = new List<NavigationItem>();

    [Inject]
    private Elvavex.Web.EventBus.IScopedEventBus eventBus { get; set; } = null;

    [Inject]
    private IPageManager pageManager { get; set; } = null;

    protected override async Task OnInitializedAsync()
    {
        // Awaited before base initialization and refresh, so the first list is built only after
        // the request state has loaded.
        await frontRequestInfoService.GetStateAsync(FrontRequestInfoService.DefaultLoadWaitTime, true);
        await base.OnInitializedAsync();
        refresh();
        // Subscribing after the first refresh means an event can only rebuild a list that already
        // exists.
        eventBus.Subscribe(this);
        await InvokeAsync(StateHasChanged);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Content != null)
        {
            // With a template there is no wrapper element, and the template receives the full list
            // including the home item.
            builder.AddContent(0, Content(items));
        }
        else
        {
            var index = 0;
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "nav");
    
            foreach (var item in items)
            {
                // A separator goes before every item except the first, so three items get two
                // separator spans.
                if (index++ > 0)
                {
                    builder.OpenElement(3, "span");
                    builder.AddAttribute(4, "class", "nav-odd");
                    // Added as raw markup, which is why the default can use HTML entities; item
                    // titles are added the same way.
                    builder.AddMarkupContent(5, Separator);
                    builder.CloseElement();
                }
    
                builder.OpenElement(6, "a");
                // The item type becomes part of the class, for example "symbol-home" for the home
                // entry.
                builder.AddAttribute(7, "class", "nav-item symbol-" + item.Type);
                builder.AddAttribute(8, "href", item.Url);
                builder.AddMarkupContent(9, item.Title);
                builder.CloseElement();
            }
    
            builder.AddMarkupContent(10, "<div class=\"cl\"></div>");
            builder.CloseElement();
        }
    }

    public virtual async Task HandleAsync(NavigationChaneEvent e)
    {
        refresh();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Subclasses can return another key to keep their list apart, or an empty key to turn off both
    /// restoring and persisting.
    /// </summary>
    protected virtual string getPrerenderKey()
    {
        return "Navigation";
    }

    protected virtual void refresh()
    {
        var key = getPrerenderKey();
        // A restored list is returned unchanged, because it was saved after this method had
        // already added the home entry.
        if (!string.IsNullOrEmpty(key) && PrerenderState.TryTakeFromJson(key, out items)) return;
        items = navigationService.GetNavigation().ToList();
        // The home entry is handled only when HomeTitle is non-empty and a site is known.
        if (!string.IsNullOrEmpty(HomeTitle) && site != null)
        {
            var url = HomeUrl;
            // An explicit HomeUrl is used as is; only an empty one triggers the home lookup.
            if (string.IsNullOrEmpty(url))
            {
                var p = new Page(site, "home").AsActual();
                // If no home page is found, url stays empty and is matched or inserted as an empty
                // URL.
                if (p != null) url = p.GetPageUrl(site);
            }
            // An item that matches by exact URL is retitled where it stands, so a home link deep
            // in the trail is not moved to the front.
            var h = items.FirstOrDefault(it => it.Url == url);
            if (h == null)
            {
                h = new NavigationItem() { Level = 0, Url = url };
                items.Insert(0, h);
            }
            h.Title = HomeTitle;
            h.Type = "home";
        }
    }

    protected override Task persistDataInPrerender()
    {
        var key = getPrerenderKey();
        // An empty key skips persisting, which matches refresh skipping the restore.
        if (!string.IsNullOrEmpty(key)) PrerenderState.PersistAsJson(key, items);

        return Task.CompletedTask;
    }
}
