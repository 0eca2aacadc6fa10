/*
 * Binds an editor component to a named property of a content object, reading and writing it
 * through the content's GetValue and SetValue. Missing parameters are filled in before the base
 * class runs its own parameter setup.
 */
#nullable enable
using System;
using System.Linq;
using System.Threading.Tasks;
using Elvavex.Contents;
using Elvavex.Helpers;
using Microsoft.AspNetCore.Components;

namespace Elvavex.Web.Components
{
    public class EditableContentComponentBase: EditableComponentBase
    {
        [Parameter] public ContentBase? Content { get; set; }

        [Parameter] public string? PropertyName { get; set; }
        [Parameter] public object? DefaultValue { get; set; }
        [Parameter] public string? ObjectName { get; set; }
        [Parameter] public string IconPrefix { get; set; } = "fa";

        protected override T? getNonFieldValue<T>() where T : default => Content.GetValue<T?>(PropertyName, default);

        protected override void setNonFieldValue(object value) => Content.SetValue(PropertyName, value);

        protected override async Task OnParametersSetAsync()
        {
            // Content falls back to Target when Target is a ContentBase, and PropertyName falls
            // back to the bound field's name.
            Content = Content ?? Target as ContentBase;
            PropertyName = PropertyName ?? Field.Name;
            if (string.IsNullOrEmpty(ObjectName))
            {
                // The schema name comes from the content when it has one, otherwise from the first
                // generic argument of Editable's type.
                if (string.IsNullOrEmpty(Content?.SchemaName) && Editable != null)
                {
                    Type t = Editable.GetType();
                    if (!t.IsGenericType)
                    {
                         // A non-generic Editable type gives no schema. With no field this throws,
                         // and with a field ObjectName stays unset.
                         if (Field == null) throw new Exception("Cannot get schema from " + t.Name);
                    }
                    else ObjectName = ContentHelper.GetSchemaName(t.GetGenericArguments().FirstOrDefault());
                }
                else ObjectName = Content?.SchemaName;
            }
            // The value read at this point becomes the default unless one was passed in.
            DefaultValue = DefaultValue ?? getValue<object>();
            await base.OnParametersSetAsync();
        }
    }
}
