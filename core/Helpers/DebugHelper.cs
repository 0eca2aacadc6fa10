namespace Elvavex.Helpers
{
    /// <summary>
    /// Static access to the debug log: the IDebugService registered in the root services; without
    /// one nothing is logged.
    /// </summary>
    public static class DebugHelper
    {
        public static IDebugService DebugService => Environment.GetService<IDebugService>(null, false);

        public static bool IsEnabled => DebugService?.IsEnabled ?? false;

        /// <summary>
        /// Raised for every logged entry (the service calls LogChange).
        /// </summary>
        public static event EventHandler OnLog;

        public static void Debug(object sender, string message)
        {
            DebugService?.Log(sender, message);
        }

        public static string GetLog()
        {
            return DebugService?.GetLog() ?? "";
        }

        public static void ClearLog()
        {
            DebugService?.Clear();
        }

        public static void LogChange(object sender, EventArgs e)
        {
            OnLog?.Invoke(sender, e);
        }

        /// <summary>
        /// A step to wrap in using; null while debugging is off.
        /// </summary>
        public static IDisposable Step(string name)
        {
            return IsEnabled ? DebugService.Step(name) : null;
        }
    }
}
