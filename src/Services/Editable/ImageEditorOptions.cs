/*
 * Parameters for the image editor control: an optional maximum width and height, both kept as
 * strings.
 */
using Elvavex.Contents;
using Elvavex.Sites;
using Elvavex.Web.Models;

using Microsoft.AspNetCore.Components.RenderTree;

namespace Elvavex.Web.Services.Editable;

public class ImageEditorOptions : IControlParam
{
    public string? MaxWidth { get; set; }
    public string? MaxHeight { get; set; }
}
