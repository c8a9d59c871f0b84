/*
 * Runs a load or a save of a configuration file on MTK952 units as a small state machine per
 * device, kept in ActivityData entries of _activityData. Connect opens the port or retries every
 * 500 ms, and the ConnectionOpened and BrowseCompleted handlers advance the state and call Run.
 * RunLoadConfig or RunSaveConfig does the work once the unit is browsed. A load finishes when the
 * replies counted by OnDataChanged reach the expected writes; a save finishes as soon as its
 * elements are built. Device events are reposted to the UI thread, and Done fires once every entry
 * has ended in Success or Failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using SeldeVo;
using SeldeVo.MTK952;

namespace Wpf_SelvaVio.MTK.ConfigFiles
{
    /// <summary>
    /// Run engine of the config panel: connects the unit, browses it, then loads the file's presets
    /// into it (counting the expected replies) or builds the elements to save.
    /// </summary>
    public partial class ConfigFileCtrl : UserControl
    {
        /// <summary>
        /// Stored in ActivityData.Error; the status label shows the code's name when no message is
        /// given.
        /// </summary>
        public enum ErrorCode
        {
            None = 0,
            NullDeviceData = 1,
            FileNotExist = 2,
            EventNotFromDevice = 3,
            ConnectionNotSupported = 4,
            Exception = 5,
            DeviceUnknown = 7,
            InvalidState = 9,
            UnhandledState = 10,
            Timeout = 11,
            InvalidApp = 13,
            InvalidFileFormat = 14
        }

        public enum Activity
        {
            None = 0,
            LoadConfig = 1,
            SaveConfig = 2
        }

        /// <summary>
        /// Reply signature: the Command and SubCommand of the DataChanged event expected after a write.
        /// </summary>
        public class CmdData
        {
            /// <summary>
            /// Compared with DataChangedEventArgs.Command and SubCommand; a reply counts only when
            /// both match.
            /// </summary>
            public int Cmd { get; set; }
            public int SubCmd { get; set; }

            public CmdData(int NewCmd, int NewSubCmd)
            {
                Cmd = NewCmd;
                SubCmd = NewSubCmd;
            }
        }

        public class ConfigData
        {
            public string FileName { get; set; }
            /// <summary>
            /// Keyed by the event sender the replies will come from. Each list holds one entry for
            /// each write to that sender, duplicates included.
            /// </summary>
            public Dictionary<object, List<CmdData>> CmdToSend { get; set; }
            /// <summary>
            /// A sender needs an entry here as well as in CmdToSend, or OnDataChanged ignores its
            /// replies.
            /// </summary>
            public Dictionary<object, List<CmdData>> CmdReceived { get; set; }

            public ConfigData()
            {
                FileName = "";
                CmdToSend = new Dictionary<object, List<CmdData>>();
                CmdReceived = new Dictionary<object, List<CmdData>>();
            }
        }

        /// <summary>
        /// One requested activity: what to do on which device, with which file.
        /// </summary>
        public class Data
        {
            public Activity ActivityRequired { get; set; }
            public WDevice Device { get; set; }
            public ConfigData FileData { get; set; }
        }

        /// <summary>
        /// A normal run goes Idle, Connecting (Reconnecting while retrying), Connected, Browsing,
        /// Browsed, then Success or Failed. IsActivityCompleted treats Success and Failed as final.
        /// </summary>
        private enum State
        {
            Idle = 0,
            Connecting,
            Connected,
            Reconnecting,
            Browsing,
            Browsed,
            Failed,
            Success
        }

        /// <summary>
        /// Run state of one device. The timer is a System.Timers.Timer, so TimerElaplsed is raised
        /// on a thread-pool thread.
        /// </summary>
        private class ActivityData
        {
            public event EventHandler TimerElaplsed;
            /// <summary>
            /// Keeps the default AutoReset, so it ticks repeatedly until StopTimer;
            /// OnDataTimerElaplsed stops it at its first tick.
            /// </summary>
            private System.Timers.Timer _timer;

            public Activity Activity { get; private set; }
            public WDevice Device { get; set; }
            /// <summary>
            /// True means the run opened the connection and closes it on success. Connect sets it
            /// on each attempt.
            /// </summary>
            public bool DisconnectOnDone { get; set; }
            public ConfigData FileData { get; set; }
            public State State { get; set; }
            public ErrorCode Error { get; set; }

            public ActivityData(WDevice device, Activity activity)
            {
                Device = device;
                Activity = activity;
                State = State.Idle;
                Error = ErrorCode.None;
                DisconnectOnDone = true;

                _timer = new System.Timers.Timer();
                // The entry itself is passed as sender, which is how OnDataTimerElaplsed finds the
                // run to retry.
                _timer.Elapsed += (s, e) => TimerElaplsed?.Invoke(this, EventArgs.Empty);
            }

            public void StartTimer(int ms)
            {
                _timer.Interval = ms;
                _timer.Start();
            }

            public void StopTimer()
            {
                _timer.Stop();
            }
        }

        /// <summary>
        /// The Device elements built by the last save run (clone entry first, then the normal one).
        /// </summary>
        public List<XElement> GetSaveConfigData()
        {
            // Returns the list itself, not a copy. The next save run clears it when its device
            // connects.
            return _XDeviceData;
        }

        /// <summary>
        /// Loads FilePath into the unit; the host may have created the panel for saving.
        /// </summary>
        public void StartLoad(string FilePath)
        {
            _Load = true;
            Start(FilePath, true, false);
        }

        /// <summary>
        /// Run calls this again each time the state advances. Only Connected and Browsed are valid
        /// here; any other state fails the run with UnhandledState.
        /// </summary>
        private void RunLoadConfig(MTK952 device, ActivityData data)
        {
            switch (data.State)
            {
                case State.Connected:
                    BrowseIfNeeded(device, data);
                    break;
                case State.Browsed:
                    // A browsed unit without a product version fails with InvalidApp before the
                    // file is opened.
                    if (device.ProductVer == null)
                    {
                        Failed(device, data, ErrorCode.InvalidApp, "");
                        break;
                    }
                    try
                    {
                        XDocument doc;
                        // Opened read-only with FileShare.Read, so other readers may keep the file
                        // open. The reader is closed before any command is sent.
                        using (StreamReader reader = new StreamReader(new FileStream(data.FileData.FileName, FileMode.Open, FileAccess.Read, FileShare.Read)))
                            doc = XDocument.Load(reader);
                        XElement XFormat = doc.Element("FileConfig");
                        int matching = -1;
                        string serial = "";
                        // The root must be FileConfig with Format "1", and FindDeviceInList must
                        // return an entry; otherwise the run fails with InvalidFileFormat.
                        // FindDeviceInList also sets matching, and only whether it equals 3 is
                        // passed on, as a flag.
                        XElement XDevice = (XFormat != null && (string)XFormat.Attribute("Format") == "1") ? FindDeviceInList(XFormat, ref matching, ref serial) : null;
                        if (XDevice == null)
                        {
                            Failed(device, data, ErrorCode.InvalidFileFormat, "");
                            break;
                        }

                        // Guards against a second subscription. It is one flag for the whole
                        // control, cleared by RefreshInfoAdvanced when a load reaches 100 %.
                        if (!_EventsAttached)
                        {
                            device.MainProcessor.DataChanged += OnDataChanged;
                            device.MainProcessor.ErrorResponse += On_ErrorResponse;
                            _EventsAttached = true;
                        }

                        // The first pass only records the reply each write should produce, so the
                        // lists exist before the second pass sends the writes.
                        Dictionary<object, List<CmdData>> cmdToSend = data.FileData.CmdToSend;
                        PreparePresetsCmdList(XDevice, matching == 3, ref cmdToSend, false, device, data, null);
                        OnInfo(device, "Loading Config...", 0);
                        PreparePresetsCmdList(XDevice, matching == 3, ref cmdToSend, true, device, data, null);
                        // The run does not end here. It ends when the counted replies reach the
                        // expected ones, which happens in this very call if nothing is expected.
                        RefreshInfoAdvanced(data);
                    }
                    catch (Exception e)
                    {
                        Log.WriteStringToLog(e, "RunLoadConfig");
                        Failed(device, data, ErrorCode.Exception, e.Message);
                    }
                    break;
                default:
                    Failed(device, data, ErrorCode.UnhandledState, "");
                    break;
            }
        }

        /// <summary>
        /// Unlike a load, a save waits for no replies: it builds the elements from the browsed data
        /// and finishes in the same call.
        /// </summary>
        private void RunSaveConfig(MTK952 device, ActivityData data)
        {
            switch (data.State)
            {
                case State.Connected:
                    // Clearing at Connected drops the elements of an earlier run, so
                    // GetSaveConfigData returns only this run's.
                    _XDeviceData.Clear();
                    BrowseIfNeeded(device, data);
                    break;
                case State.Browsed:
                    if (device.ProductVer == null)
                    {
                        Failed(device, data, ErrorCode.InvalidApp, "");
                        break;
                    }
                    try
                    {
                        OnInfo(device, "Start Creating", 0);
                        // With both _Clone and _Normal set, two elements are added, clone first.
                        if (_Clone)
                            _XDeviceData.Add(CreateDeviceConfigElement(device, true, _configoption));
                        if (_Normal)
                            _XDeviceData.Add(CreateDeviceConfigElement(device, false, _configoption));
                        OnInfo(device, "Done", 100);
                        OnActivityDone(data);
                    }
                    catch (Exception e)
                    {
                        Log.WriteStringToLog(e, "RunSaveConfig");
                        Failed(device, data, ErrorCode.Exception, e.Message);
                    }
                    break;
                default:
                    Failed(device, data, ErrorCode.UnhandledState, "");
                    break;
            }
        }

        /// <summary>
        /// Both activities need a fully browsed unit (FSProc's Self browse, which reads the modes,
        /// presets and transmitter settings); a unit browsed only partly is browsed again.
        /// </summary>
        private void BrowseIfNeeded(MTK952 device, ActivityData data)
        {
            // Browsing completes asynchronously: the state becomes Browsing, and OnBrowseCompleted
            // later moves it to Browsed and calls Run again. A unit already fully browsed goes
            // straight to Browsed.
            if (!device.MainProcessor.BrowseData.Browsed || device.MainProcessor.BrowseData.Mode != WDevice.BrowsingMode.Self)
            {
                data.State = State.Browsing;
                OnInfo(device, "Browsing device...");
                device.MainProcessor.BrowseCompleted += OnBrowseCompleted;
                device.MainProcessor.Browse(WDevice.BrowsingMode.Self, "");
            }
            else
            {
                data.State = State.Browsed;
                Run(device, data);
            }
        }

        /// <summary>
        /// Counts a reply when it matches a write expected from the same sender (the processor the
        /// write was registered under).
        /// </summary>
        private void OnDataChanged(object sender, Norberio.Protocol.Msg.DataChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => OnDataChanged(sender, e)));
                return;
            }

            try
            {
                // Walks a snapshot of the entries, so the loop is not invalidated if the
                // collection changes while replies are counted.
                foreach (ActivityData data in _activityData.Values.ToList())
                {
                    // Finished runs are skipped, and so are senders that lack an entry in either
                    // dictionary.
                    if (data.State == State.Success || !data.FileData.CmdToSend.ContainsKey(sender) || !data.FileData.CmdReceived.ContainsKey(sender))
                        continue;
                    foreach (CmdData cmd in data.FileData.CmdToSend[sender])
                    {
                        // The break counts a reply once even when the same Command and SubCommand
                        // are expected several times, so each such write needs its own reply.
                        if (cmd.Cmd == e.Command && cmd.SubCmd == e.SubCommand)
                        {
                            data.FileData.CmdReceived[sender].Add(new CmdData(e.Command, e.SubCommand));
                            RefreshInfoAdvanced(data);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "OnDataChanged");
            }
        }

        private void On_ErrorResponse(object sender, Norberio.Protocol.Msg.ErrorMsgEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => On_ErrorResponse(sender, e)));
                return;
            }
            // Uses the exception's message if there is one, else the parse error turned into text.
            // Failures are only collected and flagged by the alarm button; they do not stop the
            // load.
            _cmdFailed.Add(e.Exception != null ? e.Exception.Message : Norberio.Protocol.Msg.GetParseErrorDescr(e.ParseError));
            btnAlarmWarning.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows the share of expected replies received; the load is done at 100 %.
        /// </summary>
        private void RefreshInfoAdvanced(ActivityData data)
        {
            if (data.Activity != Activity.LoadConfig || data.State == State.Success)
                return;

            // Counts across all senders. For example, 10 replies for 40 expected writes show 25 %.
            int toSend = data.FileData.CmdToSend.Values.Sum(x => x.Count);
            int received = data.FileData.CmdReceived.Values.Sum(x => x.Count);
            // With no expected writes the load is at 100 % at once, and Math.Min caps the value
            // when more replies are counted than expected. Integer division rounds down, so 39 of
            // 40 shows 97 and only the last reply reaches 100.
            int percentage = toSend == 0 ? 100 : Math.Min(100, received * 100 / toSend);
            if (_cmdFailed.Count > 0)
                btnAlarmWarning.Visibility = Visibility.Visible;
            OnInfo(data.Device, "Loading Config...", percentage);
            if (percentage == 100)
            {
                MTK952 device = (MTK952)data.Device;
                // The handlers are removed before the run is marked done, so later replies no
                // longer reach OnDataChanged.
                if (_EventsAttached)
                {
                    device.MainProcessor.DataChanged -= OnDataChanged;
                    device.MainProcessor.ErrorResponse -= On_ErrorResponse;
                    _EventsAttached = false;
                }
                OnActivityDone(data);
            }
        }

        /// <summary>
        /// There are three outcomes. No connection object fails the run with
        /// ConnectionNotSupported. A closed port is opened. An open port is used as it is and left
        /// open afterwards.
        /// </summary>
        private void Connect(WDevice device, ActivityData data)
        {
            IDeviceConnection conn = WDevice.GetIConnection(device);
            if (conn == null)
            {
                Failed(device, data, ErrorCode.ConnectionNotSupported, "");
            }
            else if (!conn.IsPortOpened)
            {
                // Only a connection the control opened itself is closed when done.
                data.DisconnectOnDone = true;
                conn.ConnectionOpened += OnDeviceConnectionOpened;
                conn.Timeout += OnDeviceCommunicationTimeout;
                data.State = State.Connecting;
                OnInfo(device, "Connecting to device...");
                // When Reconnect returns false, the run waits in Reconnecting and the timer calls
                // Connect again after 500 ms.
                if (!conn.Reconnect())
                {
                    data.State = State.Reconnecting;
                    data.StartTimer(500);
                }
            }
            else
            {
                data.DisconnectOnDone = false;
                data.State = State.Connected;
                // Run is queued rather than called, so it starts only after the current call has
                // returned.
                Dispatcher.BeginInvoke((Action)(() => Run(device, data)));
            }
        }

        /// <summary>
        /// Acts only on an open port, and detaches both connection handlers before closing it.
        /// </summary>
        private void Disconnect(WDevice device)
        {
            IDeviceConnection conn = WDevice.GetIConnection(device);
            if (conn != null && conn.IsPortOpened)
            {
                conn.ConnectionOpened -= OnDeviceConnectionOpened;
                conn.Timeout -= OnDeviceCommunicationTimeout;
                conn.Disconnect();
            }
        }

        /// <summary>
        /// data is null when the event came from a device with no entry. Only the error is shown
        /// then, but the completion check still runs.
        /// </summary>
        private void Failed(WDevice device, ActivityData data, ErrorCode error, string msg)
        {
            if (data != null)
            {
                data.State = State.Failed;
                data.Error = error;
                data.StopTimer();
            }
            OnError(device, error, msg);

            if (IsActivityCompleted())
                ActivityCompleted();
        }

        private bool IsActivityCompleted()
        {
            // All is true for an empty collection, so with no entries the activity counts as
            // completed.
            return _activityData.Values.All(d => d.State == State.Failed || d.State == State.Success);
        }

        private void ActivityCompleted()
        {
            // _running is cleared on the calling thread; only Done itself is moved to the UI
            // thread.
            _running = false;
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => Done?.Invoke(this, EventArgs.Empty)));
                return;
            }
            Done?.Invoke(this, EventArgs.Empty);
        }

        private void OnActivityDone(ActivityData data)
        {
            data.State = State.Success;
            // The retry handler is removed, so a timer tick after success cannot reach it.
            data.TimerElaplsed -= OnDataTimerElaplsed;
            OnDoneOnDevice(data);
            // A connection the control found already open stays open.
            if (data.DisconnectOnDone)
                Disconnect(data.Device);

            if (IsActivityCompleted())
                ActivityCompleted();
        }

        private void OnDeviceCommunicationTimeout(object sender, Norberio.Protocol.Msg.MsgEventArgs e)
        {
            // Device events come on the device's thread; the run goes on on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => OnDeviceCommunicationTimeout(sender, e)));
                return;
            }
            // The sender must be a device with an entry; any other sender is ignored.
            WDevice device = sender as WDevice;
            if (device != null && _activityData.ContainsKey(device))
            {
                ActivityData data = _activityData[device];
                // A run that has already finished ignores later timeouts. Otherwise the port is
                // closed first, then the run is marked failed.
                if (data.State != State.Failed && data.State != State.Success)
                {
                    Disconnect(device);
                    Failed(device, data, ErrorCode.Timeout, "");
                }
            }
        }

        private void OnDeviceConnectionOpened(object sender, EventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => OnDeviceConnectionOpened(sender, e)));
                return;
            }
            WDevice device = sender as WDevice;
            // A sender that is not a WDevice is reported with no device, so no DeviceDone is
            // raised for it.
            if (device == null)
            {
                OnError(null, ErrorCode.EventNotFromDevice);
                return;
            }
            ((IDeviceConnection)sender).ConnectionOpened -= OnDeviceConnectionOpened;

            // Only a run waiting in Connecting advances; an unknown device fails with
            // DeviceUnknown, and any other state with InvalidState.
            if (!_activityData.ContainsKey(device))
                Failed(device, null, ErrorCode.DeviceUnknown, "Error occured in connection opened event handler");
            else if (_activityData[device].State != State.Connecting)
                Failed(device, _activityData[device], ErrorCode.InvalidState, "Error occured in connection opened event handler");
            else
            {
                _activityData[device].State = State.Connected;
                Run(device, _activityData[device]);
            }
        }

        private void OnBrowseCompleted(object sender, EventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => OnBrowseCompleted(sender, e)));
                return;
            }
            Processor processor = sender as Processor;
            if (processor == null)
                return;
            // Unsubscribed at once, so a later browse of the same processor does not call Run
            // again.
            processor.BrowseCompleted -= OnBrowseCompleted;
            WDevice device = processor.Parent;

            if (!_activityData.ContainsKey(device))
                Failed(device, null, ErrorCode.DeviceUnknown, "Error occured in browse completed event handler");
            else if (_activityData[device].State != State.Browsing)
                Failed(device, _activityData[device], ErrorCode.InvalidState, "Error occured in browse completed event handler");
            else
            {
                _activityData[device].State = State.Browsed;
                Run(device, _activityData[device]);
            }
        }

        /// <summary>
        /// Retries a connection that could not be reopened; a timer left from an earlier run finds
        /// no entry and does nothing.
        /// </summary>
        private void OnDataTimerElaplsed(object sender, EventArgs e)
        {
            ActivityData data = sender as ActivityData;
            if (data == null)
                return;
            // Stopped on the timer's thread before the repost, so no further ticks arrive while
            // the retry waits for the UI thread.
            data.StopTimer();
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => OnDataTimerElaplsed(sender, e)));
                return;
            }
            // The entry must still be in _activityData and still be Reconnecting, so a run that
            // has moved on or been replaced is not retried.
            if (_activityData.ContainsValue(data) && data.State == State.Reconnecting)
                Connect(data.Device, data);
        }

        private void OnDoneOnDevice(ActivityData data)
        {
            if (!Dispatcher.CheckAccess())
            {
                // Invoke, not BeginInvoke: the caller waits until the labels are set and
                // DeviceDone has run.
                Dispatcher.Invoke((Action)(() => OnDoneOnDevice(data)));
                return;
            }

            // Failed commands leave the run a success, but the panel shows "!" and "Finished"
            // instead of "OK".
            if (_cmdFailed.Count > 0)
            {
                btnAlarmWarning.Visibility = Visibility.Visible;
                lblProgrPerc.Content = "!";
                lblStatus.Content = "Finished";
            }
            else
            {
                lblStatus.Content = "OK";
            }

            DeviceDone?.Invoke(new Data { ActivityRequired = data.Activity, Device = data.Device, FileData = data.FileData });
        }

        private void OnError(WDevice device, ErrorCode error)
        {
            OnError(device, error, "");
        }

        private void OnError(WDevice device, ErrorCode error, string msg)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke((Action)(() => OnError(device, error, msg)));
                return;
            }
            // With no message, the code's name is shown, for example "Timeout".
            lblStatus.Content = msg.Length > 0 ? msg : error.ToString();
            lblProgrPerc.Content = "";
            progressBar.Foreground = System.Windows.Media.Brushes.Red;
            progressBar.Background = System.Windows.Media.Brushes.Red;

            // A failing device with an entry still raises DeviceDone, so the host hears of each
            // known device that ended.
            if (device != null && _activityData.ContainsKey(device))
                DeviceDone?.Invoke(new Data { ActivityRequired = _activityData[device].Activity, Device = device, FileData = _activityData[device].FileData });
        }

        private void OnInfo(WDevice device, string msg, int percentage = -1)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke((Action)(() => OnInfo(device, msg, percentage)));
                return;
            }
            lblStatus.Content = msg;
            // The default -1 clears the percentage label and sets the bar to 0; a value of 30
            // shows "30" and fills the bar to 30.
            lblProgrPerc.Content = percentage >= 0 ? percentage.ToString() : "";
            progressBar.Value = Math.Max(percentage, 0);

            if (device != null && _activityData.ContainsKey(device))
                Info?.Invoke(new Data { ActivityRequired = _activityData[device].Activity, Device = device, FileData = _activityData[device].FileData });
        }
    }
}
