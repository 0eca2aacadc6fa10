/*
 * Ways to show enum options (select, radio, check or display), and options that return their items
 * mapped from int to label.
 */
using Elvavex.Contents;
using System.Collections.Generic;

namespace Elvavex.Web.Services.Editable;

public enum EnumSelectType
{
    Select,
    Radio,
    Check,
    Display
}

public interface IEnumOptions : IControlParam
{
    EnumSelectType EnumSelectType { get; set; }

    Dictionary<int, string> GetItems();
}
