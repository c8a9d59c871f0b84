/*
 * Loads a saved XML configuration onto an MRK9x0 receiver, or captures the receiver's current
 * settings as XML Device elements, and shows progress in a WPF user control. Start turns each
 * request into an ActivityData keyed by device in _activityData. Connection, browse, rack and
 * timer events then move it through Connecting, Connected, Browsing and Browsed before Run
 * dispatches to RunLoadConfig or RunSaveConfig. A load picks a Device entry with FindDeviceInList
 * and runs PrepareCmdList twice, first to record expected replies and then to send. OnDataChanged
 * counts the replies until RefreshInfoAdvanced reaches 100, while failure texts gather in
 * _cmdFailed for the alarm list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml.Linq;
using SeldeVo;
using SeldeVo.MRK9x0;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MRK9x0.ConfigFiles
{
    using MRK9x0 = SeldeVo.MRK9x0.MRK9x0;
    using AlarmListWnd = Wpf_SelvaVio.MFL.AlarmListWnd;

    /// <summary>
    /// Interaction logic for ConfigFileCtrl.xaml
    /// </summary>
    public partial class ConfigFileCtrl : UserControl
    {
        /// <summary>
        /// Outcome codes carried to the caller in DoneEventArgs.Error. Failed and OnError pass them
        /// on, and the DoneEventArgs constructor picks a DefaultMsg from them. The numbers are
        /// explicit, so a caller that stores or compares them as integers keeps the same meaning if
        /// entries are reordered in the source.
        /// </summary>
        public enum ErrorCode
        {
            None = 0,
            NullDeviceData = 1,
            FileNotExist = 2,
            EventNotFromDevice = 3,
            ConnectionNotSupported = 4,
            Exception = 5,
            Connection = 6,
            DeviceUnknown = 7,
            Browse = 8,
            InvalidState = 9,
            UnhandledState = 10,
            Timeout = 11,
            BlNotUpported = 12,
            InvalidApp = 13,
            InvalidFileFormat = 14
        }

        /// <summary>
        /// Payload of the Info event. OnInfo builds it on the UI thread right after setting
        /// lblStatus, lblProgrPerc and the progress bar to the same message and percentage, so a
        /// handler sees values that match what the control shows.
        /// </summary>
        public class InfoEventArgs : EventArgs
        {
            public WDevice Device { get; private set; }
            public string Message { get; private set; }
            public int Percentage { get; private set; }

            public InfoEventArgs(WDevice device, string msg, int percentage)
            {
                Device = device;
                Message = msg;
                Percentage = percentage;
            }

            /// <summary>
            /// A percentage of -1 means no percentage.
            /// </summary>
            public InfoEventArgs(WDevice device, string msg)
                : this(device, msg, -1)
            { }
        }

        /// <summary>
        /// Payload of DeviceDone. OnDoneOnDevice builds it through the two-argument constructor
        /// with Success true. OnError builds it with Success false, the error code, and the message
        /// given to Failed as the extra text, while DefaultMsg comes from the code alone.
        /// </summary>
        public class DoneEventArgs : EventArgs
        {
            /// <summary>
            /// Unlike the read-only properties below, this is a public writable field. OnError
            /// fills it with the msg passed to Failed, such as an exception's Message from
            /// RunLoadConfig or RunSaveConfig, or the fixed handler texts such as "Error occured in
            /// browse completed event handler".
            /// </summary>
            public string AccesoryMsg;

            public bool Success { get; private set; }
            public WDevice Device { get; private set; }
            public ErrorCode Error { get; private set; }
            public string DefaultMsg { get; private set; }

            /// <summary>
            /// Codes without a case, among them None, InvalidApp and InvalidFileFormat, leave
            /// DefaultMsg empty.
            /// </summary>
            public DoneEventArgs(bool success, WDevice device, ErrorCode error, string accMsg)
            {
                Success = success;
                Device = device;
                Error = error;
                AccesoryMsg = accMsg;

                // The text depends only on the code, never on accMsg. For example, a communication
                // timeout reaches here through Failed with ErrorCode.Timeout and an empty msg,
                // giving DefaultMsg "Communication timeout." and an empty AccesoryMsg.
                switch (error)
                {
                    case ErrorCode.NullDeviceData:
                        DefaultMsg = "Null reference for device data.";
                        break;
                    case ErrorCode.FileNotExist:
                        DefaultMsg = "Config file doesn't exist.";
                        break;
                    case ErrorCode.EventNotFromDevice:
                        DefaultMsg = "Received event not from device.";
                        break;
                    case ErrorCode.ConnectionNotSupported:
                        DefaultMsg = "Device does not support IDeviceConnection interface.";
                        break;
                    case ErrorCode.Exception:
                        DefaultMsg = "Interceped excpetion.";
                        break;
                    case ErrorCode.Connection:
                        DefaultMsg = "Error during connection to device.";
                        break;
                    case ErrorCode.DeviceUnknown:
                        DefaultMsg = "Received event form unknown device.";
                        break;
                    case ErrorCode.Browse:
                        DefaultMsg = "Error occured during device browsing.";
                        break;
                    case ErrorCode.InvalidState:
                        DefaultMsg = "Invalid state for current activity operation.";
                        break;
                    case ErrorCode.UnhandledState:
                        DefaultMsg = "State mismatch for current activity operation.";
                        break;
                    case ErrorCode.Timeout:
                        DefaultMsg = "Communication timeout.";
                        break;
                    case ErrorCode.BlNotUpported:
                        DefaultMsg = "Bootloader not supported.";
                        break;
                    default:
                        DefaultMsg = "";
                        break;
                }
            }

            /// <summary>
            /// OnDoneOnDevice raises DeviceDone through this constructor even when _cmdFailed holds
            /// entries, so Success true means the device finished its activity, not that every
            /// setting in the file was applied. The alarm button and list carry the per-setting
            /// failures.
            /// </summary>
            public DoneEventArgs(bool success, WDevice device)
                : this(success, device, ErrorCode.None, "")
            { }
        }

        /// <summary>
        /// Chosen per device in Data.ActivityRequired and fixed in ActivityData once built. Run has
        /// cases only for LoadConfig and SaveConfig; for any other value it does nothing, and the
        /// device keeps whatever state was set before the call.
        /// </summary>
        public enum Activity
        {
            None = 0,
            LoadConfig = 1,
            SaveConfig = 2,
            Count = 3
        }

        /// <summary>
        /// This is a reply signature: the Command and SubCommand of the DataChanged event expected
        /// after a write.
        /// </summary>
        public class CmdData
        {
            public int Cmd { get; set; }
            public int SubCmd { get; set; }

            public CmdData(int NewCmd, int NewSubCmd)
            {
                Cmd = NewCmd;
                SubCmd = NewSubCmd;
            }
        }

        /// <summary>
        /// CmdToSend stays null until PrepareCmdList builds it. OnDataChanged checks both
        /// dictionaries for null and for the sender key before counting.
        /// </summary>
        public class ConfigData
        {
            /// <summary>
            /// For LoadConfig, Start checks that this path exists before accepting the request, and
            /// RunLoadConfig opens it for reading with FileShare.Read. Start(string, bool, bool)
            /// fills it from its FilePath argument for both activities.
            /// </summary>
            public string FileName { get; set; }
            /// <summary>
            /// Holds the FileConfig root element, not a list of devices. RunLoadConfig sets it only
            /// after checking that Format is "1", and PrepareCmdList passes it to FindDeviceInList,
            /// which scans its direct Device children.
            /// </summary>
            public XElement XDeviceList { get; set; }
            /// <summary>
            /// Keyed by the object whose DataChanged reply is expected, the SiProc or an Rx
            /// instance. Each list gets one CmdData per setting that passed its checks in the first
            /// PrepareCmdList pass, so the sum of all list counts is the number of replies the load
            /// waits for.
            /// </summary>
            public Dictionary<object, List<CmdData>> CmdToSend { get; set; }
            /// <summary>
            /// Parallel to CmdToSend with the same keys. OnDataChanged appends one entry per
            /// matching reply, and RefreshInfoAdvanced divides the total here by the total in
            /// CmdToSend. The first PrepareCmdList pass replaces the instance made by the
            /// constructor with a fresh one.
            /// </summary>
            public Dictionary<object, List<CmdData>> CmdReceived { get; set; }

            public ConfigData()
            {
                FileName = "";
                XDeviceList = null;
                CmdToSend = null;
                CmdReceived = new Dictionary<object, List<CmdData>>();
            }
        }

        /// <summary>
        /// This holds the run state for one device. The timer is a System.Timers.Timer, so
        /// TimerElaplsed is raised on a thread-pool thread.
        /// </summary>
        private class ActivityData
        {
            /// <summary>
            /// OnConfigLoadDone, OnConfigSaveDone and ConfigControl_Unloaded read this to decide
            /// whether to close the connection. Connect overwrites the default on every call, so
            /// the value in effect is the one from the latest connect attempt.
            /// </summary>
            private bool _DisconnectOnDone = true;
            /// <summary>
            /// Start subscribes OnDataTimerElaplsed to this. The load and save completion handlers
            /// unsubscribe it when the device succeeds, and so does the Success branch of the timer
            /// handler.
            /// </summary>
            public event EventHandler TimerElaplsed;
            /// <summary>
            /// One timer per device serves every delay of the state machine: 200 ms for a reset or
            /// a wait, 500 ms after a failed Reconnect, and 1000 ms after a close during reconnect.
            /// Only one delay is pending at a time, because each StartTimer replaces the interval.
            /// </summary>
            private System.Timers.Timer _timer;

            public Activity Activity { get; private set; }
            /// <summary>
            /// Settable because OnRackBuilt replaces it with the rack's own instance of the device
            /// with the same serial, and then re-keys the dictionary entry to that instance.
            /// </summary>
            public WDevice Device { get; set; }
            public bool DisconnectOnDone
            {
                get { return _DisconnectOnDone;  }
                set { _DisconnectOnDone = value; }
            }
            public ConfigData FileData { get; set; }
            /// <summary>
            /// Set by Connect, BrowseDevice, ResetDevice, Disconnect, the event handlers and the
            /// Run methods. IsActivityCompleted treats only Failed and Success as finished, so a
            /// device left in any other state keeps the run open.
            /// </summary>
            public State State { get; set; }
            public ErrorCode Error { get; set; }
            //Indicates if activity can proceed with current device
            public bool IsActivityPossible { get; set; }
            //Indicates if other devices have been checked for IsActivityPossible
            public bool IsActivityPossibleVerified { get; set; }
            /// <summary>
            /// Set together with State.Success by the completion handlers. ExecConnectionClosed
            /// tests this flag rather than State, so a successful device whose connection closes
            /// reports done again.
            /// </summary>
            public bool Success { get; set; }

            /// <summary>
            /// The Elapsed handler is wired here, but no interval is set and nothing starts until
            /// StartTimer is called.
            /// </summary>
            public ActivityData(WDevice device, Activity activity)
            {
                Device = device;
                Activity = activity;
                State = State.Idle;
                Error = ErrorCode.None;
                IsActivityPossible = false;
                IsActivityPossibleVerified = false;
                Success = false;

                _timer = new System.Timers.Timer();
                _timer.Elapsed += OnTimerElapsed;
            }

            /// <summary>
            /// Callers pass 200 for a reset or a wait, 500 after a failed Reconnect and 1000 after
            /// a close during reconnect. The value is in milliseconds and is assigned to Interval
            /// before Start, so the count begins from this call.
            /// </summary>
            public void StartTimer(int ms)
            {
                _timer.Interval = ms;
                _timer.Start();
            }

            public void StopTimer()
            {
                _timer.Stop();
            }

            /// <summary>
            /// Forwards the tick with this ActivityData as sender, so OnDataTimerElaplsed can cast
            /// the sender back to find the device and its current state. It runs on the timer's
            /// thread-pool thread.
            /// </summary>
            private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
            {
                if (TimerElaplsed != null)
                    TimerElaplsed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Caller-built request for Start(List&lt;Data&gt;). Each accepted entry becomes one
        /// ActivityData keyed by Device, and Dictionary.Add in Start throws ArgumentException if
        /// the same device instance appears twice in one list.
        /// </summary>
        public class Data
        {
            public Activity ActivityRequired { get; set; }
            public WDevice Device { get; set; }
            public ConfigData FileData { get; set; }
            public bool DisconnectOnDone { get; set; }

            public Data()
            {
                DisconnectOnDone = true;
            }
        }

        /// <summary>
        /// Steps of the per-device state machine. Success and Failed are the final states that
        /// IsActivityCompleted looks for. Disconnect and ResetDevice leave Success in place but
        /// overwrite any other state, so a finished device keeps counting as finished while its
        /// connection closes.
        /// </summary>
        private enum State
        {
            Idle = 0,
            Connecting,
            Connected,
            Disconnecting,
            DisconnAndReconn,
            Disconnected,
            Reconnecting,
            RackToBuild,
            RackBuilding,
            RackBuilt,
            Browsing,
            Browsed,
            WaitOthers,
            Reset,
            Running,
            Failed,
            Success
        }

        public delegate void DeviceDoneEventHandler(object sender, DoneEventArgs e);
        public delegate void InfoEventHandler(object sender, InfoEventArgs e);

        /// <summary>
        /// Raised on the UI thread by OnDoneOnDevice for a success and by OnError for a failure. A
        /// successful device whose connection is then closed by this control raises it a second
        /// time, through ExecConnectionClosed.
        /// </summary>
        public event DeviceDoneEventHandler DeviceDone;
        /// <summary>
        /// Raised on the UI thread by OnInfo after the status label, the percentage label and the
        /// progress bar show the same message and percentage.
        /// </summary>
        public event InfoEventHandler Info;
        /// <summary>
        /// ActivityCompleted raises this without marshaling to the UI thread, so it runs on
        /// whichever thread finished the last device. That can be the UI thread, the timer thread
        /// or a device event thread.
        /// </summary>
        public event EventHandler Done;

        //--------------------------------------------------------

        private bool _running;
        /// <summary>
        /// Keyed by device instance. Start clears it, OnRackBuilt re-keys entries to the rack's
        /// instances, and the event handlers report DeviceUnknown for a device without an entry.
        /// </summary>
        private Dictionary<WDevice, ActivityData> _activityData;
        /// <summary>
        /// The single device this control works on, set by Init. FindDeviceInList, the DISPLAY and
        /// capability checks in PrepareCmdList, IsConfigLoadComplete, the alarm list title and the
        /// Unloaded handler all use it rather than the device of each activity.
        /// </summary>
        private MRK9x0 _Device;
        /// <summary>
        /// Set by the constructor or Init. Start(string, bool, bool) maps true to LoadConfig and
        /// false to SaveConfig.
        /// </summary>
        private bool _Load;
        private string _FilePath;
        /// <summary>
        /// _Clone and _Normal are set by Start(string, bool, bool) and read by RunSaveConfig. With
        /// neither set, a save still succeeds, and _XDeviceData is left empty.
        /// </summary>
        private bool _Clone;
        private bool _Normal;
        /// <summary>
        /// Texts of settings that failed or were refused, plus the device error responses from
        /// On_ErrorResponse. A non-empty list shows the alarm button and feeds the alarm window.
        /// Only Start(string, bool, bool) clears it.
        /// </summary>
        private List<string> _cmdFailed;
        /// <summary>
        /// Guards against attaching the reply and error handlers twice. A second OnDataChanged
        /// subscription would count each reply twice, and the progress percentage would go past the
        /// true value.
        /// </summary>
        private bool _EventsAttached;
        /// <summary>
        /// Device elements built by a save. GetSaveConfigData hands out this same instance to the
        /// caller.
        /// </summary>
        private List<XElement> _XDeviceData;


        //--------------------------------------------------------

        public ConfigFileCtrl(WDevice Device, bool Load)
        {
            // InitializeComponent must run before Start or any handler, because they write to
            // lblStatus, lblProgrPerc, progressBar and btnAlarmWarning, which the XAML creates.
            InitializeComponent();

            _running = false;
            _activityData = new Dictionary<WDevice, ActivityData>();
            // This cast throws InvalidCastException when Device is not an MRK9x0.
            Init((MRK9x0)Device, Load, "");
            _cmdFailed = new List<string>();
            _XDeviceData = new List<XElement>();
        }

        /// <summary>
        /// Can be called again after construction to point the control at another device or mode.
        /// The FilePath stored here is replaced by the next Start(string, bool, bool).
        /// </summary>
        public void Init(MRK9x0 Device, bool Load, string FilePath)
        {
            _Device = Device;
            _Load = Load;
            _FilePath = FilePath;
        }

        /// <summary>
        /// This builds a single-device request in the mode chosen by the constructor or Init.
        /// Normal and Clone choose which Device elements a save builds, and both may be set. It
        /// also resets the progress bar colours, which OnError turns red.
        /// </summary>
        public void Start(string FilePath, bool Normal, bool Clone)
        {
            // The check comes before anything is cleared, so a rejected call leaves the current
            // run's failure list and save data as they were.
            if(_running)
                throw new Exception("Last run activity is not terminated.");

            List<Data> data = new List<Data>();
            // Clearing happens in this overload only, so a caller that uses Start(List<Data>)
            // directly keeps the failures and save elements of the previous run.
            _cmdFailed.Clear();
            _XDeviceData.Clear();

            Data currData = new Data();

            // For example, a control built with Load false and started with Normal true and Clone
            // false produces one SaveConfig request whose run yields one non-clone Device element
            // in _XDeviceData.
            if (_Load)
            {
                currData.ActivityRequired = Activity.LoadConfig;
            }
            else
            {
                currData.ActivityRequired = Activity.SaveConfig;
            }

            _Clone = Clone;
            _Normal = Normal;
            currData.Device = _Device;

            ConfigData configData = new ConfigData();
            _FilePath = FilePath;
            configData.FileName = _FilePath;

            currData.FileData = configData;

            data.Add(currData);

            // These updates happen on the calling thread, so this overload must be called from the
            // UI thread; WPF throws InvalidOperationException for access from other threads.
            lblStatus.Content = "";
            lblProgrPerc.Content = "";

            progressBar.Foreground = System.Windows.Media.Brushes.Green;
            progressBar.Background = System.Windows.Media.Brushes.Transparent;
            progressBar.Value = 0;

            // Start(List<Data>) repeats the _running check and then sets it, so every field and
            // control above is ready before the first connect.
            Start(data);
        }

        /// <summary>
        /// Each accepted device is connected at once. When its port is already open, Connect
        /// queues Run for after Start. A null device, or for LoadConfig a missing file, is reported
        /// through OnError and skipped, and LoadConfig needs d.FileData to be set. If no device is
        /// accepted, Done is raised at once.
        /// </summary>
        public void Start(List<Data> data)
        {
            _activityData.Clear();

            if (_running)
                throw new Exception("Last run activity is not terminated.");

            // A null list does nothing at all: _running stays false, no device is reported and
            // Done is not raised.
            if (data != null)
            {
                _running = true;

                foreach (Data d in data)
                {
                    WDevice device = d.Device;
                    bool start = true;

                    // OnError here receives a null device, so DeviceDone is raised with a null
                    // Device. Failed is not used, because it ignores a null device.
                    if (device == null)
                    {
                        OnError(null, ErrorCode.NullDeviceData);
                        start = false;
                    }

                    // Both checks run even when the first one fails, so a null device with a
                    // missing file raises DeviceDone twice. For SaveConfig the path is not checked
                    // at all.
                    if (d.ActivityRequired == Activity.LoadConfig && !File.Exists(d.FileData.FileName))
                    {
                        OnError(device, ErrorCode.FileNotExist);
                        start = false;
                    }

                    if (start)
                    {
                        ActivityData adata = new ActivityData(device, d.ActivityRequired);
                        adata.Error = ErrorCode.None;
                        adata.FileData = d.FileData;
                        // Subscribed for this run. A timer from an earlier ActivityData that is
                        // still pending reaches the handler too, but finds no entry in the freshly
                        // cleared dictionary.
                        adata.TimerElaplsed += OnDataTimerElaplsed;
                        _activityData.Add(device, adata);

                        // When Connect fails at once through Failed, completion is checked against
                        // the entries added so far, before the loop has seen the rest of the list.
                        Connect(device, adata);


                    }

                }

                // Reached when every request was rejected. ActivityCompleted clears _running here,
                // so the control can be started again right away.
                if (_activityData.Count == 0)
                {
                    ActivityCompleted();
                }
            }
        }

        public void Cancel()
        {
        }

        //-------------------------------------

        private void Run(WDevice device, ActivityData data)
        {
            // Entered from Start's queued call and from the connection, browse, rack and timer
            // handlers, always with the state already set. The casts throw InvalidCastException
            // for a device that is not an MRK9x0.
            switch (data.Activity)
            {
                case Activity.LoadConfig:
                    RunLoadConfig((MRK9x0)device, data);
                    break;
                case Activity.SaveConfig:
                    RunSaveConfig((MRK9x0)device, data);
                    break;

            }
        }

        /// <summary>
        /// This writes a file holding one non-clone Device element for this device. FileConfig
        /// Format must stay "1", because ControlLoadingFile and RunLoadConfig reject anything else.
        /// The product name is read from the main window's assembly, so
        /// Application.Current.MainWindow must be set. Without an AssemblyProductAttribute the name
        /// is empty. On failure it logs, shows the message and returns false.
        /// </summary>
        public static bool SaveConfigFile(string filepath, MRK9x0 Device)
        {
            try
            {
                string productName = string.Empty;
                // Reading Application.Current.MainWindow needs the UI thread. From another thread
                // the access throws, lands in the catch, and the method returns false.
                object[] attributes = System.Windows.Application.Current.MainWindow.GetType().Assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), true);
                if (attributes != null && attributes.Length > 0)
                    productName = (attributes[0] as AssemblyProductAttribute).Product;


                XDocument doc = new XDocument();

                // For example, a product attribute of X gives the comment "This file is generated
                // by X". Without the attribute, the comment ends after "by ".
                XComment comment = new XComment(String.Format("This file is generated by {0}", productName));
                doc.Add(comment);

                XElement ele_FileConfig = new XElement("FileConfig");
                ele_FileConfig.Add(new XAttribute("Format", "1"));

                // When the element builder fails, it returns null after showing its own message.
                // XContainer.Add ignores null, so the saved FileConfig then holds no Device
                // element, and this method still returns true.
                XElement deviceElement = CreateDeviceConfigElement(Device, false);
                ele_FileConfig.Add(deviceElement);

                doc.Add(ele_FileConfig);


                // delete file first
                if (File.Exists(filepath))
                    File.Delete(filepath);

                // Save would overwrite an existing file anyway. Because of the delete before it, a
                // Save that throws leaves no file at the path instead of the old one.
                doc.Save(filepath);
            }
            catch (Exception e)
            {
                Log.WriteStringToLog(e, "SaveConfigFile");
                System.Windows.MessageBox.Show(e.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// This builds one Device element from the device's current state. With Clone set, the
        /// element carries Clone="true" and no Serial, and FindDeviceInList accepts it for any
        /// device of the same model. Otherwise it carries Serial and matches that unit only. On any
        /// exception, including a processor that is not an FSProc or SiProc, it logs, shows a
        /// message box and returns null.
        /// </summary>
        public static XElement CreateDeviceConfigElement(MRK9x0 Device, bool Clone)
        {
            try
            {
                // Model, then Clone or Serial, then Format are the attributes FindDeviceInList
                // reads from this element. Everything nested below is read by PrepareCmdList
                // through element names.
                XElement devEle = new XElement("Device");
                devEle.Add(new XAttribute("Model", Device.DeviceID.Model));
                // Clone is always true inside this branch, so the attribute text is "true".
                if (Clone)
                    devEle.Add(new XAttribute("Clone", Clone));
                else
                    devEle.Add(new XAttribute("Serial", Device.Serial.Value));
                // FindDeviceInList parses this per-device Format as an integer and accepts only 1,
                // separately from the Format on the FileConfig root.
                devEle.Add(new XAttribute("Format", "1"));

                XElement ele2 = new XElement("DeviceInfo");
                
                FSProc fsp = (FSProc)Device.MainProcessor;
                XElement ele3 = new XElement("ID");

                ele3.Add(new XAttribute("HWClass", Device.DeviceID.HWClass.ToString()));
                ele3.Add(new XAttribute("HWRev", Device.DeviceID.HWRev.ToString()));
                ele3.Add(new XAttribute("Option", Device.DeviceID.Option.ToString()));
                ele2.Add(ele3);

                XElement ele3a, ele4;  

                ele3a = new XElement("Proc0");
                ele4 = new XElement("Version");

                // Proc0 takes its firmware version from the device and its bootloader version from
                // the main processor's data. Proc1 takes both versions from the secondary
                // processor.
                ele4.Add(new XAttribute("Fw", Device.ProductVer.ToString()));
                ele4.Add(new XAttribute("Bl", fsp.DeviceData.BLVer.ToString()));
                ele3a.Add(ele4);
                ele2.Add(ele3a);

                SiProc sip = (SiProc)Device.SecondaryProcessor;

                ele3a = new XElement("Proc1");
                ele4 = new XElement("Version");

                ele4.Add(new XAttribute("Fw", sip.ProductVer.ToString()));
                ele4.Add(new XAttribute("Bl", sip.DeviceData.BLVer.ToString()));
                ele3a.Add(ele4);
                ele2.Add(ele3a);


                devEle.Add(ele2);

                // Device-level Params holds only BOOST, read from the secondary processor's Abias.
                // The loader sends it back through the same SiProc and expects the reply under
                // that object.
                XElement ele5 = new XElement("Params");
                XElement ele6;

                ele6 = new XElement("BOOST");
                ele6.Add(new XAttribute("A", sip.Abias.BoosterA.BoosterOn));
                ele6.Add(new XAttribute("B", sip.Abias.BoosterB.BoosterOn));
                ele5.Add(ele6);

                devEle.Add(ele5);
                
                XElement ele6a = new XElement("Channels");
                // Two channels are always written, and the loader accepts only Index values below
                // 2.
                for (int i = 0; i < 2; i++)
                {
                    // Each Channel element carries its receiver index. The loader turns it back
                    // into a receiver with the same (FSProc.RX) cast.
                    XElement ele7 = new XElement("Channel");
                    ele7.Add(new XAttribute("Index", i.ToString()));

                    XElement ele8 = new XElement("Params");

                    XElement ele9;
                    
                    // Name
                    ele9 = new XElement("NAME");
                    // Name.Value is written as it is. XAttribute escapes XML special characters on
                    // save, and the loader reads the unescaped text back.
                    ele9.Add(new XAttribute("Value", Device.GetReceiver((FSProc.RX)i).Name.Value));
                    ele8.Add(ele9);

                    //TunedChannel
                    ele9 = new XElement("TUNEDCHANNEL");
                    // Group and Channel are stored as separate integers, and the loader parses
                    // each with int.Parse before sending them together.
                    ele9.Add(new XAttribute("Group", Device.GetReceiver((FSProc.RX)i).TunedChannel.Group.ToString()));
                    ele9.Add(new XAttribute("Channel", Device.GetReceiver((FSProc.RX)i).TunedChannel.Channel.ToString()));
                    ele8.Add(ele9);

                    //AudioMatrix
                    ele9 = new XElement("AUDIOMATRIX");
                    // The TSQ type is stored by its enum number, and the loader casts the parsed
                    // number back to TsqConfig.Type.
                    int val = (int)Device.GetReceiver((FSProc.RX)i).TsqConfig.SelectedIndex;
                    ele9.Add(new XAttribute("Index", val.ToString()));
                    // AUDIOMATRIX flags are stored as 1 or 0 through Convert.ToInt32, unlike BOOST
                    // and DIVERSITY, which hold "true" or "false". The loader parses these with
                    // int.Parse, so the two forms must not be swapped.
                    ele9.Add(new XAttribute("OnLine", Convert.ToInt32(Device.GetReceiver((FSProc.RX)i).TsqConfig.OnLine).ToString()));
                    ele9.Add(new XAttribute("OffLine", Convert.ToInt32(Device.GetReceiver((FSProc.RX)i).TsqConfig.OffLine).ToString()));
                    // With no COM output hardware, the Com flags are written as 0. Loading the
                    // file back on the same device then does not trip the "Com not supported"
                    // checks in PrepareCmdList.
                    if (!(((FSProc)Device.MainProcessor)).Config.ComOutTrafo &&
                        !(((FSProc)Device.MainProcessor)).Config.ComOutUnbalanced &&
                        !(((FSProc)Device.MainProcessor)).Config.ComOutXLRPresent)
                    {
                        ele9.Add(new XAttribute("OnCom", "0"));
                        ele9.Add(new XAttribute("OffCom", "0"));
                        ele9.Add(new XAttribute("AdvComPttPush", "0"));
                        ele9.Add(new XAttribute("AdvComPttRel", "0"));
                    }
                    else
                    {                    
                        ele9.Add(new XAttribute("OnCom", Convert.ToInt32(Device.GetReceiver((FSProc.RX)i).TsqConfig.OnCom).ToString()));
                        ele9.Add(new XAttribute("OffCom", Convert.ToInt32(Device.GetReceiver((FSProc.RX)i).TsqConfig.OffCom).ToString()));
                        ele9.Add(new XAttribute("AdvComPttPush", Convert.ToInt32(Device.GetReceiver((FSProc.RX)i).TsqConfig.AdvComPttPush).ToString()));
                        ele9.Add(new XAttribute("AdvComPttRel", Convert.ToInt32(Device.GetReceiver((FSProc.RX)i).TsqConfig.AdvComPttRel).ToString()));
                    }
                    // Without GPI output, the GPI flags are written as 0 for the same reason.
                    if (!fsp.Config.GPIOutPresent)
                    {
                        ele9.Add(new XAttribute("AdvGpiPttPush", "0"));
                        ele9.Add(new XAttribute("AdvGpiPttRel", "0"));
                    }
                    else
                    {
                        ele9.Add(new XAttribute("AdvGpiPttPush", Convert.ToInt32(Device.GetReceiver((FSProc.RX)i).TsqConfig.AdvGpiPttPush).ToString()));
                        ele9.Add(new XAttribute("AdvGpiPttRel", Convert.ToInt32(Device.GetReceiver((FSProc.RX)i).TsqConfig.AdvGpiPttRel).ToString()));
                    }
                    // The line PTT flags have no hardware check on either side, so they are always
                    // written from the receiver and always sent if the TSQ checks pass.
                    ele9.Add(new XAttribute("AdvLinePttPush", Convert.ToInt32(Device.GetReceiver((FSProc.RX)i).TsqConfig.AdvLinePttPush).ToString()));
                    ele9.Add(new XAttribute("AdvLinePttRel", Convert.ToInt32(Device.GetReceiver((FSProc.RX)i).TsqConfig.AdvLinePttRel).ToString()));
                    ele8.Add(ele9);


                    //NR
                    ele9 = new XElement("NR");
                    // NR is stored by number. On loading, only values listed in the target's
                    // EnabledNR are sent, and the parsed value also picks the NrData entry for the
                    // TSQ checks.
                    val = (int)Device.GetReceiver((FSProc.RX)i).SelectedExpander;
                    ele9.Add(new XAttribute("Value", val.ToString()));
                    ele8.Add(ele9);

                    //SQUELCH
                    ele9 = new XElement("SQUELCH");
                    // This stores the table text for the current index. Loading searches the table
                    // for this text to recover the index.
                    ele9.Add(new XAttribute("Value", FSProc.SQUELCH_TAB[Device.GetReceiver((FSProc.RX)i).SquelchIndex]));
                    ele8.Add(ele9);

                    //OUTPUT
                    ele9 = new XElement("OUTPUT");
                    // The output level enum is stored by number and cast back on loading. The two
                    // false arguments that the loader passes to SendCmd_WriteOutput do not come
                    // from the file.
                    val = (int)Device.GetReceiver((FSProc.RX)i).Output.Level;
                    ele9.Add(new XAttribute("Level", val.ToString()));
                    ele8.Add(ele9);
                    
                    
                    // MRK960 only
                    if (((WDevice)Device).DeviceID.Model.IndexOf("MRK960") >= 0)
                    {
                        //DIVERSITY
                        ele9 = new XElement("DIVERSITY");
                        // Written as "true" or "false" from a bool, which is the form bool.Parse
                        // expects when the loader sends it to a model whose name does not contain
                        // MRK950.
                        ele9.Add(new XAttribute("Value", Device.GetReceiver((FSProc.RX)i).IsFreqDivActive));
                        ele8.Add(ele9);
                    }

                    //DISPLAY
                    ele9 = new XElement("DISPLAY");
                    // Models containing neither name get a DISPLAY element without Contrast, and
                    // the loader then sends nothing for it.
                    if (((WDevice)Device).DeviceID.Model.IndexOf("MRK960") >= 0)
                    {
                        // On loading an MRK960, both Contrast and Timeout are required. A missing
                        // one throws NullReferenceException there and is listed as a display
                        // failure.
                        ele9.Add(new XAttribute("Contrast", Device.GetReceiver((FSProc.RX)i).Display960.Contrast.ToString()));
                        ele9.Add(new XAttribute("Timeout", Device.GetReceiver((FSProc.RX)i).Display960.Timeout.ToString()));
                    }
                    else if (((WDevice)Device).DeviceID.Model.IndexOf("MRK950") >= 0)
                    {
                        // On loading an MRK950, both Contrast and Backlight are required in the
                        // same way, and they are sent through SendCmd_WriteDisplay950.
                        ele9.Add(new XAttribute("Contrast", Device.GetReceiver((FSProc.RX)i).Display950.Contrast.ToString()));
                        ele9.Add(new XAttribute("Backlight", Device.GetReceiver((FSProc.RX)i).Display950.Backlight.ToString()));
                    }

                    // Only entries from models whose name contains MRK960 carry OffTimeout, and
                    // the loader refuses it for a target whose name contains MRK950.
                    if (((WDevice)Device).DeviceID.Model.IndexOf("MRK960") >= 0)
                    {
                        ele9.Add(new XAttribute("OffTimeout", Device.GetReceiver((FSProc.RX)i).DisplayOffTimeout.ToString()));
                    }

                    ele8.Add(ele9);



                    // These elements are written only when supported, matching the capability
                    // checks used on loading.
                    if (fsp.IsOutGainSupported)
                    {
                        //OUT_GAIN
                        ele9 = new XElement("OUT_GAIN");
                        // Codec and Aes-Ebu share one element. On loading, each becomes its own
                        // command and its own expected reply.
                        ele9.Add(new XAttribute("Codec", Device.GetReceiver((FSProc.RX)i).OutLineAnLevel.Level.ToString()));
                        ele9.Add(new XAttribute("Aes-Ebu", Device.GetReceiver((FSProc.RX)i).OutLineDigLevel.Level.ToString()));
                        ele8.Add(ele9);
                    }

                    if (fsp.IsTsqOnDelaySupported)
                    {
                        // TSQ_ON_DELAY
                        ele9 = new XElement("TSQ_ON_DELAY");
                        ele9.Add(new XAttribute("Delay", Device.GetReceiver((FSProc.RX)i).TsqDelay.Value.ToString()));
                        ele8.Add(ele9);
                    }

                    if (fsp.IsTxBattDecodeEnSupported)
                    {
                        //TX_BATT_DEC_EN
                        ele9 = new XElement("TX_BATT_DEC_EN");
                        // The loader reads this back with bool.Parse, so the text must be a
                        // boolean name such as True or false.
                        ele9.Add(new XAttribute("Enabled", Device.GetReceiver((FSProc.RX)i).IsTxBattDecEnabled.Value.ToString()));
                        ele8.Add(ele9);
                    }

                    ele7.Add(ele8);

                    ele6a.Add(ele7);
                }

                // Channels goes after Params, but the loader looks both up by name with Element,
                // so their order in the file does not matter.
                devEle.Add(ele6a);

                return devEle;

            }
            catch (Exception e)
            {
                // Callers get null. SaveConfigFile then writes a file without a Device, and
                // RunSaveConfig adds the null to _XDeviceData as it is.
                Log.WriteStringToLog(e, "CreateDeviceConfigElement");
                System.Windows.MessageBox.Show(e.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return null;
            }
        }

        /// <summary>
        /// TypeMatching ends as -1 when no Format 1 entry has exactly the current model. It ends as
        /// 0 when such an entry exists but is neither a clone nor the same serial, 2 for a clone
        /// entry, and 3 for an entry with this device's serial. Only entries reaching 2 or 3 are
        /// returned; otherwise the result is null. A same-serial entry ends the search at once,
        /// even if clone entries came before it, and among clone entries the last one wins. A
        /// non-numeric Format throws, is logged, and returns null with a message in lblProgrPerc.
        /// </summary>
        public XElement FindDeviceInList(XElement FormatNode, ref int TypeMatching, ref string SerialFound)
        {
            {
                try
                {
                    // Only direct Device children of the given element are searched, and they are
                    // taken in document order, which decides which clone entry wins.
                    IEnumerable<XElement> enumEle = FormatNode.Elements("Device");

                    XElement currEle = null;
                    TypeMatching = -1;
                    foreach (XElement ele in enumEle)
                    {
                        XAttribute attrib = ele.Attribute("Model");
                        // Entries without a Model attribute are skipped without affecting
                        // TypeMatching.
                        if (ele != null && attrib != null)
                        {
                            if (attrib.Value.IndexOf("MRK950") >= 0 ||
                                attrib.Value.IndexOf("MRK960") >= 0)
                            {
                                XAttribute attribFormat = ele.Attribute("Format");
                                // A non-numeric Format throws FormatException, which ends the
                                // whole search in the catch even if a later entry would match. A
                                // missing Format just skips the entry.
                                if (attribFormat != null && int.Parse(attribFormat.Value) == 1)
                                {
                                    string currSer = "";
                                    if (ele.Attribute("Serial") != null)
                                        currSer = ele.Attribute("Serial").Value;

                                    // This is an exact model match against the control's _Device.
                                    // The IndexOf tests above only admit the family.
                                    if (ele.Attribute("Model").Value == _Device.DeviceID.Model)
                                    {
                                        //Configuration can be assigned to the current device
                                        if (TypeMatching < 0)
                                            TypeMatching = 0;

                                        // Is it Clone type
                                        XAttribute attribClone = ele.Attribute("Clone");
                                        // Example: one entry of the right model with another
                                        // serial and no Clone leaves TypeMatching at 0, and null
                                        // is returned. ControlLoadingFile then reports that no
                                        // compatible device is in the file.
                                        XElement eleDevInfo = ele.Element("DeviceInfo");
                                        // The Length test keeps an entry with an empty Serial from
                                        // matching a device whose serial is also empty.
                                        if (currSer.Length > 0 && currSer == _Device.Serial.Value)
                                        {
                                            //Assign directly other device config
                                            TypeMatching = 3;
                                            currEle = ele;
                                            SerialFound = currSer;
                                            break;
                                        }
                                        else if (attribClone != null && TypeMatching <= 2)
                                        {
                                            // Only the presence of Clone is checked, not its
                                            // value. Clone entries carry no Serial, so SerialFound
                                            // is empty here.
                                            TypeMatching = 2;
                                            currEle = ele;
                                            SerialFound = currSer;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (currEle == null)
                        return null;

                    return currEle;
                }
                catch (Exception e)
                {
                    Log.WriteStringToLog(e, "FindDeviceInList");
                    // The label is set directly, which needs the UI thread. Callers receive null,
                    // the same as for a file without a usable entry.
                    lblProgrPerc.Content = "Impossible to find device!";

                    return null;
                }
            }
        }

        /// <summary>
        /// This checks a file against the control's device without starting an activity, and the
        /// result text goes to lblProgrPerc. It returns true only when a clone or same-serial entry
        /// is found.
        /// </summary>
        public bool ControlLoadingFile(string FilePath)
        {
            try
            {
                // The alarm button is hidden and the label cleared first, so the results of an
                // earlier check or run do not stay on screen beside this one.
                btnAlarmWarning.Visibility = Visibility.Collapsed;
                lblProgrPerc.Content = "";

                XDocument doc;
                // FileShare.Read lets other readers keep the file open. A missing or locked path
                // throws into the catch and is shown as "File format not correct!".
                using (var sr = new StreamReader(new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read)))
                    doc = XDocument.Load(sr);
                XElement FormatNode = doc.Element("FileConfig");

                // A FileConfig element without Format throws NullReferenceException here, which
                // the catch also reports as a format error.
                if (FormatNode != null && FormatNode.Attribute("Format").Value == "1")
                {
                    int TypeMatching = -1;
                    string SerialFound = "";
                    // FindDeviceInList compares against _Device, so this check is only as good as
                    // the device given to the constructor or Init.
                    if (FindDeviceInList(FormatNode, ref TypeMatching, ref SerialFound) == null)
                    {
                        lblProgrPerc.Content = "This file doesn't contain a device compatible with this device!";
                        return false;
                    }


                    switch (TypeMatching)
                    {
                        case 0:
                            //Nothing found
                            return false;
                        case 1:
                            lblProgrPerc.Content = "Possibility to copy parameters from Device: " + SerialFound;
                            break;
                        case 2:
                            // Clone entries carry no Serial, so SerialFound is empty here.
                            lblProgrPerc.Content = "Possibility to clone " + SerialFound;
                            break;
                        case 3:
                            lblProgrPerc.Content = "Device Found";
                            break;
                        default:
                            break;

                    }

                    return true;

                }
                else
                {
                    lblProgrPerc.Content = "File format not correct!";
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.WriteStringToLog(e, "ControlLoadingFile");
                lblProgrPerc.Content = "File format not correct!";
                return false;
            }
        }

        /// <summary>
        /// With Send false, this builds fresh CmdToSend and CmdReceived dictionaries and registers
        /// the (Cmd, SubCmd) reply expected for each setting that passes its checks. With Send
        /// true, it repeats the same checks and calls the SendCmd_ methods instead. In that pass
        /// dict stays null, so every use of dict must stay behind a !Send test. A setting that
        /// fails parsing or a check is added to _cmdFailed and skipped, and the remaining settings
        /// still go.
        /// </summary>
        private void PrepareCmdList(bool Send, MRK9x0 Device, ActivityData data, List<int> MessageFilter)
        {
            // dict is the same instance as CmdToSend, so adding to it fills the dictionary that
            // OnDataChanged and RefreshInfoAdvanced read.
            Dictionary<object, List<CmdData>> dict = null;
            if (!Send) {
                // Fresh instances on each first pass mean a repeated load starts counting replies
                // from zero.
                data.FileData.CmdToSend = new Dictionary<object, List<CmdData>>();
                data.FileData.CmdReceived = new Dictionary<object, List<CmdData>>();
                dict = data.FileData.CmdToSend; 
            }

            bool Clone = false;

            XElement XDevice = null;
            int TypeMatching = -1;
            string ignore = "";
            // The search uses the control's _Device, not the Device argument. A non-null result
            // means TypeMatching is 2 or 3.
            XDevice = FindDeviceInList(data.FileData.XDeviceList, ref TypeMatching, ref ignore);

            // With no match, nothing is registered or sent, and CmdToSend stays empty.
            // RunLoadConfig then finds every list empty, and RefreshInfoAdvanced completes the
            // load at 100 percent.
            if (XDevice != null)
            {

                XDevice.Element("DeviceInfo");

                // A processor of another type throws InvalidCastException out of this method.
                // RunLoadConfig catches it and fails the device with ErrorCode.Exception.
                FSProc fsp = (FSProc)Device.MainProcessor as FSProc;
                SiProc sip = (SiProc)Device.SecondaryProcessor;


                // Name and tuned channel below are written only for clone or same-serial entries.
                if (TypeMatching >= 2)
                    Clone = true;

                // When the device-level Params is missing, sip gets no key, and replies from the
                // secondary processor are not counted.
                XElement ele = XDevice.Element("Params");
                if (ele != null)
                {



                    XElement ele_Tmp = null;
                    ele_Tmp = ele.Element("BOOST");

                    List<CmdData> cmdDataList = new List<CmdData>();
                    if (!Send) {
                        // The sip key is added even when BOOST is absent. That leaves an empty
                        // list, which adds nothing to the expected total.
                        dict.Add(sip, cmdDataList);
                        data.FileData.CmdReceived.Add(sip, new List<CmdData>());
                    }
                    if (ele_Tmp != null)
                    {
                        try
                        {
                            // XAttribute writes a bool as lowercase "true" or "false", and
                            // bool.Parse accepts either case. A missing A or B attribute throws
                            // and is reported as a boost failure. The expected reply is registered
                            // under sip, so only a DataChanged raised by the secondary processor
                            // counts.
                            bool boostA = bool.Parse(ele_Tmp.Attribute("A").Value);
                            bool boostB = bool.Parse(ele_Tmp.Attribute("B").Value);
                            if (!Send)
                                cmdDataList.Add(new CmdData(33, 0xFF));
                            else
                                sip.SendCmd_WriteAbias(boostA, boostB);
                        }
                        catch (Exception e)
                        {
                            Log.WriteStringToLog(e, "PrepareCmdList");
                            _cmdFailed.Add("Boost failed to set");
                        }
                    }


                }

                XElement ele_Channel = XDevice.Element("Channels");
                if (ele_Channel != null)
                {
                    // Channels are handled in file order. An Index of 2 or more is skipped without
                    // an entry in _cmdFailed.
                    foreach (XElement ele_RxX in ele_Channel.Elements("Channel"))
                    {
                        XAttribute attrib_RX = ele_RxX.Attribute("Index");
                        if (attrib_RX != null)
                        {
                            int Index_Rx = int.Parse(attrib_RX.Value);
                            if (Index_Rx < 2)
                            {
                                ele = ele_RxX.Element("Params");
                                if (ele != null)
                                {
                                    List<CmdData> cmdDataList = new List<CmdData>();
                                    // A null receiver skips the whole channel without an entry in
                                    // _cmdFailed, and no key is added for it.
                                    Rx rx = Device.GetReceiver((FSProc.RX)Index_Rx);
                                    if (rx != null)
                                    {
                                        if (!Send) {
                                            // Dictionary.Add throws on a duplicate key, so two
                                            // Channel elements with the same Index throw here. The
                                            // exception is not caught in this method; it reaches
                                            // the catch in RunLoadConfig, which fails the
                                            // activity. A non-numeric Index takes the same path
                                            // through int.Parse.
                                            dict.Add(rx, cmdDataList);
                                            data.FileData.CmdReceived.Add(rx, new List<CmdData>());
                                        }


                                        XElement ele_Tmp = null;

                                        if (Clone)
                                        {
                                            // NAME
                                            ele_Tmp = ele.Element("NAME");
                                            if (ele_Tmp != null)
                                            {
                                                XAttribute attrib_Tmp = ele_Tmp.Attribute("Value");
                                                if (attrib_Tmp != null && attrib_Tmp.Value != null)
                                                {
                                                    try
                                                    {
                                                        // Nothing in this try can throw during the first
                                                        // pass, so a name failure is listed only by the send
                                                        // pass.
                                                        if (!Send)
                                                            cmdDataList.Add(new CmdData(32, 0xFF));
                                                        else
                                                            rx.SendCmd_WriteName(attrib_Tmp.Value);
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        Log.WriteStringToLog(e, "PrepareCmdList");
                                                        _cmdFailed.Add(String.Format("RX{0}: Name", Index_Rx + 1));
                                                    }
                                                }
                                            }

                                            // TunedChannel
                                            ele_Tmp = ele.Element("TUNEDCHANNEL");
                                            if (ele_Tmp != null)
                                            {
                                                XAttribute attrib_Tmp = ele_Tmp.Attribute("Group");
                                                if (attrib_Tmp != null && attrib_Tmp.Value != null)
                                                {
                                                    // This int.Parse is outside the try below. A
                                                    // non-numeric Group, or Channel further down, throws
                                                    // out of PrepareCmdList and fails the whole activity
                                                    // in RunLoadConfig.
                                                    int group = int.Parse(attrib_Tmp.Value);

                                                    attrib_Tmp = ele_Tmp.Attribute("Channel");
                                                    if (attrib_Tmp != null && attrib_Tmp.Value != null)
                                                    {
                                                        int channel = int.Parse(attrib_Tmp.Value);

                                                        try
                                                        {
                                                            if (!Send)
                                                                cmdDataList.Add(new CmdData(34, 0xFF));
                                                            else
                                                                rx.SendCmd_WriteTuneCh(group, channel);
                                                        }
                                                        catch (Exception e)
                                                        {
                                                            Log.WriteStringToLog(e, "PrepareCmdList");
                                                            _cmdFailed.Add(String.Format("RX{0}: Tuned Channel", Index_Rx + 1));
                                                        }

                                                    }
                                                }
                                            }
                                        }

                                        // This starts as the receiver's current NR and takes the
                                        // file's value once that parses, even when the value is
                                        // then rejected as not enabled. The AUDIOMATRIX checks
                                        // below use it to look up NrData, so NR must be handled
                                        // before AUDIOMATRIX.
                                        NR val2 = rx.SelectedExpander;

                                        // NR
                                        ele_Tmp = ele.Element("NR");
                                        if (ele_Tmp != null)
                                        {
                                            XAttribute attrib_Tmp = ele_Tmp.Attribute("Value");
                                            if (attrib_Tmp != null && attrib_Tmp.Value != null)
                                            {
                                                try
                                                {
                                                    // Example: Value "3" gives (NR)3 in val2. If
                                                    // EnabledNR lacks it, nothing is sent for NR, but
                                                    // val2 keeps that value for the AUDIOMATRIX lookup
                                                    // below.
                                                    val2 = (NR)int.Parse(attrib_Tmp.Value);
                                                    // Any integer casts to NR, so the enabled list
                                                    // decides whether the value is used.
                                                    if (fsp.EnabledNR.NoiseReduction.IndexOf(val2) >= 0)
                                                    {
                                                        // Reply matching needs both values to be equal, so
                                                        // this pair must match the Command and SubCommand of
                                                        // the reply to SendCmd_WriteSelectNr. It is
                                                        // registered under rx.
                                                        if (!Send)
                                                            cmdDataList.Add(new CmdData(44, 0x02));
                                                        else
                                                            rx.SendCmd_WriteSelectNr(val2);
                                                    }
                                                    else
                                                    {
                                                        // Every message adds one to the index, so receiver 0
                                                        // appears as RX1 and receiver 1 as RX2.
                                                        _cmdFailed.Add(String.Format("RX{0}: NR {1}: not enabled", Index_Rx + 1, val2));
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                    Log.WriteStringToLog(e, "PrepareCmdList");
                                                    _cmdFailed.Add(String.Format("RX{0}: Noise Reduction", Index_Rx + 1));
                                                }
                                            }
                                        }

                                        //AudioMatrix
                                        ele_Tmp = ele.Element("AUDIOMATRIX");
                                        if (ele_Tmp != null)
                                        {
                                            try
                                            {
                                                // A missing attribute throws here and is reported as
                                                // "Tsq failed to set". Any positive number counts as
                                                // true.
                                                TsqConfig config = TsqConfig.Create((TsqConfig.Type)int.Parse(ele_Tmp.Attribute("Index").Value),
                                                                (int.Parse(ele_Tmp.Attribute("OffLine").Value) > 0) ? true : false,
                                                                (int.Parse(ele_Tmp.Attribute("OffCom").Value) > 0) ? true : false,
                                                                (int.Parse(ele_Tmp.Attribute("OnLine").Value) > 0) ? true : false,
                                                                (int.Parse(ele_Tmp.Attribute("OnCom").Value) > 0) ? true : false,
                                                                (int.Parse(ele_Tmp.Attribute("AdvLinePttRel").Value) > 0) ? true : false,
                                                                (int.Parse(ele_Tmp.Attribute("AdvComPttRel").Value) > 0) ? true : false,
                                                                (int.Parse(ele_Tmp.Attribute("AdvGpiPttRel").Value) > 0) ? true : false,
                                                                (int.Parse(ele_Tmp.Attribute("AdvLinePttPush").Value) > 0) ? true : false,
                                                                (int.Parse(ele_Tmp.Attribute("AdvComPttPush").Value) > 0) ? true : false,
                                                                (int.Parse(ele_Tmp.Attribute("AdvGpiPttPush").Value) > 0) ? true : false);

                                                // A null from Create adds nothing: no command, no
                                                // expected reply and no failure entry.
                                                if (config != null)
                                                {
                                                    bool status = true;
                                                    NRConfig nrConfig = null;

                                                    if (fsp.NrData.ContainsKey(val2))
                                                        nrConfig = fsp.NrData[val2];

                                                    // Each flag is checked on its own, so a setting with
                                                    // several Com flags set adds one "Com not supported"
                                                    // line per flag. Any failed check drops the whole
                                                    // TSQ setting.
                                                    if (config.AdvComPttPush && !fsp.Config.ComOutTrafo && !fsp.Config.ComOutUnbalanced && !fsp.Config.ComOutXLRPresent)
                                                    {
                                                        _cmdFailed.Add(String.Format("RX{0}: Com not supported", Index_Rx + 1));
                                                        status = false;
                                                    }

                                                    if (config.AdvComPttRel && !fsp.Config.ComOutTrafo && !fsp.Config.ComOutUnbalanced && !fsp.Config.ComOutXLRPresent)
                                                    {
                                                        _cmdFailed.Add(String.Format("RX{0}: Com not supported", Index_Rx + 1));
                                                        status = false;
                                                    }

                                                    if (config.AdvGpiPttPush && !fsp.Config.GPIOutPresent)
                                                    {
                                                        _cmdFailed.Add(String.Format("RX{0}: GPI not supported", Index_Rx + 1));
                                                        status = false;
                                                    }

                                                    if (config.AdvGpiPttRel && !fsp.Config.GPIOutPresent)
                                                    {
                                                        _cmdFailed.Add(String.Format("RX{0}: GPI not supported", Index_Rx + 1));
                                                        status = false;
                                                    }

                                                    if (config.OnCom && !fsp.Config.ComOutTrafo && !fsp.Config.ComOutUnbalanced && !fsp.Config.ComOutXLRPresent)
                                                    {
                                                        _cmdFailed.Add(String.Format("RX{0}: Com not supported", Index_Rx + 1));
                                                        status = false;
                                                    }

                                                    if (config.OffCom && !fsp.Config.ComOutTrafo && !fsp.Config.ComOutUnbalanced && !fsp.Config.ComOutXLRPresent)
                                                    {
                                                        _cmdFailed.Add(String.Format("RX{0}: Com not supported", Index_Rx + 1));
                                                        status = false;
                                                    }

                                                    // When NrData has no entry for the chosen NR, only
                                                    // TsqConfig.Type.None is accepted.
                                                    if (nrConfig != null)
                                                    {
                                                        // Example: with NrData found for val2,
                                                        // TsqAdvSupported false and a file type of Advanced
                                                        // on receiver 1, "RX2: NR ...: not support Tsq Adv"
                                                        // is listed and no TSQ command goes out.
                                                        if (config.SelectedIndex == TsqConfig.Type.Advanced && !nrConfig.TsqAdvSupported)
                                                        {
                                                            _cmdFailed.Add(String.Format("RX{0}: NR {1}: not support Tsq Adv", Index_Rx + 1, val2));
                                                            status = false;
                                                        }

                                                        if (config.SelectedIndex == TsqConfig.Type.OnState && !nrConfig.TsqOnSupported)
                                                        {
                                                            _cmdFailed.Add(String.Format("RX{0}: NR {1}: not support Tsq On", Index_Rx + 1, val2));
                                                            status = false;
                                                        }
                                                    }
                                                    else if (config.SelectedIndex != TsqConfig.Type.None)
                                                    {
                                                        _cmdFailed.Add(String.Format("RX{0}: NR {1}: not support Tsq {2}", Index_Rx + 1, val2, config.SelectedIndex));
                                                        status = false;
                                                    }

                                                    // The expectation is added, or the command sent,
                                                    // only when every check passed. Both passes
                                                    // therefore agree as long as the device's
                                                    // configuration does not change between them.
                                                    if (status)
                                                    {
                                                        if (!Send)
                                                            cmdDataList.Add(new CmdData(33, 0xFF));
                                                        else
                                                            rx.SendCmd_WriteTsqConfig(config);
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                Log.WriteStringToLog(e, "PrepareCmdList");
                                                _cmdFailed.Add(String.Format("RX{0}: Tsq failed to set", Index_Rx + 1));
                                            }
                                        }

                                        // SQUELCH
                                        ele_Tmp = ele.Element("SQUELCH");
                                        if (ele_Tmp != null)
                                        {
                                            XAttribute attrib_Tmp = ele_Tmp.Attribute("Value");
                                            if (attrib_Tmp != null && attrib_Tmp.Value != null)
                                            {
                                                try
                                                {
                                                    int j = 0;
                                                    // break leaves j at the matching index, so j reaches
                                                    // 49 only when no entry matched. The file holds the
                                                    // table text, not the index, and this loop maps it
                                                    // back by exact string match.
                                                    for (j = 0; j < 49; j++)
                                                    {
                                                        // The comparison is an exact, case-sensitive string
                                                        // match, so a value edited with different spacing or
                                                        // case is not found.
                                                        if (FSProc.SQUELCH_TAB[j] == attrib_Tmp.Value)
                                                        {
                                                            if (!Send)
                                                                cmdDataList.Add(new CmdData(46, 0xFF));
                                                            else
                                                                rx.SendCmd_WriteSquelch(j);
                                                            break;
                                                        }
                                                    }

                                                    // Example: text equal to entry 5 stops the loop with
                                                    // j at 5 and sends SendCmd_WriteSquelch(5). Text
                                                    // matching no entry runs the loop out, and the
                                                    // failure is listed.
                                                    if (j == 49)
                                                    {
                                                        _cmdFailed.Add(String.Format("RX{0}: Squelch Value not found", Index_Rx + 1));
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                    Log.WriteStringToLog(e, "PrepareCmdList");
                                                    _cmdFailed.Add(String.Format("RX{0}: Squelch failed to set", Index_Rx + 1));
                                                }
                                            }
                                        }

                                        // OUTPUT
                                        ele_Tmp = ele.Element("OUTPUT");
                                        if (ele_Tmp != null)
                                        {
                                            XAttribute attrib_Tmp = ele_Tmp.Attribute("Level");
                                            if (attrib_Tmp != null && attrib_Tmp.Value != null)
                                            {
                                                try
                                                {
                                                    if (!Send)
                                                        cmdDataList.Add(new CmdData(42, 0xFF));
                                                    else
                                                        rx.SendCmd_WriteOutput(false, false, (SeldeVo.MRK9x0.Rx.OutData.OutLevel)int.Parse(attrib_Tmp.Value));
                                                }
                                                catch (Exception e)
                                                {
                                                    Log.WriteStringToLog(e, "PrepareCmdList");
                                                    _cmdFailed.Add(String.Format("RX{0}: Output failed to set", Index_Rx + 1));
                                                }
                                            }
                                        }

                                        // DIVERSITY
                                        ele_Tmp = ele.Element("DIVERSITY");
                                        if (ele_Tmp != null)
                                        {
                                            XAttribute attrib_Tmp = ele_Tmp.Attribute("Value");
                                            if (attrib_Tmp != null && attrib_Tmp.Value != null)
                                            {
                                                try
                                                {
                                                    // Diversity is sent only to models whose name does
                                                    // not contain MRK950.
                                                    if (((WDevice)Device).DeviceID.Model.IndexOf("MRK950") >= 0)
                                                    {
                                                        _cmdFailed.Add(String.Format("RX{0}: Diversity impossible to set for MRK950", Index_Rx + 1));
                                                    }
                                                    else
                                                    {
                                                        if (!Send)
                                                            cmdDataList.Add(new CmdData(58, 0xFF));
                                                        else
                                                            rx.SendCmd_WriteFreqDiv(bool.Parse(attrib_Tmp.Value));
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                    Log.WriteStringToLog(e, "PrepareCmdList");
                                                    _cmdFailed.Add(String.Format("RX{0}: Diversity failed to set", Index_Rx + 1));
                                                }
                                            }
                                        }

                                        // DISPLAY

                                        ele_Tmp = ele.Element("DISPLAY");
                                        if (ele_Tmp != null)
                                        {
                                            try
                                            {
                                                // The model is taken from _Device, the control's
                                                // device. A model containing neither name sends and
                                                // registers nothing for DISPLAY.
                                                // SendCmd_WriteDisplay960 takes Timeout before
                                                // Contrast.
                                                if (_Device.DeviceID.Model.IndexOf("MRK960") >= 0)
                                                {
                                                    // Contrast and Timeout are parsed in both passes, so
                                                    // a bad value is listed twice and no expected reply
                                                    // is registered for it.
                                                    int Contrast = int.Parse(ele_Tmp.Attribute("Contrast").Value);
                                                    int Timeout = int.Parse(ele_Tmp.Attribute("Timeout").Value);
                                                    if (!Send)
                                                        cmdDataList.Add(new CmdData(39, 0xFF));
                                                    else
                                                        rx.SendCmd_WriteDisplay960(Timeout, Contrast);
                                                }
                                                else if (_Device.DeviceID.Model.IndexOf("MRK950") >= 0)
                                                {
                                                    int Contrast = int.Parse(ele_Tmp.Attribute("Contrast").Value);
                                                    int Backlight = int.Parse(ele_Tmp.Attribute("Backlight").Value);
                                                    if (!Send)
                                                        cmdDataList.Add(new CmdData(39, 0xFF));
                                                    else
                                                        rx.SendCmd_WriteDisplay950(Backlight, Contrast);
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                Log.WriteStringToLog(e, "PrepareCmdList");
                                                _cmdFailed.Add(String.Format("RX{0}: Display failed to set", Index_Rx + 1));
                                            }

                                            // This is a separate try so that a failing OffTimeout
                                            // does not hide the result of the display setting
                                            // above, and the other way round.
                                            try
                                            {
                                                XAttribute attrib_Tmp = ele_Tmp.Attribute("OffTimeout");
                                                if (attrib_Tmp != null && attrib_Tmp.Value != null)
                                                {
                                                    int Val = int.Parse(attrib_Tmp.Value);
                                                    // Unlike the DISPLAY test above, which uses _Device,
                                                    // this model test uses the Device argument.
                                                    if (((WDevice)Device).DeviceID.Model.IndexOf("MRK950") >= 0)
                                                    {
                                                        _cmdFailed.Add(String.Format("RX{0}: Display Off Timeout impossible to set for MRK950", Index_Rx + 1));
                                                    }
                                                    else
                                                    {
                                                        if (!Send)
                                                            cmdDataList.Add(new CmdData(59, 0xFF));
                                                        else
                                                            rx.SendCmd_WriteDisplayOffTimeout(Val);
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                Log.WriteStringToLog(e, "PrepareCmdList");
                                                _cmdFailed.Add(String.Format("RX{0}: Display Off Timeout failed to set", Index_Rx + 1));
                                            }
                                        }



                                        // Capabilities come from _Device's main processor, while
                                        // the MRK950 tests below use the Device argument.
                                        FSProc mainFsp = (FSProc)_Device.MainProcessor;

                                        // These three blocks depend on the target's capability
                                        // flags. When the target lacks a capability, the element
                                        // in the file is skipped without a failure entry.
                                        if (mainFsp.IsOutGainSupported)
                                        {
                                            ele_Tmp = ele.Element("OUT_GAIN");
                                            if (ele_Tmp != null)
                                            {
                                                XAttribute attrib_Tmp = ele_Tmp.Attribute("Codec");
                                                if (attrib_Tmp != null && attrib_Tmp.Value != null)
                                                {
                                                    try
                                                    {
                                                        if (((WDevice)Device).DeviceID.Model.IndexOf("MRK950") >= 0)
                                                        {
                                                            _cmdFailed.Add(String.Format("RX{0}: Out codec gain impossible to set for MRK950", Index_Rx + 1));
                                                        }
                                                        else
                                                        {
                                                            if (!Send)
                                                                cmdDataList.Add(new CmdData(108, 0));
                                                            else
                                                                rx.SendCmd_WriteOutGain(OutType.Codec, int.Parse(attrib_Tmp.Value));
                                                        }
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        Log.WriteStringToLog(e, "PrepareCmdList");
                                                        _cmdFailed.Add(String.Format("RX{0}: Out codec gain failed to set", Index_Rx + 1));
                                                    }

                                                }

                                                attrib_Tmp = ele_Tmp.Attribute("Aes-Ebu");
                                                if (attrib_Tmp != null && attrib_Tmp.Value != null)
                                                {
                                                    try
                                                    {
                                                        if (((WDevice)Device).DeviceID.Model.IndexOf("MRK950") >= 0)
                                                        {
                                                            _cmdFailed.Add(String.Format("RX{0}: Out codec Aes-Ebu impossible to set for MRK950", Index_Rx + 1));
                                                        }
                                                        else
                                                        {
                                                            if (!Send)
                                                                cmdDataList.Add(new CmdData(108, 0));
                                                            else
                                                                rx.SendCmd_WriteOutGain(OutType.AesEbu, int.Parse(attrib_Tmp.Value));
                                                        }
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        Log.WriteStringToLog(e, "PrepareCmdList");
                                                        _cmdFailed.Add(String.Format("RX{0}: Out codec Aes-Ebu failed to set", Index_Rx + 1));
                                                    }

                                                }
                                            }
                                        }

                                        if (mainFsp.IsTsqOnDelaySupported)
                                        {
                                            ele_Tmp = ele.Element("TSQ_ON_DELAY");
                                            if (ele_Tmp != null)
                                            {
                                                XAttribute attrib_Tmp = ele_Tmp.Attribute("Delay");
                                                if (attrib_Tmp != null && attrib_Tmp.Value != null)
                                                {
                                                    try
                                                    {
                                                        if (((WDevice)Device).DeviceID.Model.IndexOf("MRK950") >= 0)
                                                        {
                                                            _cmdFailed.Add(String.Format("RX{0}: tone squelch on delay impossible to set for MRK950", Index_Rx + 1));
                                                        }
                                                        else
                                                        {
                                                            // TSQ_ON_DELAY and TX_BATT_DEC_EN both register
                                                            // (108, 1). With both present, two replies of that
                                                            // pair are needed for this receiver.
                                                            if (!Send)
                                                                cmdDataList.Add(new CmdData(108, 1));
                                                            else
                                                                rx.SendCmd_WriteTsqDelay(int.Parse(attrib_Tmp.Value));
                                                        }
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        Log.WriteStringToLog(e, "PrepareCmdList");
                                                        _cmdFailed.Add(String.Format("RX{0}: tone squelch on delay failed to set", Index_Rx + 1));
                                                    }
                                                }
                                            }
                                        }

                                        if (mainFsp.IsTxBattDecodeEnSupported)
                                        {
                                            ele_Tmp = ele.Element("TX_BATT_DEC_EN");
                                            if (ele_Tmp != null)
                                            {
                                                XAttribute attrib_Tmp = ele_Tmp.Attribute("Enabled");
                                                if (attrib_Tmp != null && attrib_Tmp.Value != null)
                                                {
                                                    try
                                                    {
                                                        if (((WDevice)Device).DeviceID.Model.IndexOf("MRK950") >= 0)
                                                        {
                                                            _cmdFailed.Add(String.Format("RX{0}: RX battey monitor enabled impossible to set for MRK950", Index_Rx + 1));
                                                        }
                                                        else
                                                        {
                                                            if (!Send)
                                                                cmdDataList.Add(new CmdData(108, 1));
                                                            else
                                                                rx.SendCmd_WriteBatteryTxBattDecEn(bool.Parse(attrib_Tmp.Value));
                                                        }
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        Log.WriteStringToLog(e, "PrepareCmdList");
                                                        _cmdFailed.Add(String.Format("RX{0}: RX battey monitor enabled failed to set", Index_Rx + 1));
                                                    }
                                                }
                                            }
                                        }



                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        
        //-------------------------------------

        private void RunLoadConfig(MRK9x0 device, ActivityData data)
        {
            // Entered from Run with the state already set by the caller. Connected leads to a
            // browse, Browsed and WaitOthers do the work, and any other state fails the device.
            switch (data.State)
            {
                case State.Connected:
                    {

                        // Both activities need a full browse, so a device browsed only partly is
                        // browsed again.
                        if (device.MainProcessor.BrowseData.Browsed == false ||
                            device.MainProcessor.BrowseData.Mode != WDevice.BrowsingMode.Full)
                        {
                            // BrowseDevice returns at once. OnBrowseCompleted later sets Browsed
                            // and calls Run again, which comes back into this method.
                            BrowseDevice(device.MainProcessor, data, WDevice.BrowsingMode.Full, "WISDEBUG");
                        }
                        else
                        {
                            // A device that is already fully browsed goes straight to the work
                            // through a direct recursive call to Run.
                            data.State = State.Browsed;
                            Run(device, data);
                        }

                        break;
                    }
                case State.Browsed:
                case State.WaitOthers:
                    {
                        data.IsActivityPossibleVerified = true;

                        // A null ProductVer ends the activity with InvalidApp.
                        if (device.ProductVer != null)
                        {
                            data.IsActivityPossible = true;

                            // A device running its bootloader is reset first. In a rack, the reset
                            // waits, polling every 200 ms, until every device of the same rack in
                            // this run may proceed.
                            if (device.MainProcessor.DeviceData.Who.IsBLRunning)
                            {
                                // IsDeviceResettable is evaluated again on each 200 ms retry,
                                // because the timer re-enters through Run with the WaitOthers
                                // state.
                                if (IsDeviceResettable(data))
                                {
                                    // ResetDevice moves the device to Reset. After the disconnect
                                    // and reconnect that follow, the device comes back through
                                    // Connected and enters this method again.
                                    ResetDevice(device.MainProcessor, data, false);
                                }
                                else
                                {
                                    data.State = State.WaitOthers;
                                    data.StartTimer(200);
                                }
                            }
                            else
                            {
                                try
                                {
                                    // Start has already rejected a missing file for LoadConfig.
                                    if (!String.IsNullOrEmpty(data.FileData.FileName))
                                    {
                                        XDocument doc;
                                        // The reader is disposed once XDocument.Load has read the
                                        // whole content, so the file is not held open during the
                                        // send pass.
                                        using (var sr = new StreamReader(new FileStream(data.FileData.FileName, FileMode.Open, FileAccess.Read, FileShare.Read)))
                                            doc = XDocument.Load(sr);
                                        XElement XFormat = doc.Element("FileConfig");

                                        // A FileConfig without a Format attribute throws here and
                                        // fails the activity with ErrorCode.Exception.
                                        if (XFormat != null && XFormat.Attribute("Format").Value == "1")
                                        {
                                            data.FileData.XDeviceList = XFormat;

                                            // Handlers are attached once per load.
                                            // _EventsAttached is cleared in OnConfigLoadDone
                                            // and ConfigControl_Unloaded.
                                            if (!_EventsAttached)
                                            {
                                                // OnDataChanged hears all four objects, the two
                                                // processors and both receivers. Only the secondary
                                                // processor and the receivers get expectation keys
                                                // in PrepareCmdList.
                                                device.MainProcessor.DataChanged += new Norberio.Protocol.Msg.DataChangedEventHandler(OnDataChanged);
                                                device.MainProcessor.ErrorResponse += new Norberio.Protocol.Msg.ErrorEventHandler(On_ErrorResponse);
                                                device.SecondaryProcessor.DataChanged += new Norberio.Protocol.Msg.DataChangedEventHandler(OnDataChanged);
                                                device.SecondaryProcessor.ErrorResponse += new Norberio.Protocol.Msg.ErrorEventHandler(On_ErrorResponse);

                                                for (int i = 0; i < 2; i++)
                                                {
                                                    device.GetReceiver((FSProc.RX)i).DataChanged += new Norberio.Protocol.Msg.DataChangedEventHandler(OnDataChanged);
                                                    ((SeldeVo.Channel)device.GetReceiver((FSProc.RX)i)).ErrorResponse += new Norberio.Protocol.Msg.ErrorEventHandler(On_ErrorResponse);
                                                }
                                                _EventsAttached = true;
                                            }

                                            // The first pass sends nothing. It only records, per
                                            // target object, the reply each setting should
                                            // produce. It must run before the second pass so that
                                            // CmdToSend and CmdReceived already exist when the
                                            // first replies arrive; otherwise OnDataChanged finds
                                            // no key and the reply is not counted. Both passes add
                                            // to _cmdFailed, so each failure text is listed twice,
                                            // and the alarm list drops the repeats.
                                            PrepareCmdList(false, device, data, null);
                                            // The send pass calls the SendCmd_ methods in the same
                                            // order as the first pass registered them. Replies
                                            // that arrive meanwhile are counted through the queued
                                            // OnDataChanged calls.
                                            PrepareCmdList(true, device, data, null);

                                            // With nothing registered, no reply would ever call
                                            // RefreshInfoAdvanced, so progress is computed once
                                            // here. It gives 100 and completes the load.
                                            if (data.FileData.CmdToSend.Values.All(l => l == null || l.Count == 0))
                                                Dispatcher.Invoke((Action)(() => RefreshInfoAdvanced(data)));
                                        }
                                        else
                                        {
                                            data.IsActivityPossible = false;
                                            // This branch is also taken when the root element is
                                            // not FileConfig, because XFormat is then null.
                                            Failed(device, data, ErrorCode.InvalidFileFormat, "");
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Log.WriteStringToLog(e, "RunLoadConfig");
                                    // e.Message becomes the status label text and the AccesoryMsg
                                    // of DeviceDone, beside the default text for
                                    // ErrorCode.Exception.
                                    Failed(device, data, ErrorCode.Exception, e.Message);
                                }

                            }

                        }
                        else
                        {
                            data.IsActivityPossible = false;
                            Failed(device, data, ErrorCode.InvalidApp, "");
                        }

                        break;
                    }
                default:
                    Failed(device, data, ErrorCode.UnhandledState, "");
                    break;
            }
        }

        /// <summary>
        /// Follows the same Connected, browse and bootloader steps as RunLoadConfig. The work
        /// itself is synchronous, because a save only reads values already in memory from the
        /// browse.
        /// </summary>
        private void RunSaveConfig(MRK9x0 device, ActivityData data)
        {
            switch (data.State)
            {
                case State.Connected:
                    {
                        _XDeviceData.Clear();

                        if (device.MainProcessor.BrowseData.Browsed == false ||
                            device.MainProcessor.BrowseData.Mode != WDevice.BrowsingMode.Full)
                        {
                            BrowseDevice(device.MainProcessor, data, WDevice.BrowsingMode.Full, "WISDEBUG");
                        }
                        else
                        {
                            data.State = State.Browsed;
                            Run(device, data);
                        }

                        break;
                    }
                case State.Browsed:
                case State.WaitOthers:
                    {
                        data.IsActivityPossibleVerified = true;

                        if (device.ProductVer != null)
                        {
                            data.IsActivityPossible = true;

                            if (device.MainProcessor.DeviceData.Who.IsBLRunning)
                            {
                                if (IsDeviceResettable(data))
                                {
                                    ResetDevice(device.MainProcessor, data, false);
                                }
                                else
                                {
                                    data.State = State.WaitOthers;
                                    data.StartTimer(200);
                                }
                            }
                            else
                            {
                                try
                                {
                                    // Progress goes from 0 to 100 within one call, since building
                                    // the elements needs no device replies.
                                    OnInfo(device, "Start Creating", 0);

                                    // When both flags are set, the clone entry comes first. The
                                    // list is cleared by Start and on entering Connected, so
                                    // callers of GetSaveConfigData must read it before the next
                                    // run.
                                    if (_Clone)
                                    {
                                        _XDeviceData.Add(CreateDeviceConfigElement(device, true));
                                    }
                                    if (_Normal)
                                    {
                                        _XDeviceData.Add(CreateDeviceConfigElement(device, false));
                                    }

                                    OnInfo(device, "Done", 100);
                                    // OnConfigSaveDone marks the device successful, raises
                                    // DeviceDone and closes the connection if this control opened
                                    // it.
                                    OnConfigSaveDone(data);
                                }
                                catch (Exception e)
                                {
                                    Log.WriteStringToLog(e, "RunSaveConfig");
                                    Failed(device, data, ErrorCode.Exception, e.Message);
                                }

                            }

                        }
                        else
                        {
                            data.IsActivityPossible = false;
                            Failed(device, data, ErrorCode.InvalidApp, "");
                        }

                        break;
                    }
                default:
                    Failed(device, data, ErrorCode.UnhandledState, "");
                    break;
            }
        }


        #region Processor/Device communication

        /// <summary>
        /// Counts device replies against the expectations recorded by the first PrepareCmdList
        /// pass. It is attached to both processors and both receivers of the loading device.
        /// </summary>
        public void OnDataChanged(object sender, Norberio.Protocol.Msg.DataChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                // BeginInvoke queues the call and returns, so the device's event thread is not
                // held while the reply is counted on the UI thread. The other handlers use Invoke
                // and wait.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    OnDataChanged(sender, e);
                }));
                return;
            }

            try
            {
                foreach (KeyValuePair<WDevice, ActivityData> kvp in _activityData)
                {
                    // The lists are keyed by the sender instance, the SiProc or an Rx. A reply
                    // counts only when it comes from the same object its expectation was
                    // registered under. Replies from the main processor have no key and are
                    // skipped.
                    if (kvp.Value.FileData.CmdReceived != null &&
                        kvp.Value.FileData.CmdReceived.ContainsKey(sender) &&
                        kvp.Value.FileData.CmdToSend != null &&
                        kvp.Value.FileData.CmdToSend.ContainsKey(sender))
                    {
                        List<CmdData> cmdList = kvp.Value.FileData.CmdToSend[sender];
                        if (cmdList != null)
                        {
                            // Example: a receiver registered with NAME (32, 0xFF) and NR (44,
                            // 0x02) gets a reply of 44 and 0x02. One received entry is added under
                            // that receiver, and progress is recomputed.
                            for (int i = 0; i < cmdList.Count; i++)
                            {
                                // A reply adds one received entry when a list entry has the same
                                // Cmd and SubCmd. A list holding one pair twice therefore needs
                                // two replies. For example, (108, 0) is registered for both Codec
                                // and Aes-Ebu on the same receiver.
                                if (cmdList[i].Cmd == e.Command && cmdList[i].SubCmd == e.SubCommand)
                                {
                                    kvp.Value.FileData.CmdReceived[sender].Add(new CmdData(e.Command, e.SubCommand));
                                    // The reply that brings progress to exactly 100 triggers
                                    // OnConfigLoadDone from inside this loop.
                                    RefreshInfoAdvanced(kvp.Value);
                                    // The break stops after the first matching entry, so one reply
                                    // is counted once.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown to the device's event source.
                Log.WriteStringToLog(ex, "OnDataChanged");
            }




        }

        public void On_ErrorResponse(object sender, Norberio.Protocol.Msg.ErrorMsgEventArgs e)
        {
            // Invoke blocks the raising thread until the message is recorded on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke((Action)(() =>
                {
                    On_ErrorResponse(sender, e);
                }));
                return;
            }

            // Timeouts are not listed here. The text comes from the exception if there is one,
            // else from the code 21 description, else from the parse error description. For a
            // NETv2Msg, the sent action is appended.
            if (e.ParseError != Norberio.Protocol.Msg.ParseError.Timeout)
            {
                string errMsg = "";
                if (e.Exception != null && e.Exception.Message != null)
                {
                    // Intercepted Exception
                    errMsg = e.Exception.Message;
                }
                else if (e.Code == 21)
                {
                    // MRK500 On Unknow Command
                    errMsg = Norberio.Protocol.MRKOldMsg.GetResponseDescr(e.Code);
                }
                else
                {
                    errMsg = Norberio.Protocol.Msg.GetParseErrorDescr(e.ParseError);
                }

                string sendCmd = "";
                // This is an exact type comparison, so classes derived from NETv2Msg get no action
                // text.
                if (e.Message != null && typeof(Norberio.Protocol.NETv2Msg) == e.Message.GetType())
                {
                    Norberio.Protocol.NETv2Msg nmsg = (Norberio.Protocol.NETv2Msg)e.Message;
                    sendCmd = Norberio.Protocol.NETv2Msg.GetActionDescr(sender, e.Message, "");
                }

                errMsg += sendCmd;
                // The message is added without a receiver prefix, and the alarm list shows it
                // beside the setting failures.
                _cmdFailed.Add(errMsg);
                // Only the alarm button is shown. The progress bar stays green, and the load can
                // still complete if every expected reply arrives.
                btnAlarmWarning.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Runs on the UI thread: OnDataChanged marshals before calling it, and RunLoadConfig calls
        /// it through Dispatcher.Invoke.
        /// </summary>
        private void RefreshInfoAdvanced(ActivityData Data)
        {
            // A save has no reply counting, so nothing happens for SaveConfig activities.
            if (Data.Activity == Activity.LoadConfig)
            {
                int nrOfCmdToSend = 0;
                // Example: sip with one entry and two receivers with four and three give eight
                // expected replies. With six received, the bar shows 75.
                foreach (KeyValuePair<object, List<CmdData>> kvp in Data.FileData.CmdToSend)
                {
                    if (kvp.Value != null)
                        nrOfCmdToSend += kvp.Value.Count();
                }

                int nrOfCmdReceived = 0;
                foreach (KeyValuePair<object, List<CmdData>> kvp in Data.FileData.CmdReceived)
                {
                    if (kvp.Value != null)
                        nrOfCmdReceived += kvp.Value.Count();
                }

                int percerntage = 0;

                if (_cmdFailed.Count > 0)
                {
                    btnAlarmWarning.Visibility = Visibility.Visible;
                }


                // Example: 12 expected and 9 received give 75. Convert.ToInt32 rounds to the
                // nearest integer, so 2 of 3 gives 66.67, shown as 67. The load completes only
                // when the result is exactly 100. With no expected replies at all, the result is
                // 100 at once.
                if (nrOfCmdToSend == 0)
                    percerntage = 100;
                else
                    percerntage = Convert.ToInt32(Convert.ToDouble(nrOfCmdReceived) / Convert.ToDouble(nrOfCmdToSend) * 100);
                OnInfo(Data.Device, "Loading Config...", percerntage);

                // Completion happens only at exactly 100.
                if (percerntage == 100)
                    OnConfigLoadDone(Data);
            }
        }

        private void BrowseDevice(Processor processor, ActivityData data, WDevice.BrowsingMode mode, string psw)
        {
            data.State = State.Browsing;

            OnInfo(processor.Parent, "Browsing device...");

            // The handler is subscribed before Browse is called, so a completion raised during the
            // call is not missed.
            processor.BrowseCompleted += OnBrowseCompleted;
            processor.Browse(mode, psw);
        }

        /// <summary>
        /// Unless the run has already succeeded, the state moves to Reset, and 200 ms later the
        /// timer handler disconnects with reconnect.
        /// </summary>
        private void ResetDevice(Processor processor, ActivityData data, bool execBL)
        {
            if (data.State != State.Success)
            {
                data.State = State.Reset;
                OnInfo(processor.Parent, "Resetting device...");
            }
            // execBL is passed through to the processor, and the callers in this control pass
            // false.
            processor.SendCmd_Reset(execBL);

            data.StartTimer(200);
        }

        /// <summary>
        /// Entered from Start and again from the timer for the Reconnecting and DisconnAndReconn
        /// states.
        /// </summary>
        private void Connect(WDevice device, ActivityData data)
        {
            IDeviceConnection conn = WDevice.GetIConnection(device);
            if (conn != null)
            {
                if (!conn.IsPortOpened)
                {
                    // The control closes only connections it opened itself. This flag is true here
                    // and false when the port was already open.
                    data.DisconnectOnDone = true;
                    // Removing before adding keeps a single subscription when Connect runs again
                    // for a retry.
                    conn.ConnectionOpened -= OnDeviceConnectionOpened;
                    conn.ConnectionOpened += OnDeviceConnectionOpened;
                    conn.Timeout += OnDeviceCommunicationTimeout;

                    data.State = State.Connecting;
                    OnInfo(device, "Connecting to device...");

                    // A failed Reconnect is retried through the timer every 500 ms.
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
                    Dispatcher.BeginInvoke((Action)(() => Run(device, data)));
                }
            }
            else
            {
                // Failed marks the device Failed and may complete the run if this was the last
                // outstanding device.
                Failed(device, data, ErrorCode.ConnectionNotSupported, "");
            }
        }

        /// <summary>
        /// Acts only on open ports. With the port already closed, nothing changes, not even the
        /// state, and no close event is subscribed.
        /// </summary>
        private void Disconnect(WDevice device, ActivityData data, bool reconnect)
        {
            IDeviceConnection conn = WDevice.GetIConnection(device);
            if (conn != null)
            {
                if (conn.IsPortOpened)
                {
                    conn.ConnectionClosed += OnDeviceConnectionClosed;

                    // A finished run keeps State.Success, so completion checks still count it.
                    if (data.State != State.Success)
                    {
                        // Example: a device in Reset with reconnect true becomes DisconnAndReconn.
                        // When the close event arrives, ExecConnectionClosed starts the 1000 ms
                        // timer that leads back to Connect.
                        data.State = reconnect ? State.DisconnAndReconn : State.Disconnecting;
                        OnInfo(device, "Disconnecting from device...");
                    }

                    conn.Disconnect();
                }
            }
            else
            {
                Failed(device, data, ErrorCode.ConnectionNotSupported, "");
            }
        }

        /// <summary>
        /// With a null device, nothing is recorded or reported.
        /// </summary>
        private void Failed(WDevice device, ActivityData data, ErrorCode error, string msg)
        {
            if (device != null)
            {
                // With null data only the report is made. Handlers pass null when the device has
                // no entry in _activityData.
                if (data != null)
                    data.State = State.Failed;
                OnError(device, error, msg);

                // Completion is checked here because this failure may be the last outstanding
                // device.
                if (IsActivityCompleted())
                    ActivityCompleted();
            }
        }

        /// <summary>
        /// For a rack device, every device of the same rack that takes part in this run must have
        /// IsActivityPossible set. Rack devices not in _activityData are ignored. A single device
        /// needs its own verified flag and IsActivityPossible.
        /// </summary>
        private bool IsDeviceResettable(ActivityData data)
        {
            bool resettable = false;

            if (data.Device is IRackDevice)
            {
                IRackDevice rackDevice = data.Device as IRackDevice;
                resettable = true;

                foreach (WDevice device in rackDevice.Rack.Devices)
                {
                    if (_activityData.ContainsKey(device))
                    {
                        ActivityData adata = _activityData[device];
                        if (adata != null && data.IsActivityPossibleVerified)
                        {
                            // The verified flag tested above belongs to the calling device, and
                            // the Run methods set it before calling here, so each listed device's
                            // IsActivityPossible decides. Example: another device of the rack
                            // still browsing gives false, and this device waits 200 ms.
                            resettable &= adata.IsActivityPossible;
                            if (!resettable)
                                break;
                        }
                    }
                }
            }
            else if (data.Device != null)
            {
                resettable = data.IsActivityPossibleVerified && data.IsActivityPossible;
            }

            return resettable;
        }

        //-------------------------------------

        private bool IsActivityCompleted()
        {
            // An empty dictionary gives true, which lets Start complete at once when no device was
            // accepted.
            foreach (ActivityData d in _activityData.Values)
            {
                if (d.State != State.Failed && d.State != State.Success)
                    return false;
            }

            return true;
        }

        private void ActivityCompleted()
        {
            // Clearing _running before raising Done lets a Done handler start a new run without
            // getting the "not terminated" exception.
            _running = false;
            if (Done != null)
                Done(this, EventArgs.Empty);
        }

        //-------------------------------------
        // Exec functions

        private void ExecConnectionClosed(WDevice device)
        {
            string errMsg = "Error occured in connection closed event handler";

            if (_activityData.ContainsKey(device))
            {
                ActivityData aData = _activityData[device];
                // A successful device reports done again when its connection closes. Otherwise
                // only the reconnect states restart the timer.
                if (aData.Success)
                {
                    OnDoneOnDevice(device);
                }
                else
                {
                    switch (aData.State)
                    {
                        // After a disconnect-and-reconnect, the timer waits 1000 ms before calling
                        // Connect.
                        case State.DisconnAndReconn:
                        case State.Reconnecting:
                            aData.StartTimer(1000);
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                // Each device of a closed rack that has no entry in this run is reported as
                // DeviceUnknown through DeviceDone.
                Failed(device, null, ErrorCode.DeviceUnknown, errMsg);
            }
        }

        //-------------------------------------
        // Device/Rack event handler

        private void OnDeviceCommunicationTimeout(object sender, Norberio.Protocol.Msg.MsgEventArgs e)
        {
            // A sender that is a rack is ignored, so a rack timeout fails none of its devices
            // here.
            WDevice device = null;

            if (!(sender is WRack))
                device = sender as WDevice;

            if (device != null && _activityData.ContainsKey(device))
            {
                ActivityData data = _activityData[device];
                // This guard keeps a repeated timeout for the same device from reporting again.
                // Disconnect changes the state to Disconnecting while the port is open, and the
                // Failed call after it sets Failed again.
                if (data.State != State.Failed)
                {
                    data.State = State.Failed;
                    Disconnect(device, data, false);
                    // Failed reports Timeout with an empty message and may complete the run.
                    Failed(device, data, ErrorCode.Timeout, "");
                }
            }
        }

        private void OnDeviceConnectionOpened(object sender, EventArgs e)
        {
            IDeviceConnection conn = sender as IDeviceConnection;
            string errMsg = "Error occured in connection opened event handler";

            if (conn != null)
            {
                if (conn != null)
                    conn.ConnectionOpened -= OnDeviceConnectionOpened;

                // A rack is browsed as a whole, and its devices are matched to activities in
                // OnRackBuilt.
                if (sender is WRack)
                {
                    (sender as WRack).RackBuilt += OnRackBuilt;
                    (sender as WRack).Browse(WDevice.BrowsingMode.Full, "");
                }
                else
                {
                    WDevice device = sender as WDevice;

                    if (_activityData.ContainsKey(device))
                    {
                        ActivityData data = _activityData[device];

                        // Any other state, such as Failed after a timeout, is reported as
                        // InvalidState instead of running the activity.
                        if (data.State == State.Connecting)
                        {
                            data.State = State.Connected;
                            Run(device, data);
                        }
                        else
                            Failed(device, data, ErrorCode.InvalidState, errMsg);
                    }
                    else
                        Failed(device, null, ErrorCode.DeviceUnknown, errMsg);
                }
            }
            else
                OnError(null, ErrorCode.EventNotFromDevice);
        }

        private void OnDeviceConnectionClosed(object sender, EventArgs e)
        {
            IDeviceConnection deviceConn = sender as IDeviceConnection;
            if (deviceConn != null)
            {
                // Disconnect subscribes on every call, and removing the handler here keeps one
                // call per close.
                deviceConn.ConnectionClosed -= OnDeviceConnectionClosed;

                if (sender is WRack)
                {
                    // Every device of a closed rack goes through the same handling, one at a time.
                    foreach (WDevice device in (sender as WRack).Devices)
                    {
                        ExecConnectionClosed(device);
                    }
                }
                else
                {
                    WDevice device = sender as WDevice;
                    ExecConnectionClosed(device);
                }
            }
            else
                OnError(null, ErrorCode.EventNotFromDevice);
        }

        private void OnBrowseCompleted(object sender, EventArgs e)
        {
            string errMsg = "Error occured in browse completed event handler";
            Processor processor = sender as Processor;

            if (processor != null)
            {
                // BrowseDevice subscribes on every browse, and removing the handler here keeps one
                // call per browse.
                processor.BrowseCompleted -= OnBrowseCompleted;
                // Parent is the device that owns the processor, and it is the key under which the
                // activity was stored.
                WDevice dev = processor.Parent;

                if (_activityData.ContainsKey(dev))
                {
                    ActivityData data = _activityData[dev];

                    if (data.State == State.Browsing)
                    {
                        // Run then sees Browsed and does the actual load or save.
                        data.State = State.Browsed;
                        Run(processor.Parent, data);
                    }
                    else
                        Failed(processor.Parent, data, ErrorCode.InvalidState, errMsg);

                }
                else
                    Failed(processor.Parent, null, ErrorCode.DeviceUnknown, errMsg);
            }
        }

        private void OnRackBuilt(object sender, EventArgs e)
        {
            string errMsg = "Error occured in rack built completed event handler";

            if (sender is WRack)
            {
                WRack rack = sender as WRack;
                rack.RackBuilt -= OnRackBuilt;

                foreach (WDevice dev in rack.Devices)
                {
                    // Activity entries are matched to rack devices by serial and re-keyed to the
                    // rack's instance. The break right after Remove and Add is required, because
                    // moving on through Keys after the dictionary changes throws
                    // InvalidOperationException.
                    foreach (WDevice key in _activityData.Keys)
                    {
                        if (key.Serial.Value == dev.Serial.Value)
                        {
                            ActivityData actData = _activityData[key];
                            actData.Device = dev;

                            _activityData.Remove(key);
                            _activityData.Add(dev, actData);

                            break;
                        }
                    }
                }

                //Run commands for devices ready
                foreach (WDevice dev in rack.Devices)
                {
                    if (_activityData.ContainsKey(dev))
                    {
                        ActivityData data = _activityData[dev];

                        // Only devices still in Connecting are started, and any other state fails.
                        if (data.State == State.Connecting)
                        {
                            data.State = State.Connected;
                            Run(dev, data);
                        }
                        else
                            Failed(dev, data, ErrorCode.InvalidState, errMsg);
                    }
                }
            }
        }

        private void OnDataTimerElaplsed(object sender, EventArgs e)
        {
            ActivityData data = sender as ActivityData;

            if (data != null)
            {
                // System.Timers.Timer repeats by default, so stopping it first makes each
                // StartTimer call a single shot. This handler runs on a thread-pool thread.
                data.StopTimer();

                // Each Start clears _activityData, so a timer left over from an earlier run finds
                // no entry and does nothing.
                if (_activityData.ContainsValue(data))
                {
                    // These states form the retry loop. Reset disconnects with reconnect, and the
                    // close handler then waits 1000 ms. DisconnAndReconn and Reconnecting call
                    // Connect again. WaitOthers runs the activity again, every 200 ms, until the
                    // device may be reset.
                    switch (data.State)
                    {
                        case State.Reset:
                            Disconnect(data.Device, data, true);
                            break;
                        case State.WaitOthers:
                            // Here Run executes on the timer's thread-pool thread. OnInfo,
                            // OnError, OnDoneOnDevice and RefreshInfoAdvanced marshal their UI
                            // work through the Dispatcher.
                            Run(data.Device, data);
                            break;
                        case State.Success:
                            // ResetDevice leaves a Success state in place, so a timer it started
                            // ends here with a plain disconnect and no reconnect.
                            Disconnect(data.Device, data, false);
                            data.TimerElaplsed -= OnDataTimerElaplsed;
                            break;
                        case State.DisconnAndReconn:
                        case State.Reconnecting:
                            Connect(data.Device, data);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        private void OnConfigLoadDone(ActivityData data)
        {
            if (data.Device != null)
            {
                // The handlers are detached from the device that finished, so the next load
                // attaches them again.
                MRK9x0 device = (MRK9x0)data.Device;

                if (_EventsAttached)
                {
                    // A newly built delegate can remove the attached one, because delegates
                    // compare equal by target and method.
                    device.MainProcessor.DataChanged -= new Norberio.Protocol.Msg.DataChangedEventHandler(OnDataChanged);
                    device.MainProcessor.ErrorResponse -= new Norberio.Protocol.Msg.ErrorEventHandler(On_ErrorResponse);
                    device.SecondaryProcessor.DataChanged -= new Norberio.Protocol.Msg.DataChangedEventHandler(OnDataChanged);
                    device.SecondaryProcessor.ErrorResponse -= new Norberio.Protocol.Msg.ErrorEventHandler(On_ErrorResponse);
                    for (int i = 0; i < 2; i++)
                    {
                        device.GetReceiver((FSProc.RX)i).DataChanged -= new Norberio.Protocol.Msg.DataChangedEventHandler(OnDataChanged);
                        ((SeldeVo.Channel)device.GetReceiver((FSProc.RX)i)).ErrorResponse -= new Norberio.Protocol.Msg.ErrorEventHandler(On_ErrorResponse);
                    }
                    _EventsAttached = false;
                }

                // ContainsKey uses the data's device instance. An entry re-keyed by OnRackBuilt
                // still matches, because its Device was updated to the same instance.
                if (_activityData.ContainsKey(device))
                {
                    // Success is set before Disconnect so that Disconnect leaves the state alone
                    // and IsActivityCompleted counts this device as finished.
                    data.State = State.Success;
                    data.Success = true;
                    data.TimerElaplsed -= OnDataTimerElaplsed;

                    OnDoneOnDevice(device);

                    // The connection stays open when the port was already open before Start, so
                    // the caller's connection outlives the run.
                    if (data.DisconnectOnDone)
                        Disconnect(device, data, false);
                }
            }

            // Checked even when the device had no entry, so the run can still complete.
            if (IsActivityCompleted())
                ActivityCompleted();
        }

        /// <summary>
        /// Also true after a successful save, because only the state is checked.
        /// </summary>
        public bool IsConfigLoadComplete()
        {
            try
            {
                // This is keyed by _Device. After OnRackBuilt re-keys entries to the rack's
                // instances, the entry is found only if _Device is that same instance.
                if (_activityData.ContainsKey(_Device) && _activityData[_Device].State == State.Success)
                    return true;
            }
            catch (Exception e)
            {
                Log.WriteStringToLog(e, "IsConfigLoadComplete");
            }

            return false;
        }

        /// <summary>
        /// Takes the same completion steps as a load, without detaching handlers, because a save
        /// attaches none.
        /// </summary>
        private void OnConfigSaveDone(ActivityData data)
        {
            if (data.Device != null)
            {
                MRK9x0 device = (MRK9x0)data.Device;

                if (_activityData.ContainsKey(device))
                {
                    // Success is set before Disconnect so that Disconnect leaves the state alone
                    // and IsActivityCompleted counts this device as finished.
                    data.State = State.Success;
                    data.Success = true;
                    data.TimerElaplsed -= OnDataTimerElaplsed;

                    OnDoneOnDevice(device);

                    if (data.DisconnectOnDone)
                        Disconnect(device, data, false);
                }
            }

            if (IsActivityCompleted())
                ActivityCompleted();
        }

        private void OnDoneOnDevice(WDevice device)
        {
            // Invoke blocks the calling thread until the labels are updated and DeviceDone has
            // run.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke((Action)(() =>
                {
                    OnDoneOnDevice(device);
                }));
                return;
            }

            // lblStatus shows "Finished" only when the bar has reached 100.
            if (_cmdFailed.Count > 0)
            {
                btnAlarmWarning.Visibility = Visibility.Visible;
                lblProgrPerc.Content = "!";
                if (progressBar.Value == 100)
                    lblStatus.Content = "Finished";
            }
            else
            {
                // With no failures, the status reads OK whatever the bar shows.
                lblStatus.Content = "OK";
            }

            if (DeviceDone != null)
                DeviceDone(this, new DoneEventArgs(true, device));
        }

        private void OnError(WDevice device, ErrorCode error)
        {
            OnError(device, error, "");
        }

        private void OnError(WDevice device, ErrorCode error, string msg)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke((Action)(() =>
                {
                    OnError(device, error, msg);
                }));
                return;
            }
            // The status shows only the extra message, not DefaultMsg, so for a call with an empty
            // message the label becomes empty.
            lblStatus.Content = msg;

            lblProgrPerc.Content = "";
            // Foreground and background both turn red, so the bar reads fully red whatever its
            // value.
            progressBar.Foreground = System.Windows.Media.Brushes.Red;
            progressBar.Background = System.Windows.Media.Brushes.Red;



            if (DeviceDone != null)
                DeviceDone(this, new DoneEventArgs(false, device, error, msg));
        }

        private void OnInfo(WDevice device, string msg, int percentage)
        {

            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke((Action)(() =>
                {
                    OnInfo(device, msg, percentage);
                }));
                return;
            }

            lblStatus.Content = msg;
            // For the two-argument overload, the percentage label shows "-1".
            lblProgrPerc.Content = percentage.ToString();
            // ProgressBar coerces values into 0 to 100, so -1 shows an empty bar.
            progressBar.Value = percentage;

            if (Info != null)
                Info(this, new InfoEventArgs(device, msg, percentage));
        }

        private void OnInfo(WDevice device, string msg)
        {
            OnInfo(device, msg, -1);
        }

        #endregion

        /// <summary>
        /// True from Start(List&lt;Data&gt;) until ActivityCompleted. Both Start overloads throw
        /// while it is set.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return _running;
            }
        }

        #region Events

        private void btnAlarmWarning_Click(object sender, RoutedEventArgs e)
        {
            // Using the texts as keys drops repeats, including those listed by both passes of
            // PrepareCmdList. The timestamp is when the list is opened, not when the failure
            // happened.
            Dictionary<string, DateTime> allerMsg = new Dictionary<string, DateTime>();
            for (int i = 0; i < _cmdFailed.Count; i++)
            {
                if (!allerMsg.ContainsKey(_cmdFailed[i]))
                    allerMsg.Add(_cmdFailed[i], DateTime.Now);
            }

            // The title uses the model and serial of _Device, and the window opens modal with the
            // main window as owner, so ShowDialog blocks until it closes.
            AlarmListWnd wnd = new AlarmListWnd(String.Format("Errors {0} {1}", WDevice.GetDeviceModelName(_Device.DeviceModel), _Device.Serial.Value), allerMsg, false);
            wnd.Owner = System.Windows.Application.Current.MainWindow;
            wnd.ShowDialog();
        }

        private void ConfigControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs when the control leaves the visual tree, possibly during a run, and changes
                // neither _running nor any activity state.
                if (_Device != null)
                {
                    if (_EventsAttached)
                    {
                        // Removing a handler that is not attached has no effect, so this runs
                        // without error after OnConfigLoadDone has already detached the handlers.
                        _Device.MainProcessor.DataChanged -= new Norberio.Protocol.Msg.DataChangedEventHandler(OnDataChanged);
                        _Device.MainProcessor.ErrorResponse -= new Norberio.Protocol.Msg.ErrorEventHandler(On_ErrorResponse);
                        _Device.SecondaryProcessor.DataChanged -= new Norberio.Protocol.Msg.DataChangedEventHandler(OnDataChanged);
                        _Device.SecondaryProcessor.ErrorResponse -= new Norberio.Protocol.Msg.ErrorEventHandler(On_ErrorResponse);

                        for (int i = 0; i < 2; i++)
                        {
                            _Device.GetReceiver((FSProc.RX)i).DataChanged -= new Norberio.Protocol.Msg.DataChangedEventHandler(OnDataChanged);
                            ((SeldeVo.Channel)_Device.GetReceiver((FSProc.RX)i)).ErrorResponse -= new Norberio.Protocol.Msg.ErrorEventHandler(On_ErrorResponse);
                        }
                        _EventsAttached = false;
                    }

                    // This disconnects only when this control opened the connection.
                    if (_activityData.ContainsKey(_Device) && _activityData[_Device].DisconnectOnDone)
                    {
                        IDeviceConnection conn = WDevice.GetIConnection(_Device);
                        if (conn != null && conn.IsPortOpened)
                        {
                            conn.Disconnect();
                            Thread.Sleep(100);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures while detaching or disconnecting are only logged, so unloading goes on.
                Log.WriteStringToLog(ex, "ConfigControl_Unloaded");
            }
        }

        #endregion



        /// <summary>
        /// This returns the live list, not a copy, and the next Start clears it.
        /// </summary>
        public List<XElement> GetSaveConfigData()
        {
            return _XDeviceData;
        }
    }
}
