namespace Elvavex.Helpers
{
    /// <summary>
    /// The debug log behind DebugHelper.
    /// </summary>
    public interface IDebugService
    {
        bool IsEnabled { get; }

        void Log(object sender, string message);

        void Clear();

        string GetLog();

        /// <summary>
        /// Marks a timed step; disposing the result ends it. May return null.
        /// </summary>
        IDisposable Step(string message);

        /// <summary>
        /// Debug markup to add to a rendered page, or null.
        /// </summary>
        Task<object> RenderScripts(object html);
    }
}
