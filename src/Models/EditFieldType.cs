/*
 * Kinds of editor a field can use: none, custom, text, HTML, checkbox, date and time, number,
 * select, autocomplete, hidden, file, password, email, URL and display variants.
 */
namespace Elvavex.Web.Models
{
    public enum EditFieldType
    {
        None,
        Custom,
        Display,
        TextBox,
        TextArea,
        Html,
        CheckBox,
        Date,
        Time,
        DateTime,
        Int,
        Float,
        Select,
        Autocomplete,
        Hidden,
        File,
        Password,
        Email,
        Url,
        DisplayTextArea,
        DisplayHtml
    }
}
