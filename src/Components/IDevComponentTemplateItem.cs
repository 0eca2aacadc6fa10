/*
 * Contract for an item that supplies a model fragment for a front component.
 */
using Microsoft.AspNetCore.Components;

namespace Elvavex.Web.Components {
    public interface IDevComponentTemplateItem<TModel> {
        RenderFragment<TModel> TemplateItemRender(FrontComponentBase component);
    }
}
