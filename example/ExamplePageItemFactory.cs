using Elvavex.Web.Components;
using Elvavex.Web.Services.DynamicPage;

namespace Elvavex.Example
{
    /// <summary>
    /// The host's page item factory: the web layer's own head and editor components.
    /// </summary>
    public class ExamplePageItemFactory : PageItemFactory
    {
        public ExamplePageItemFactory(IServiceProvider provider) : base(provider)
        {
        }

        public override Type DynamicPageHeadComponentType => typeof(DynamicPageHeadComponent);

        public override Type DynamicPageEditorComponentType => typeof(DynamicPageEditorComponent);
    }
}
