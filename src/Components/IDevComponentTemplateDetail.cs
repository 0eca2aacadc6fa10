/*
 * Contract for a detail view that supplies a model fragment for a front component.
 */
using Microsoft.AspNetCore.Components;

namespace Elvavex.Web.Components {
    public interface IDevComponentTemplateDetail<TModel> {
        RenderFragment<TModel> TemplateDetailRender(FrontComponentBase component);
    }
}
