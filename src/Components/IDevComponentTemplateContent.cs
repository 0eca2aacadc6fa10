/*
 * Contract for content that supplies a model fragment for a given front component.
 */
using Microsoft.AspNetCore.Components;

namespace Elvavex.Web.Components {
    public interface IDevComponentTemplateContent<TModel> {
        RenderFragment<TModel> TemplateContentRender(FrontComponentBase component);
    }
}
