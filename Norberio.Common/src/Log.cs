using System;
using System.IO;

namespace Norberio.Common
{
    /// <summary>
    /// Trace log: every line goes to System.Diagnostics.Trace and, while a log file is open
    /// through OpenLog, to that file too.
    /// </summary>
    public static class Log
    {
        private static readonly object _locker = new object();
        private static StreamWriter _writer;

        /// <summary>
        /// Counter that numbers the connection threads in trace output.
        /// </summary>
        public static int NThread;

        public static void OpenLog(string path, int level, string header)
        {
            lock (_locker)
            {
                CloseLog();
                _writer = new StreamWriter(path, true) { AutoFlush = true };
                if (!string.IsNullOrEmpty(header))
                    _writer.WriteLine(header);
            }
        }

        public static void CloseLog()
        {
            lock (_locker)
            {
                _writer?.Dispose();
                _writer = null;
            }
        }

        public static void Trace(string message)
        {
            AddToLog(message);
        }

        public static void AddToLog(string message)
        {
            string line = DateTime.Now.ToString("HH:mm:ss.fff") + " " + message;
            System.Diagnostics.Trace.WriteLine(line);
            lock (_locker)
            {
                _writer?.WriteLine(line);
            }
        }

        public static void TraceException(Exception ex)
        {
            TraceException(ex, null);
        }

        public static void TraceException(Exception ex, string context)
        {
            AddToLog((string.IsNullOrEmpty(context) ? "" : context + ": ") + ex);
        }
    }
}
