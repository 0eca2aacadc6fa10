namespace Elvavex.Web
{
    /// <summary>
    /// Icons of the admin sidebar entries (SidebarItem.Icon), as Font Awesome classes.
    /// </summary>
    public static class Icons
    {
        public static object Web { get; set; } = "fas fa-globe";

        public static object Dashboard { get; set; } = "fas fa-tachometer-alt";

        public static object Folder { get; set; } = "fas fa-folder";
    }
}
