/*
 * Tracks progress of a two-level operation, with a main counter and a nested slave counter, and
 * keeps a text log. Every change raises OnChange with a snapshot, and Finish runs OnFinish; a
 * missing handler yields a completed task. Counts and indexes are guarded by countLocker and the
 * log by its own lock, and handlers run after the lock is released.
 */
using Elvavex.Sites;
using Elvavex.Web.Models;
using System;
using System.Text;
using System.Threading.Tasks;

namespace Elvavex.Web
{
    public class ProgressChangeEventArgs 
    {
        public int MainIndex { get; set; } 
        public int SlaveIndex { get; set; }
        public int MainCount { get; set; }
        public int SlaveCount { get; set; }
        public string Message { get; set; }
        public MessageLevel MessageLevel { get; set; }

        public ProgressChangeEventArgs()
        {
        }

        /// <summary>
        /// Copies the indexes and counts from the control; Message stays null.
        /// </summary>
        public ProgressChangeEventArgs(IProgressControl control)
        {
            MainIndex = control.MainIndex;
            SlaveIndex = control.SlaveIndex;
            MainCount = control.MainCount;
            SlaveCount = control.SlaveCount;
        }

        /// <summary>
        /// Message-only events leave all indexes and counts at zero.
        /// </summary>
        public ProgressChangeEventArgs(string message, MessageLevel level = MessageLevel.Info)
        {
            Message = message;
            MessageLevel = level;
        }
    }

    public class SimpleProgressControl : IProgressControl
    {
        /// <summary>
        /// A null argument leaves that index unchanged, so SetProgress(null, 3) sets only
        /// SlaveIndex.
        /// </summary>
        public virtual Task SetProgress(int? mainIndex, int? slaveIndex = null)
        {
            lock (countLocker)
            {
                if (mainIndex.HasValue)
                    MainIndex = mainIndex.Value;
                if (slaveIndex.HasValue)
                    SlaveIndex = slaveIndex.Value;
            }

            return OnChange?.Invoke(new ProgressChangeEventArgs(this)) ?? Task.CompletedTask;
        }

        /// <summary>
        /// Only the totals are set; the indexes keep their values.
        /// </summary>
        public virtual Task Init(int mainCount, int slaveCount = 0)
        {
            lock (countLocker)
            {
                MainCount = mainCount;
                SlaveCount = slaveCount;
            }

            return OnChange?.Invoke(new ProgressChangeEventArgs(this)) ?? Task.CompletedTask;
        }

        public virtual Task LogMessage(string message, MessageLevel level = MessageLevel.Info)
        {

            // The StringBuilder itself serves as the lock object, separate from countLocker.
            lock(log)
            {
                log.AppendLine(message);
            }
            return OnChange?.Invoke(new ProgressChangeEventArgs(message, level)) ?? Task.CompletedTask;            
        }

        /// <summary>
        /// An empty message is not logged. Counts drop to zero but indexes stay, and no OnChange is
        /// raised for the reset before OnFinish runs.
        /// </summary>
        public virtual async Task Finish(string message = null)
        {
            if (!string.IsNullOrEmpty(message))
                await LogMessage(message);
            
            lock(countLocker)
            {
                MainCount = 0;
                SlaveCount = 0;                
            }
            
            await (OnFinish?.Invoke() ?? Task.CompletedTask);
        }

        /// <summary>
        /// Adds the increment to the total MainCount, then raises OnChange; a negative increment
        /// lowers the total.
        /// </summary>
        public virtual Task IncrementMain(int increment=1) 
        {
            lock (countLocker)
            {
                MainCount += increment;
            }

            return OnChange?.Invoke(new ProgressChangeEventArgs(this)) ?? Task.CompletedTask;
        }

        public virtual Task IncrementSlave(int increment = 1)
        {
            lock (countLocker)
            {
                SlaveCount += increment;
            }

            return OnChange?.Invoke(new ProgressChangeEventArgs(this)) ?? Task.CompletedTask;
        }

        /// <summary>
        /// Returns every line logged since creation, since Finish does not clear the log.
        /// </summary>
        public virtual string GetLog() {
            lock(log)
            {
                return log.ToString();


            }
        }

        public Func<Task> OnFinish { get; set; }
        public Func<ProgressChangeEventArgs, Task> OnChange { get; set; }
        public Func<ModalButtonType, Task> OnClose { get; set; }

        public int MainIndex { get; set; }
        public int SlaveIndex { get; set; }
        public int MainCount { get; set; }
        public int SlaveCount { get; set; }
        StringBuilder log = new StringBuilder();
        object countLocker = new object();
    }

}
