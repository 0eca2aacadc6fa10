/*
 * Lists modal sizes: the default size or the maximum.
 */
namespace Elvavex.Web {
    public enum ModalDisplaySize {
        Default = 0,
        Maximum = 1,
    }
}
