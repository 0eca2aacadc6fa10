/*
 * Source of sidebar items, ordered among other sources by Order.
 */
using Elvavex.Web.Models;
using Elvavex.Web.Models.SideBar;
using System.Collections.Generic;

namespace Elvavex.Web.Services;

public interface ISidebarItemService
{
    int Order { get; }
    IEnumerable< SidebarItem> GetSidebarItems();
}
