/*
 * Parameter type for the HTML editor control; it carries no settings.
 */
using Elvavex.Contents;
using Elvavex.Sites;
using Elvavex.Web.Models;

using Microsoft.AspNetCore.Components.RenderTree;

namespace Elvavex.Web.Services.Editable;

public class HtmlEditorOptions : IControlParam
{
}
