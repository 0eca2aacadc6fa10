/*
 * Lists the editor controls a field can use: text box, text area, check box.
 */
namespace Elvavex.Web.Components {
    public enum FieldEditorType {
        TextBox = 0,
        TextArea = 1,
        CheckBox = 2,
    }
}
