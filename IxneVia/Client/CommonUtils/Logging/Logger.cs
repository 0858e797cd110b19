/*
 * Forwards each level to one logger tagged with the process name instead of a class name, created
 * the first time Logger is used.
 */
namespace IxneVia.Client.CommonUtils.Logging
{
    /// <summary>
    /// The process's logger, for code without a logger of its own.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// GetLogger(false) is needed because the caller here would be Logger itself, tagging every
        /// line "Logger".
        /// </summary>
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        public static void LogVerbose(string format, params object[] args)
        {
            s_Logger.LogVerbose(format, args);
        }

        public static void LogInfo(string format, params object[] args)
        {
            s_Logger.LogInfo(format, args);
        }

        public static void LogWarning(string format, params object[] args)
        {
            s_Logger.LogWarning(format, args);
        }

        public static void LogError(string format, params object[] args)
        {
            s_Logger.LogError(format, args);
        }

        public static void LogCritical(string format, params object[] args)
        {
            s_Logger.LogCritical(format, args);
        }
    }
}
