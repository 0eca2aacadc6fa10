/*
 * Lists the input kinds a modal edit field can use.
 */
namespace Elvavex.Web {
    public enum ModalEditType {
        Default = 0,
        Input = 1,
        Textarea = 2,
        Date = 3,
        DateTime = 4,
        Password = 5,
        File = 6,
    }
}
