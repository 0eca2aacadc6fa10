/*
 * One entry of a sidebar menu with text, tooltip, link target and icon; SubItems nests entries
 * into a tree.
 */
using System.Collections.Generic;

namespace Elvavex.Web.Models.SideBar
{
    public class SidebarItem
    {
        public string Tooltip { get; set; }
        public string Text { get; set; }
        public string To { get; set; }
        public object Icon { get; set; }
        public bool Visible { get; set; }

        /// <summary>
        /// Not initialised, so SubItems is null until assigned.
        /// </summary>
        List<SidebarItem> _subitems;
        public List<SidebarItem> SubItems
        {
            get { return _subitems; }
            set { _subitems = value; }
        }
    }
}
