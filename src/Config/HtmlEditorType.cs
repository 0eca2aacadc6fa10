/*
 * Ways an HTML editor can be shown: none, full, simple or field.
 */
namespace Elvavex.Web.Config
{
    public enum HtmlEditorType
    {
        None,
        Full,
        Simple,
        Field
    }
}
