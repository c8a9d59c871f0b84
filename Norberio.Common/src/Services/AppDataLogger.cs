using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Threading;

namespace Norberio.Common.Services
{
    public class AppDataLogger
    {
        /// <summary>
        /// Wait limit for the shared lock; AddLog drops the message and Flush writes nothing if the
        /// lock is not taken in time.
        /// </summary>
        const int LOCK_TAKE_TIMEOUT = 50; //ms

        /// <summary>
        /// Single shared logger; the private constructor leaves Instance as the only way to reach
        /// it.
        /// </summary>
        private static readonly AppDataLogger _instance = new AppDataLogger();

        static AppDataLogger()
        {
        }

        #region Properties

        private object _locker = new object();

        /// <summary>
        /// Get TimeStamps time format used to register new logs.
        /// It can be None, Time o Incremental.
        /// </summary>
        public TimeStamps TimeStamps { get; set; }

        /// <summary>
        /// Return true if log file is open, false elsewhere.
        /// </summary>
        public bool IsOpened { get; private set; }

        private string _file;
        private bool _addHeader;
        private string _header;

        /// <summary>
        /// Defines how many log events are flushed
        /// on log file in a single operation.
        /// </summary>
        private int _flushEveryEventsNumber;

        /// <summary>
        /// Defines how many log events are flushed
        /// on log file in a single operation.
        /// </summary>
        public int FlushEveryEventsNumber
        {
            get { return _flushEveryEventsNumber; }
            set
            {
                // Tests the current field, not the new value, so a positive count can be replaced
                // by zero or a negative number, while a non-positive count can never change again.
                if (_flushEveryEventsNumber > 0)
                    _flushEveryEventsNumber = value;
            }
        }

        /// <summary>
        /// List of log events stored in memory before to be appended
        /// on log file.
        /// </summary>
        private AppLogEventCollection _logevents;
        /// <summary>
        /// Enables or disable log for each log domain.
        /// </summary>
        protected Dictionary<AppLogDomain, bool> _enabledDomains;

        /// <summary>
        /// Event raised on each new log
        /// </summary>
        public event EventHandler<AppLogEventEventArgs> NewLog;

        /// <summary>
        /// Used to store last log time to get elapsed time from
        /// last registration.
        /// </summary>
        private DateTime _lastLogTime;

        #endregion

        #region Public methods
        
        public static AppDataLogger Instance
        {
            get
            {
                return _instance;
            }
        }


        private AppDataLogger()
        {
            _flushEveryEventsNumber = 10;
            _logevents = new AppLogEventCollection();
            this._addHeader = false;
            this.TimeStamps = TimeStamps.Time;
            _lastLogTime = DateTime.Now;
            // Every AppLogDomain value must have an entry here, or IsDomainEnabled throws for it.
            _enabledDomains = new Dictionary<AppLogDomain, bool>()
            {
                { AppLogDomain.Discovery, true },
                { AppLogDomain.Communication, true },
                { AppLogDomain.Gui, true },
                { AppLogDomain.Remote, true }
            };
        }

        public void Open(string path, string name, string app = "")
        {
            try
            {
                // The folder is never created here; a missing folder makes Open fail.
                if (!Directory.Exists(path))
                    throw new Exception(string.Format("Required log path ['{0}' doesn't exixt.", path));

                this._file = this.CreateFileName(path, name);
            }
            catch (Exception ex)
            {
                // The folder check and name lookup failures both surface with this wrapper
                // message, the original kept as inner exception.
                throw new Exception("Error occurred opening log file.", ex);
            }

            // Clean old logs
            CleanOldLog(path, 10);

            // With no app name no header is written, and the previous header flag is left as it
            // was.
            if (!string.IsNullOrEmpty(app))
            {
                this._addHeader = true;

                this._header = string.Format("{0} log file.\n", app);                
                var d = DateTime.Now;
                this._header += string.Format("Created on {0} - {1}.\n", d.ToShortDateString(), d.ToLongTimeString());
            }
        }

        /// <summary>
        /// Blocks until the buffered events have been written.
        /// </summary>
        public void Close()
        {
            Flush(this._file, true).Wait();
        }

        String CreateFileName(string path, string name)
        {
            DateTime today = DateTime.Now;
            // Example: name "app" on 5 March 2024 gives "app_20240305".
            name = String.Format("{0}_{1:D4}{2:D2}{3:D2}", name, today.Year, today.Month, today.Day);

            // Find unique name
            int i = 0;
            String file = Path.Combine(path, name + ".log");
            // First try is "name.log", then "name(1).log", "name(2).log" and so on until a name
            // not on disk is found.
            do
            {
                if (i > 0)
                    file = Path.Combine(path, name + "(" + i.ToString() + ").log");
                i++;
            }
            while (System.IO.File.Exists(file));

            return file;
        }


        /// <summary>
        /// Writes the buffered events to another file and keeps them in memory, so they are still
        /// written later by Close.
        /// </summary>
        public async void Save(string fname)
        {
            await Flush(fname, false);
        }

        private void CleanOldLog(string path, int days)
        {
            string[] logfiles = Directory.GetFiles(path, "*.log", SearchOption.TopDirectoryOnly);
            foreach (string f in logfiles)
            {
                var file = new FileInfo(f);
                var age = DateTime.Now.Subtract(file.CreationTime);
                // Age comes from the file creation time, not the last write time.
                if (age.TotalDays >= days)
                {
                    try
                    {
                        // A file that cannot be deleted, for example one still open, is skipped
                        // and the rest are still checked.
                        System.IO.File.Delete(f);
                    }
                    catch
                    {

                    }
                }
            }
        }
        
