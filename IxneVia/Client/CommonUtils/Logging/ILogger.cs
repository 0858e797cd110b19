using System;

namespace IxneVia.Client.CommonUtils.Logging
{
    /// <summary>
    /// Each call takes a message, or a format string and its arguments.
    /// </summary>
    public interface ILogger
    {
        void LogVerbose(string format, params object[] args);
        void LogInfo(string format, params object[] args);
        void LogWarning(string format, params object[] args);
        void LogError(string format, params object[] args);
        void LogCritical(string format, params object[] args);

        /// <summary>
        /// Logs an exception caught by the caller, with what was being done.
        /// </summary>
        void HandleCatch(Exception ex, string message = null);
    }
}
