namespace Elvavex.Web.Components
{
    /// <summary>
    /// Context of a cell or header template: the column, the grid and the row. The header gets a
    /// row whose Item is default.
    /// </summary>
    public class ColumnTemplateModel<TItem> : IColumnTemplateModel
    {
        public ColumnTemplateModel(DevGridColumn<TItem> column, DevGrid<TItem> grid, DevGridRow<TItem> row)
        {
            Column = column;
            Grid = grid;
            Row = row;
        }

        public DevGridColumn<TItem> Column { get; }

        public DevGrid<TItem> Grid { get; }

        public DevGridRow<TItem> Row { get; }

        public TItem Item => Row == null ? default : Row.Item;

        public T GetItem<T>() where T : class => Item as T;
    }
}
