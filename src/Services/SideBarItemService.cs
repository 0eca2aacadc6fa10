/*
 * Holds a fixed list of sidebar items together with an Order value that SidebarService uses to
 * sort providers when it merges their items.
 */
using Elvavex.Web.Models.SideBar;

namespace Elvavex.Web.Services;

public class SideBarItemService : ISidebarItemService
{
	protected List<SidebarItem> items = new List<SidebarItem>();
	public SideBarItemService(int order, params SidebarItem[] items)
	{
		Order = order;
		this.items.AddRange(items);
	}

	public virtual IEnumerable<SidebarItem> GetSidebarItems()
	{
		return items;
	}

	public virtual int Order { get; private set; }
}
