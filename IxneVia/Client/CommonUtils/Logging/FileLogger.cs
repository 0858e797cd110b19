/*
 * Writes timestamped log lines to one file per process name, shared by every FileLogger in the
 * process. Each level method and HandleCatch funnel into write, which formats the message,
 * prefixes time, level and source, and appends the line under a static lock; any failure drops the
 * line.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace IxneVia.Client.CommonUtils.Logging
{
    /// <summary>
    /// Appends lines to the process's file in the product's "Log" folder; a line that can't be
    /// written is lost, never thrown.
    /// </summary>
    internal class FileLogger : ILogger
    {
        private static readonly object s_FileLock = new object();
        /// <summary>
        /// Computed once per process from its name, so a process named Store writes
        /// ...\Log\Store.log.
        /// </summary>
        private static readonly string s_FilePath = Path.Combine(HelperCommonConfiguration.IxneviaAppDataFolder, "Log",
            Process.GetCurrentProcess().ProcessName + ".log");

        /// <summary>
        /// The tag shown in brackets on every line; LogHelper supplies a class name or the process
        /// name.
        /// </summary>
        private readonly string m_Source;

        public FileLogger(string source)
        {
            m_Source = source;
        }

        public void LogVerbose(string format, params object[] args)
        {
            write("VERBOSE", format, args);
        }

        public void LogInfo(string format, params object[] args)
        {
            write("INFO", format, args);
        }

        public void LogWarning(string format, params object[] args)
        {
            write("WARNING", format, args);
        }

        public void LogError(string format, params object[] args)
        {
            write("ERROR", format, args);
        }

        public void LogCritical(string format, params object[] args)
        {
            write("CRITICAL", format, args);
        }

        public void HandleCatch(Exception ex, string message = null)
        {
            // The exception is written through its ToString, after the message and ": " when a
            // message is given.
            write("ERROR", "{0}{1}", new object[] { message == null ? string.Empty : message + ": ", ex });
        }

        private void write(string level, string format, object[] args)
        {
            try
            {
                // Without arguments the message is taken as it is, braces included.
                string message = args == null || args.Length == 0 ? format : string.Format(format, args);
                // For example LogInfo("loaded {0}", 3) from source StoreAPI gives "<time> INFO
                // [StoreAPI] loaded 3".
                string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3}{4}", DateTime.Now, level,
                    m_Source, message, Environment.NewLine);
                // The static lock keeps lines from different loggers and threads of this process
                // from interleaving.
                lock (s_FileLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(s_FilePath));
                    File.AppendAllText(s_FilePath, line);
                }
            }
            catch
            {
            }
        }
    }
}
