namespace Elvavex.Web
{
    /// <summary>
    /// Icons of the admin page buttons (AdminPageButton.Icon), as Font Awesome classes like the grid
    /// icons.
    /// </summary>
    public static class ElvavexWebIcons
    {
        public static object NewFile { get; set; } = "fas fa-file";

        public static object Edit { get; set; } = "fas fa-edit";

        public static object Delete { get; set; } = "fas fa-trash";
    }
}
