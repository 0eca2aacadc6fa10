/*
 * Lists modal buttons; ForceClose sits apart at 101, outside the 1–6 range of the ordinary
 * buttons.
 */
namespace Elvavex.Web {
    public enum ModalButtonType {
        Ok = 1,
        Back = 2,
        Yes = 3,
        No = 4,
        Cancel = 5,
        Close = 6,
        ForceClose = 101,
    }
}
