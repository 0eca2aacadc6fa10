namespace Elvavex.Sites
{
    /// <summary>
    /// An editable HTML fragment of a site, keyed by its code.
    /// </summary>
    public class HtmlBlock : SitePersistableBase
    {
        public HtmlBlock() { }

        public HtmlBlock(Site site, string code) : base(site, code) { }

        public string Body { get; set; }
    }
}
