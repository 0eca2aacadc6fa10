/*
 * Options that supply the item type for a multi-object editor.
 */
using System;

namespace Elvavex.Web.Services.Editable;
public interface IMultiObjectEditorOptions
{
    Type GetItemType();
}
