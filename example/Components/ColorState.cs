namespace Elvavex.Example.Components
{
    /// <summary>
    /// The color picked with ColorPicker and shown by ColorView, kept per browser session.
    /// </summary>
    public class ColorState
    {
        public string Color { get; set; } = "none";
    }
}
