/*
 * Collects navigation entries in this service instance, keeping one entry per UUID and type
 * ordered by Level. After each add it publishes the list as a NavigationChaneEvent on the scoped
 * event bus so subscribers can refresh. Adds and copies are done under a lock on the list itself.
 */
using Elvavex.IoC;
using Elvavex.Web.EventBus;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;

namespace Elvavex.Web.Services;

public class NavigationItem
{
    public string Title { get; set; }
    public string Url { get; set; }
    public string Type { get; set; }
    public int Level { get; set; }
    public string ItemUUID { get; set; }
}

public class NavigationChaneEvent
{
    public List<NavigationItem> NavigationItems { get; set; }
}

public class NavigationService
{
    protected IScopedEventBus eventAggregator;
    protected List<NavigationItem> items = [];

    public NavigationService(IScopedEventBus eventAggregator)
    {
        this.eventAggregator = eventAggregator;
    }

    public virtual IEnumerable<NavigationItem> GetNavigation()
    {
        lock (items)
        {
            // Returns a copy made under the lock, so callers can enumerate it while other calls
            // add entries.
            return items.ToList();
        }
    }

    public virtual async Task AddNavigation(string itemUUID, string title, string url, int level = 0, string type = "page")
    {
        lock (items)
        {
            if (!items.Any(it => it.ItemUUID == itemUUID && it.Type == type))
            {
                items.Add(new NavigationItem { ItemUUID = itemUUID, Title = title, Url = url, Level = level, Type = type });
                items.Sort((l, r) => l.Level.CompareTo(r.Level));
            }
        }

        // Published after every call, also when the entry already existed and nothing was added.
        await eventAggregator.PublishAsync(new NavigationChaneEvent()
        {
            NavigationItems = items
        });

    }

    public virtual Task AddNavigation(Page page, Sites.Site site)
    {
        if (page == null || site == null) return Task.CompletedTask;

        return AddNavigation(page.FullName, page.PageTitle, PageHelper.GetPageUrl(page, site), 0, "page");
    }
}
