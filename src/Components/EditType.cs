/*
 * Lists the ways an edit control is shown: text, link or button.
 */
namespace Elvavex.Web.Components {
    public enum EditType {
        Text = 0,
        Link = 1,
        Button = 2,
    }
}