        /// <summary>
        /// Flush log messages to log file depending on FlushEveryEventsNumber.
        /// </summary>
        /// <param name="fname">Log file name.</param>
        private Task Flush(string fname, bool clearEvents = true)
        {
            return Task.Run(() =>
            {                
                bool lockTaken = false;
                try
                {
                    Monitor.TryEnter(this._locker, LOCK_TAKE_TIMEOUT, ref lockTaken);
                    // With the lock not taken, nothing is written and the buffer is kept.
                    if (lockTaken && _logevents.Count > 0)
                    {
                        // Save log events
                        using (StreamWriter w = new StreamWriter(fname, true))
                        {
                            // The header is written once, on the first flush that has events, then
                            // turned off.
                            if (_addHeader)
                            {
                                w.WriteLine(_header);
                                _addHeader = false;
                            }

                            var l = "";
                            string[] details;
                            foreach (var le in _logevents)
                            {
                                // Timestamps
                                l = "";
                                if (le.TimeStamps != "")
                                    l += "[" + le.TimeStamps + "] - ";

                                // Log type
                                l += "[" + this.GetLogType(le.Type) + "]: ";

                                // Message
                                l += le.Message + "\n";
                                // Details, if any
                                if (!string.IsNullOrEmpty(le.Details))
                                {
                                    // Each detail line goes on its own output line after the
                                    // message.
                                    details = le.Details.Split('\n');
                                    foreach(string d in details)
                                        l += d + "\n";
                                }

                                // Write on file
                                w.WriteLine(l);
                            }
                        }
                        // Only cleared once written, while the lock is still held.
                        if (clearEvents)
                            _logevents.Clear();
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(this._locker);
                }
            });
        }

        public void AddLog(AppLogDomain domain, LogType type, string message, string details = null)
        {            
            bool lockTaken = false;
            // A message arriving while the lock is busy beyond the timeout is silently dropped.
            Monitor.TryEnter(this._locker, LOCK_TAKE_TIMEOUT, ref lockTaken);
            if (lockTaken)
            {
                try
                {
                    // An undefined domain throws here; the empty catch below swallows it, so the
                    // message is simply not logged.
                    if (this.IsDomainEnabled(domain))
                    {
                        // Create event
                        var le = new AppLogEvent(type, domain, message, this.GetTimeStamps(), details);
                        // Add to collection
                        this._logevents.Add(le);

                        // Event notification
                        this.OnNewLog(le);

                        // Log on Debug environment
                        Log.Trace(string.Format("{0} [{1}]: {2}{3}", domain, type, message, details != null ? " - " + details : ""));
                    }
                }
                catch
                {

                }
                finally
                {
                    Monitor.Exit(this._locker);
                }
            }
        }

        /// <summary>
        /// The event details carry the full exception text including the stack trace.
        /// </summary>
        public void AddException(AppLogDomain domain, string context, Exception ex)
        {
            this.AddLog(domain, LogType.Error, string.Format("Error occurred on {0} function: {1}", context, ex.Message), ex.ToString());
            Log.TraceException(ex);
        }

        /// <summary>
        /// Get a string representing the current time stamps
        /// using TimeStamps enumaration type.
        /// </summary>
        /// <returns>A string representing the current time stamps.</returns>
        private string GetTimeStamps()
        {
            string ts = "";            
            switch (TimeStamps)
            {
                case TimeStamps.Time:
                    var dt = DateTime.Now.TimeOfDay;
                    // Example: 9:05:07.042 gives "09:05:07:042"; the last separator is a colon,
                    // not a dot.
                    ts = string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D3}", dt.Hours, dt.Minutes, dt.Seconds, dt.Milliseconds);
                    break;
                case TimeStamps.Incremental:
                    // Elapsed time since the previous incremental stamp, or since the logger was
                    // created for the first one.
                    var diff = DateTime.Now - this._lastLogTime;
                    _lastLogTime = DateTime.Now;
                    // Days are not shown, so a gap of 25 hours appears as "+01:00:00:000".
                    ts = string.Format("+{0:D2}:{1:D2}:{2:D2}:{3:D3}", diff.Hours, diff.Minutes, diff.Seconds, diff.Milliseconds);
                    break;
                default:
                    break;
            }
            return ts;
        }

        /// <summary>
        /// Return a char that represent the log type.
        /// </summary>
        /// <param name="type">Log type.</param>
        /// <returns>A string that rappresent the current log type.</returns>
        private string GetLogType(LogType type)
        {
            string l = "";
            switch (type)
            {
                case LogType.Alarm:
                    return "A";                    
                case LogType.Debug:
                    return "D";                    
                case LogType.Error:
                    return "E";                    
                case LogType.Info:
                    return "I";                    
                case LogType.Warning:
                    return "W";                    
                default:
                    break;
            }

            // An unknown type gives an empty letter, written as "[]".
            return l;
        }

        /// <summary>
        /// Check if log domain is enabled.
        /// </summary>
        /// <param name="domain">Log domain.</param>
        /// <returns>True if domian is enabled.</returns>
        /// <exception cref="Exception">It occurs if the log domain is not defined.</exception>
        public bool IsDomainEnabled(AppLogDomain domain)
        {
            if (this._enabledDomains.ContainsKey(domain))
                return this._enabledDomains[domain];
            throw new Exception(string.Format("Log domain {0} not defined.", domain));
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Raised for each accepted message before it reaches the file.
        /// </summary>
        protected void OnNewLog(AppLogEvent logEvent)
        {
            if (NewLog != null)
                NewLog(this, new AppLogEventEventArgs(logEvent));
        }
        #endregion
    }
}
