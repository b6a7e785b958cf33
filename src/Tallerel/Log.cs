using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Tallerel
{
    /// <summary>
    /// Appends entries to the add-in's log file, one entry per call: local time, level, event name,
    /// message, data (as its ToString) and exception. Calls from several threads are written one
    /// after the other; a failure to write is swallowed, so logging never breaks the caller.
    /// </summary>
    public static class Log
    {
        private static readonly object SyncRoot = new object();

        /// <summary>
        /// %APPDATA%\Tallerel\Logs\QuabeLio.log
        /// </summary>
        public static string LogFileName { get; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Tallerel", "Logs", "QuabeLio.log");

        public static void Info(Enum eventType, string message)
        {
            Write("INFO", eventType, message, null, null);
        }

        public static void Info(Enum eventType, string message, object data)
        {
            Write("INFO", eventType, message, data, null);
        }

        public static void Error(Enum eventType, string message)
        {
            Write("ERROR", eventType, message, null, null);
        }

        public static void Error(Enum eventType, string message, Exception exception)
        {
            Write("ERROR", eventType, message, null, exception);
        }

        public static void Error(Enum eventType, string message, object data)
        {
            Write("ERROR", eventType, message, data, null);
        }

        public static void Error(Enum eventType, string message, object data, Exception exception)
        {
            Write("ERROR", eventType, message, data, exception);
        }

        private static void Write(string level, Enum eventType, string message, object data, Exception exception)
        {
            try
            {
                var entry = new StringBuilder();
                entry.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture))
                    .Append(' ').Append(level)
                    .Append(' ').Append(eventType)
                    .Append(": ").Append(message);
                if (data != null)
                    entry.Append(" | ").Append(data);
                if (exception != null)
                    entry.AppendLine().Append(exception);
                entry.AppendLine();

                lock (SyncRoot)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFileName));
                    File.AppendAllText(LogFileName, entry.ToString(), Encoding.UTF8);
                }
            }
            catch (Exception)
            {
                // Logging must not fail the operation that logs.
            }
        }
    }
}
