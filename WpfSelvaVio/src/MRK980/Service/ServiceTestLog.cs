using System;
using System.Collections.Generic;
using System.IO;

namespace Wpf_SelvaVio.MRK980.Service
{
    /// <summary>
    /// Text log of the service bench: each line is timestamped and kept in memory, and the lines
    /// are appended to the log file every FlushEveryLogNum lines and when the program ends.
    /// </summary>
    public class ServiceTestLog
    {
        // file not in the code: ServiceTests.log in the program's log folder
        private static readonly string FilePath = Path.Combine(Const.SETTINGS_LOG_DIR, "ServiceTests.log");
        private readonly List<string> _lines = new List<string>();

        public int FlushEveryLogNum { get; set; } = 1;

        public ServiceTestLog()
        {
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Flush();
        }

        public void AddToLog(string text)
        {
            lock (_lines)
            {
                _lines.Add($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {text}");
                if (_lines.Count >= FlushEveryLogNum)
                    Flush();
            }
        }

        private void Flush()
        {
            lock (_lines)
            {
                if (_lines.Count == 0)
                    return;
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    File.AppendAllLines(FilePath, _lines);
                    _lines.Clear();
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex, "ServiceTestLog");
                }
            }
        }
    }
}
