/*
 * Writes log lines to one file per day. Initialize creates the folder. Write, which Info, Warn and
 * Error all use, retries Initialize while the folder is unknown, formats the line and appends it
 * under a lock.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace OneNoteGardeBex.Logging
{
    /// <summary>
    /// Appends timestamped lines to a daily log file under the user's local application data
    /// folder. Every failure inside the logger is swallowed, so logging never throws into its
    /// caller.
    /// </summary>
    public static class Logger
    {
        private static readonly object _gate = new object();
        /// <summary>
        /// Null until Initialize succeeds; a failed Initialize leaves it null, so the next Write
        /// tries again.
        /// </summary>
        private static string _logDirectory;

        public static void Initialize()
        {
            try
            {
                string dir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "OneNoteGardeBex", "Logs");
                Directory.CreateDirectory(dir);
                _logDirectory = dir;
            }
            catch
            {
                _logDirectory = null;
            }
        }

        public static void Info(string message) => Write("INFO", message, null);

        public static void Warn(string message) => Write("WARN", message, null);

        public static void Error(string message, Exception exception) => Write("ERROR", message, exception);

        private static void Write(string level, string message, Exception exception)
        {
            try
            {
                if (_logDirectory == null) Initialize();
                if (_logDirectory == null) return;
                // Line layout: the invariant-culture timestamp to milliseconds, the level, the
                // managed thread id and the message, then, on a new line, the exception's text
                // when one is given.
                string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] [{2}] {3}{4}{5}",
                    DateTime.Now, level, Thread.CurrentThread.ManagedThreadId, message,
                    exception == null ? "" : Environment.NewLine, exception);
                string file = Path.Combine(_logDirectory, "gardebex-" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log");
                // The lock keeps appends from different threads of this process from interleaving
                // in the file.
                lock (_gate)
                {
                    File.AppendAllText(file, line + Environment.NewLine);
                }
            }
            catch
            {
                // Logging must never break the caller.
            }
        }
    }
}
