namespace Elvavex.Web.Components
{
    /// <summary>
    /// Style of one grid row, handed to DevGrid.SetRowStyle; IsRendered false hides the row and its
    /// children.
    /// </summary>
    public class RowStyle
    {
        public int Level { get; set; }

        public string ClassName { get; set; }

        public bool IsRendered { get; set; } = true;
    }
}
