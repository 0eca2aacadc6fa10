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

    public RenderFragment GridColumn<TItem>(EditableFieldInfo f, bool createEditable = false, Func<IQueryable<TItem>, DbContext, ListSortDirection, IQueryable<TItem>> customSort = null) where TItem : ContentBase
    {
        if (createEditable)
        {
            return (__builder3) => {
                __builder3.OpenComponent<DevGridEditColumn<TItem>>(0);
                __builder3.AddComponentParameter(1, "Property", f.GetProperty<TItem>());
                __builder3.AddComponentParameter(2, "Title", f.Title);
                __builder3.AddComponentParameter(3, "Sortable", f.AllowSort);
                __builder3.AddComponentParameter(4, "InitialSort", f.DefaultSort);
                __builder3.AddComponentParameter(5, "AllowFilter", f.AllowFilter);
                __builder3.AddComponentParameter(6, "CustomSort", customSort);
                __builder3.AddComponentParameter(7, "ColumnTemplate", (RenderFragment<ColumnTemplateModel<TItem>>)((ColumnTemplateModel<TItem> m) => GridColTemplate<TItem>(m, f)));
                __builder3.CloseComponent();
            };
        }
        return (__builder3) => {
            __builder3.OpenComponent<DevGridColumn<TItem>>(8);
            __builder3.AddComponentParameter(9, "Property", f.GetProperty<TItem>());
            __builder3.AddComponentParameter(10, "Title", f.Title);
            __builder3.AddComponentParameter(11, "Sortable", f.AllowSort);
            __builder3.AddComponentParameter(12, "InitialSort", f.DefaultSort);
            __builder3.AddComponentParameter(13, "AllowFilter", f.AllowFilter);
            __builder3.AddComponentParameter(14, "CustomSort", customSort);
            __builder3.AddComponentParameter(15, "ColumnTemplate", (RenderFragment<ColumnTemplateModel<TItem>>)((ColumnTemplateModel<TItem> m) => GridColTemplate<TItem>(m, f)));
            __builder3.CloseComponent();
        };
    }

    protected virtual RenderFragment<ColumnTemplateModel<D>> template<D>(EditableFieldInfo f)
    => f.GridTemplate == null
        ? null
        : c => builder => {
            builder.AddContent(16, (MarkupString)f.FormatTemplate(c.Item, f.GridTemplate)); 
        };

    public virtual RenderFragment GridColTemplate<TItem>(ColumnTemplateModel<TItem> model, EditableFieldInfo Field)
    {
        return (__builder2) => {
            __builder2.OpenElement(17, "div");
            __builder2.OpenElement(18, "div");
            __builder2.AddAttribute(19, "class", "field-column");
            if (Field.EditFieldType == EditFieldType.Custom && Field.CustomEdit == "Image") {
                var val = model.Column.getValue(model.Item);
                if (!string.IsNullOrEmpty(val)) {
                    __builder2.OpenElement(20, "img");
                    __builder2.AddAttribute(21, "src", imageService.GetCachedImageUrl(val, 100, 100));
                    __builder2.CloseElement();
                }
            } else if (Field.GridTemplate != null || Field.DisplayTemplate != null){
                __builder2.AddContent(22, (MarkupString)Field.FormatTemplate(model.Item, Field.GridTemplate ?? Field.DisplayTemplate)); 
            } else {
                __builder2.AddContent(23, (MarkupString)model.Column.RenderValue(model.Item)); 
            }
            __builder2.CloseElement();
            __builder2.CloseElement();
        };
    }
}
