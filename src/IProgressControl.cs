/*
 * Contract for a two-level progress display. Init sets the main and slave counts, and SetProgress
 * or the increments move the counters. It also keeps a message log, has a finish step, and raises
 * callbacks on close, finish and change.
 */
using System;
using System.Threading.Tasks;

namespace Elvavex.Web {
    public interface IProgressControl {
        int MainIndex { get; }
        int SlaveIndex { get; }
        int MainCount { get; }
        int SlaveCount { get; }
        Task SetProgress(int? mainIndex, int? slaveIndex = null);
        Task Init(int mainCount, int slaveCount = 0);
        Task LogMessage(string message, MessageLevel level = MessageLevel.Info);
        Task Finish(string message = null);
        Task IncrementMain(int increment = 1);
        Task IncrementSlave(int increment = 1);
        Func<ModalButtonType, Task> OnClose { get; set; }
        Func<Task> OnFinish { get; set; }
        Func<ProgressChangeEventArgs, Task> OnChange { get; set; }
        string GetLog();
    }
}
