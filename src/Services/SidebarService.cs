/*
 * Merges sidebar items from a static list of item providers. The list is seeded with one default
 * provider at order 0 holding three links, and the items are returned concatenated in ascending
 * provider order.
 */
using Elvavex.Authentication;
using Elvavex.Web.Models.SideBar;

namespace Elvavex.Web.Services;

public class SidebarService
{
	public static List<ISidebarItemService> ItemServices;
	static SidebarService()
	{
		ItemServices = new List<ISidebarItemService>();

		ItemServices.Add(new SideBarItemService(0,
				new SidebarItem
				{
					To = "/",
					Text = "Jít na stránky",
					Icon = Icons.Web
				},
				new SidebarItem
				{
					To = "admin/",
					Text = "Dashboard",		
					Icon = Icons.Dashboard
				},
				new SidebarItem
				{
					To = "admin/file-manager",
					Text = "Správce souborů",
					Icon = Icons.Folder
				}));
	}

	public virtual IEnumerable<SidebarItem> GetSidebarItems()
	{
		var itemServices = ItemServices;
		// The ordering is stable, so providers with equal Order keep their list order. The result
		// is evaluated lazily each time it is enumerated.
		return itemServices
			.OrderBy(it => it.Order)
			.SelectMany(it => it.GetSidebarItems());
	}

	public virtual IEnumerable<ISidebarItemService> GetAllServices()
	{
		return ItemServices;
	}
}
