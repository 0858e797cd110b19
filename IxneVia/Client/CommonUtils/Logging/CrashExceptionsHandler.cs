/*
 * Saves crash reports as text files under the product's log folder and hashes exception ids with
 * MD5. SaveException builds a header from the given fields, adds the hashed exception id and the
 * exception text, writes everything to a new file and returns its path; any failure along the way
 * yields null instead of an exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace IxneVia.Client.CommonUtils.Logging
{
    /// <summary>
    /// Writes crash reports into the product's "Log\Crashes" folder, one file per report.
    /// </summary>
    public static class CrashExceptionsHandler
    {
        public static string CrashesFolder
        {
            get { return Path.Combine(HelperCommonConfiguration.IxneviaAppDataFolder, "Log", "Crashes"); }
        }

        public static string SaveException(Exception ex, string appName, string version = null, string details = null,
            string userName = null, string sessionId = null, string channel = "", string dumpPath = null)
        {
            try
            {
                // CreateDirectory does nothing when the folder already exists, so every report may
                // safely run it first.
                Directory.CreateDirectory(CrashesFolder);
                // The name joins app, local time to the millisecond and process id, e.g.
                // Store_<yyyyMMdd_HHmmss_fff>_4120.txt.
                string fileName = Path.Combine(CrashesFolder, string.Format("{0}_{1:yyyyMMdd_HHmmss_fff}_{2}.txt", appName, DateTime.Now, Process.GetCurrentProcess().Id));
                StringBuilder report = new StringBuilder();
                report.AppendLine("Application: " + appName);
                report.AppendLine("Version: " + version);
                report.AppendLine("Time: " + DateTime.Now.ToString("o"));
                // Null or empty optional fields are left out, while Version is always written, so
                // a null version gives an empty "Version: " line.
                if (!string.IsNullOrEmpty(details)) report.AppendLine("Details: " + details);
                if (!string.IsNullOrEmpty(userName)) report.AppendLine("User: " + userName);
                if (!string.IsNullOrEmpty(sessionId)) report.AppendLine("Session: " + sessionId);
                if (!string.IsNullOrEmpty(channel)) report.AppendLine("Channel: " + channel);
                if (!string.IsNullOrEmpty(dumpPath)) report.AppendLine("Dump: " + dumpPath);
                // The id text from LogItem.getExceptionId is hashed, so this line always holds 32
                // hex digits.
                report.AppendLine("Exception id: " + ComputeMD5Hash(LogItem.getExceptionId(ex)));
                report.AppendLine(ex == null ? "(no exception)" : ex.ToString());
                File.WriteAllText(fileName, report.ToString());
                return fileName;
            }
            catch
            {
                // Returning null keeps a crash handler from throwing while it reports a crash;
                // callers must treat null as "not saved".
                return null;
            }
        }

        /// <summary>
        /// Lowercase hex MD5 of the UTF-8 bytes; null hashes the same as an empty string, and the
        /// 16 hash bytes give 32 characters.
        /// </summary>
        public static string ComputeMD5Hash(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                StringBuilder result = new StringBuilder();
                foreach (byte b in hash)
                {
                    result.Append(b.ToString("x2"));
                }
                return result.ToString();
            }
        }
    }
}
