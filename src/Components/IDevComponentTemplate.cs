namespace Elvavex.Web.Components
{
    /// <summary>
    /// Marks a component that hosts a template (TemplateContainer); found by ComponentContentService.
    /// </summary>
    public interface IDevComponentTemplate
    {
    }
}
