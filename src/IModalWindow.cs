/*
 * Contract for a modal window: its options, a result callback taking the pressed button and a
 * value, and shared state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Elvavex.Web {
    public interface IModalWindow {
        ModalOptions ModalOptions { get; set; }
        Func<ModalButtonType, object, Task<bool>> Result { get; set; }
        Dictionary<string, object> State { get; set; }
    }
}
