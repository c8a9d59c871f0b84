/*
 * Buffered text logger for named domains. Open picks a dated file name in an existing folder,
 * deletes files there older than ten days and prepares an optional header. Log calls are accepted
 * only for defined domains whose level flags are enabled. Each accepted entry is raised through
 * NewLog and buffered, and the buffer is appended to the file each time it reaches
 * FlushEveryEventsNumber entries or when Flush or Close is called. One lock guards the buffer, the
 * flush count and the domain level checks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.IO;

namespace Brarolio.Core.Log
{
    public class DataLogger : ILogger
    {
        /// <summary>
        /// Shared instance; the public constructor still lets callers create separate loggers with
        /// their own buffers and domains.
        /// </summary>
        private static readonly DataLogger _instance = new DataLogger();

        /// <summary>
        /// One-letter tag written for each level; a level not listed gets an empty tag.
        /// </summary>
        private static readonly Dictionary<Level, string> _levels = new Dictionary<Level, string>()
        {
            { Level.Verbose, "V" },
            { Level.Warning, "W" },
            { Level.Info, "I" },
            { Level.Debug, "D" },
            { Level.Error, "E" },
            { Level.Critical, "C" },
        };

        public static DataLogger Instance => _instance;

        public event EventHandler<LogEventEventArgs> NewLog;

        public TimeStamps TimeStamps
        {
            get;
            set;
        }

        public bool IsOpened
        {
            get;
            private set;
        }

        public int FlushEveryEventsNumber
        {
            get
            {
                lock (_locker)
                {
                    return _flushEveryEventsNumber;
                }
            }

            // Zero or negative values are ignored and the previous count is kept.
            set
            {
                lock (_locker)
                {
                    if (value > 0)
                    {
                        _flushEveryEventsNumber = value;
                    }
                }
            }
        }

        /// <summary>
        /// Level flags enabled for each domain; a domain must be added with AddDomain before any
        /// Log call names it.
        /// </summary>
        private Dictionary<string, Level> _domains = new Dictionary<string, Level>();
        private readonly object _locker = new object();
        private string _file;
        private bool _addHeader;
        private string _header;
        private int _flushEveryEventsNumber;
        private readonly List<LogEvent> _logevents;
        private DateTime _lastLogTime;

        public DataLogger()
        {
            _locker = new object();
            _flushEveryEventsNumber = 10;
            _logevents = new List<LogEvent>();
            _addHeader = false;
            TimeStamps = TimeStamps.Time;
            _lastLogTime = DateTime.Now;
        }

        /// <summary>
        /// Open does not create the file; it is created by the first Flush that has events to
        /// write.
        /// </summary>
        public void Open(string path, string name, string app = "")
        {
            try
            {
                // A missing folder is reported as an exception wrapped in "Error occurred opening
                // log file.".
                if (!Directory.Exists(path))
                {
                    throw new Exception("Required log path ['" + path + "' doesn't exit.");
                }

                _file = CreateFileName(path, name);
            }
            catch (Exception e)
            {
                throw new Exception("Error occurred opening log file.", e);
            }

            // Runs only after the file name is chosen, and deletes old files of every type in the
            // top level of the folder, not only log files.
            CleanOlgLog(path, 10);

            // With an app name, a two-line header is written once before the first flushed batch.
            if (!string.IsNullOrEmpty(app))
            {
                _addHeader = true;
                _header = app + " log file.\n";
                DateTime now = DateTime.Now;
                _header = _header + "Created on " + now.ToShortDateString() + " - " + now.ToLongTimeString() + ".\n";
            }
        }

        public void Close()
        {
            Flush();
        }

        /// <summary>
        /// Builds name_YYYYMMDD.log; if that file exists it tries name_YYYYMMDD(1).log, then (2),
        /// and so on, returning the first name that does not exist.
        /// </summary>
        private string CreateFileName(string path, string name)
        {
            DateTime now = DateTime.Now;
            name = string.Format("{0}_{1:D4}{2:D2}{3:D2}", name, now.Year, now.Month, now.Day);
            int suffix = 0;
            string filePath = Path.Combine(path, name + ".log");

            do
            {
                // The first pass keeps the plain name, because suffix is still 0 until it is
                // incremented below.
                if (suffix > 0)
                {
                    filePath = Path.Combine(path, name + "(" + suffix.ToString() + ").log");
                }

                suffix++;
            }
            while (File.Exists(filePath));

            return filePath;
        }

        private void CleanOlgLog(string path, int days)
        {
            string[] files = Directory.GetFiles(path, "*.*", SearchOption.TopDirectoryOnly);

            foreach (string fileName in files)
            {
                FileInfo fileInfo = new FileInfo(fileName);
                TimeSpan timeSpan = DateTime.Now.Subtract(fileInfo.CreationTime);
                // A file created ten or more days ago is deleted; a failed delete is ignored and
                // the scan continues.
                if (timeSpan.TotalDays >= (double)days)
                {
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Appends every buffered event to the file under the lock, writing the header first if it
        /// is still pending.
        /// </summary>
        public void Flush()
        {
            lock (_locker)
            {
                try
                {
                    if (_logevents.Count > 0)
                    {
                        using (StreamWriter streamWriter = new StreamWriter(_file, true))
                        {
                            if (_addHeader)
                            {
                                streamWriter.WriteLine(_header);
                                _addHeader = false;
                            }

                            foreach (LogEvent logevent in _logevents)
                            {
                                streamWriter.WriteLine(CreateLog(logevent));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Write errors go only to Trace; if Open was never called, the null file name
                    // makes the writer throw here.
                    Trace.WriteLine(ex.ToString());
                }
                finally
                {
                    // Runs on success and on failure, so events from a failed write are dropped
                    // rather than retried.
                    _logevents.Clear();
                }
            }
        }

        /// <summary>
        /// Produces "[time] - [I]: message", with each line of Details on its own following line;
        /// the time part is left out when the event has no timestamp.
        /// </summary>
        private string CreateLog(LogEvent log)
        {
            string result = "";
            if (!string.IsNullOrEmpty(log.TimeStamps))
            {
                result = result + "[" + log.TimeStamps + "] - ";
            }

            result = result + "[" + GetLogType(log.Level) + "]: ";
            result += log.Message;
            if (!string.IsNullOrEmpty(log.Details))
            {
                string[] detailLines = log.Details.Split('\n');
                foreach (string line in detailLines)
                {
                    result = result + "\n" + line;
                }
            }

            return result;
        }

        private string GetLogType(Level level)
        {
            if (_levels.ContainsKey(level))
            {
                return _levels[level];
            }

            return string.Empty;
        }

        /// <summary>
        /// Level is treated as flags: the result is true when any bit of level is enabled for the
        /// domain, and an undefined domain throws.
        /// </summary>
        public bool IsLevelEnabled(string domain, Level level)
        {
            lock (_locker)
            {
                if (IsDomainDefined(domain))
                {
                    if ((_domains[domain] & level) != 0)
                    {
                        return true;
                    }
                }
                else
                {
                    throw new NullReferenceException("Domain " + domain + " not defined.");
                }

                return false;
            }
        }

        public void EnableLogLevel(string domain, Level level, bool enable)
        {
            lock (_locker)
            {
                if (IsDomainDefined(domain))
                {
                    if (enable)
                    {
                        _domains[domain] |= level;
                    }
                    else
                    {
                        // Clears the given flag bits and leaves the other enabled levels as they
                        // are.
                        Dictionary<string, Level> domains = _domains;
                        string key = domain;
                        domains[key] &= ~level;
                    }

                    return;
                }

                throw new NullReferenceException("Domain " + domain + " not defined.");
            }
        }

        /// <summary>
        /// A domain that already exists keeps its current levels; this method does not take the
        /// lock.
        /// </summary>
        public void AddDomain(string domain, Level levels = Level.All)
        {
            if (!IsDomainDefined(domain))
            {
                _domains.Add(domain, levels);
            }
        }

        public void Log(string domain, Level level, string message)
        {
            if (IsLevelEnabled(domain, level))
            {
                AddLog(domain, level, message);
            }
        }

        /// <summary>
        /// A null exception throws even when the level is disabled; the entry text is the optional
        /// message, the exception's HResult as 8 hex digits, its message and its stack trace.
        /// </summary>
        public void Log(string domain, Level level, Exception ex, string message = "")
        {
            if (ex == null)
            {
                throw new NullReferenceException("Null exception logged");
            }

            if (IsLevelEnabled(domain, level))
            {
                StringBuilder stringBuilder = new StringBuilder();
                if (!string.IsNullOrEmpty(message))
                {
                    stringBuilder.Append(message + "\n");
                }

                stringBuilder.Append($"EXCEPTION [{ex.HResult:X8}]:  + {ex.Message}.\n");
                stringBuilder.Append("STACK TRACE:");
                stringBuilder.Append(ex.StackTrace);
                AddLog(domain, level, stringBuilder.ToString());
            }
        }

        /// <summary>
        /// Writes size bytes as hex and as characters: message "rx" with bytes 0x41 0x42 and size 2
        /// gives "rx: 41 42 - AB"; null or empty data, size 0 or a size past the buffer logs
        /// nothing.
        /// </summary>
        public void Log(string domain, Level level, string message, byte[] data, int size)
        {
            if (data != null && data.Length != 0 && size != 0 && size <= data.Length && IsLevelEnabled(domain, level))
            {
                string hexText = message;
                string charText = "";
                if (data != null)
                {
                    hexText += ": ";
                    for (int i = 0; i < size; i++)
                    {
                        hexText += $"{data[i]:X2} ";
                        charText += ((char)data[i]).ToString();
                    }

                    // Removes the space left after the last hex byte.
                    hexText = hexText.Substring(0, hexText.Length - 1);
                }

                AddLog(domain, level, hexText + " - " + charText);
            }
        }

        /// <summary>
        /// NewLog is raised on the calling thread before the event is buffered, so an exception
        /// from a handler stops the entry from being stored.
        /// </summary>
        protected void AddLog(string domain, Level level, string message, string details = null)
        {
            LogEvent logEvent = new LogEvent(level, domain, message, GetTimeStamps(), details);
            FireNewLogEvent(logEvent);
            lock (_locker)
            {
                _logevents.Add(logEvent);
                // Flush takes the same lock again, which works because lock is re-entrant for the
                // owning thread; clearing the buffer restarts the count.
                if (_logevents.Count == FlushEveryEventsNumber)
                {
                    Flush();
                }
            }
        }

        /// <summary>
        /// Time gives the time of day as "HH:MM:SS:mmm"; Incremental gives the time since the
        /// previous entry, for example "+00:00:01:250"; any other setting gives an empty string.
        /// </summary>
        private string GetTimeStamps()
        {
            string result = "";
            switch (TimeStamps)
            {
                case TimeStamps.Time:
                    {
                        TimeSpan timeOfDay = DateTime.Now.TimeOfDay;
                        result = $"{timeOfDay.Hours:D2}:{timeOfDay.Minutes:D2}:{timeOfDay.Seconds:D2}:{timeOfDay.Milliseconds:D3}";
                        break;
                    }

                case TimeStamps.Incremental:
                    {
                        // TimeSpan.Hours drops whole days, so a gap of more than a day shows only
                        // the remaining hours.
                        TimeSpan timeSpan = DateTime.Now - _lastLogTime;
                        _lastLogTime = DateTime.Now;
                        result = $"+{timeSpan.Hours:D2}:{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}:{timeSpan.Milliseconds:D3}";
                        break;
                    }
            }

            return result;
        }

        /// <summary>
        /// True when the domain has at least one level enabled; an undefined domain throws.
        /// </summary>
        protected bool IsDomainEnabled(string domain)
        {
            if (_domains.ContainsKey(domain))
            {
                return _domains[domain] != Level.None;
            }

            throw new Exception("Log domain " + domain + " not defined.");
        }

        private bool IsDomainDefined(string domain)
        {
            return _domains.ContainsKey(domain);
        }

        /// <summary>
        /// With no subscribers nothing is raised.
        /// </summary>
        protected void FireNewLogEvent(LogEvent logEvent)
        {
            this.NewLog?.Invoke(this, new LogEventEventArgs(logEvent));
        }
    }
}
