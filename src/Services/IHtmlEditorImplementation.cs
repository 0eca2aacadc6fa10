/*
 * HTML editor implementation: a fragment rendered from editor arguments, plus async setup given
 * the front HTML service and those same arguments.
 */
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;

namespace Elvavex.Web.Services;

public interface IHtmlEditorImplementation
{
    public RenderFragment<HtmlEditorImplementationArgs> RenderFragment { get; }

    public Task Initialize(FrontHtmlService frontHtmlService, HtmlEditorImplementationArgs args);
}
