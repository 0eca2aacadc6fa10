/*
 * Builds grid column fragments for content items from EditableFieldInfo metadata. GridColumn
 * returns a fragment that opens an editable or a read-only grid column component. It passes the
 * field's title, sort and filter flags, an optional custom sort, and a cell template that calls
 * GridColTemplate. GridColTemplate renders one cell as an image thumbnail, a formatted template,
 * or the column's own rendered value. The class renders nothing itself; it only supplies
 * fragments, and needs an ImageService for the thumbnails.
 */
namespace Elvavex.Web.Components.Admin;

using System;
using System.Linq.Expressions;
using Elvavex.Web.Models;
using Elvavex.Web.Services.DynamicPage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.ComponentModel;
using Microsoft.EntityFrameworkCore;
using Elvavex.Helpers;
using System.Dynamic;
using System.Linq;
using Elvavex.Sites;
using Elvavex.Contents;
using Elvavex.Web.Services;

public class WebRazorHelper : ComponentBase
{
    ImageService imageService;

    public WebRazorHelper(ImageService imageService)
    {
        this.imageService = imageService;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
    }

    /// <summary>
    /// createEditable picks the editable column component; both branches pass the same parameters,
    /// under separate sequence numbers (0–7 and 8–15).
    /// </summary>
    public RenderFragment GridColumn<TItem>(EditableFieldInfo f, bool createEditable = false, Func<IQueryable<TItem>, DbContext, ListSortDirection, IQueryable<TItem>> customSort = null) where TItem : ContentBase
    {
        if (createEditable)
        {
            return (builder) => {
                builder.OpenComponent<DevGridEditColumn<TItem>>(0);
                builder.AddComponentParameter(1, "Property", f.GetProperty<TItem>());
                builder.AddComponentParameter(2, "Title", f.Title);
                builder.AddComponentParameter(3, "Sortable", f.AllowSort);
                builder.AddComponentParameter(4, "InitialSort", f.DefaultSort);
                builder.AddComponentParameter(5, "AllowFilter", f.AllowFilter);
                builder.AddComponentParameter(6, "CustomSort", customSort);
                // The cell template closes over f, so every cell of this column goes through
                // GridColTemplate with the same field.
                builder.AddComponentParameter(7, "ColumnTemplate", (RenderFragment<ColumnTemplateModel<TItem>>)((ColumnTemplateModel<TItem> m) => GridColTemplate<TItem>(m, f)));
                builder.CloseComponent();
            };
        }
        return (builder) => {
            builder.OpenComponent<DevGridColumn<TItem>>(8);
            builder.AddComponentParameter(9, "Property", f.GetProperty<TItem>());
            builder.AddComponentParameter(10, "Title", f.Title);
            builder.AddComponentParameter(11, "Sortable", f.AllowSort);
            builder.AddComponentParameter(12, "InitialSort", f.DefaultSort);
            builder.AddComponentParameter(13, "AllowFilter", f.AllowFilter);
            builder.AddComponentParameter(14, "CustomSort", customSort);
            builder.AddComponentParameter(15, "ColumnTemplate", (RenderFragment<ColumnTemplateModel<TItem>>)((ColumnTemplateModel<TItem> m) => GridColTemplate<TItem>(m, f)));
            builder.CloseComponent();
        };
    }

    /// <summary>
    /// Gives null when the field has no GridTemplate. Otherwise each cell is that template
    /// formatted against the row item and added as raw markup, not encoded.
    /// </summary>
    protected virtual RenderFragment<ColumnTemplateModel<D>> template<D>(EditableFieldInfo f)
    => f.GridTemplate == null
        ? null
        : c => builder => {
            builder.AddContent(16, (MarkupString)f.FormatTemplate(c.Item, f.GridTemplate)); 
        };

    public virtual RenderFragment GridColTemplate<TItem>(ColumnTemplateModel<TItem> model, EditableFieldInfo Field)
    {
        return (builder) => {
            builder.OpenElement(17, "div");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "field-column");
            // A custom "Image" field shows a 100 by 100 cached thumbnail of the stored value, and
            // nothing when the value is null or empty.
            if (Field.EditFieldType == EditFieldType.Custom && Field.CustomEdit == "Image") {
                var val = model.Column.getValue(model.Item);
                if (!string.IsNullOrEmpty(val)) {
                    builder.OpenElement(20, "img");
                    builder.AddAttribute(21, "src", imageService.GetCachedImageUrl(val, 100, 100));
                    builder.CloseElement();
                }
            } else if (Field.GridTemplate != null || Field.DisplayTemplate != null){
                // GridTemplate wins over DisplayTemplate, and the formatted result goes in as raw
                // markup.
                builder.AddContent(22, (MarkupString)Field.FormatTemplate(model.Item, Field.GridTemplate ?? Field.DisplayTemplate)); 
            } else {
                // With no template, the column renders the value itself, also inserted as raw
                // markup.
                builder.AddContent(23, (MarkupString)model.Column.RenderValue(model.Item)); 
            }
            // Closes the inner field-column div, then the outer div, in the same way on every
            // branch.
            builder.CloseElement();
            builder.CloseElement();
        };
    }
}
