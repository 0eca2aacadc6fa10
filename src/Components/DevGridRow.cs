using System.Collections.Generic;

namespace Elvavex.Web.Components
{
    /// <summary>
    /// One grid row around an item; in a tree grid it keeps its parent row, its loaded children and
    /// whether it is expanded.
    /// </summary>
    public class DevGridRow<TItem>
    {
        public DevGridRow(TItem item, DevGridRow<TItem> parent = null)
        {
            Item = item;
            ParentRow = parent;
        }

        public TItem Item { get; }

        public DevGridRow<TItem> ParentRow { get; }

        /// <summary>
        /// Child rows; null until they are loaded.
        /// </summary>
        public List<DevGridRow<TItem>> SubItems { get; set; }

        public bool Expanded { get; set; }

        /// <summary>
        /// Depth of the row in the tree (0 = top level), set while rendering.
        /// </summary>
        public int TreeLevel { get; set; }
    }
}
