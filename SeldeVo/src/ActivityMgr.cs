/*
 * Runs firmware upgrades and channel-memory reads or writes on a batch of devices. Each device
 * moves through its own state in an ActivityData record: connect, browse, an optional reset with
 * reconnect, the job itself, then disconnect. Start sorts the requests under their net master or
 * composite parent, so net slaves sharing a link run one after another while composite children
 * start together. After that, progress comes only from event handlers and each record's timer, all
 * under one lock. Results go out through DeviceDone per device, progress through Info, and Done
 * once no record is still between states.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using Norberio.Common;
using Norberio.Common.Data;
using Brarolio.Core.Data;
using static Norberio.Physical.ConnectionData;
using Norberio.Protocol;
using static Norberio.Protocol.Msg;
using static SeldeVo.WDevice;

namespace SeldeVo
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// Holds one run at a time. IsRunning turns true only when Start gets non-null data, and turns
    /// false in ActivityCompleted or Cancel. Starting again while it is true throws.
    /// </summary>
    public class ActivityMgr : ModelBase
    {
        private bool _running;
        #region Public Properties
        /// <summary>
        /// The setter goes through the base Set helper, so outside code can read the flag but only
        /// this class changes it.
        /// </summary>
        public bool IsRunning
        {
            get { return _running; }
            private set { Set(ref _running, value); }
        }
        #endregion

        #region AuxTypes
        /// <summary>
        /// Run dispatches only FwUpgrade, ChMemRd and ChMemWr. Start's checks also cover only these
        /// three, so other values pass the checks but get no job.
        /// </summary>
        public enum Activity
        {
            None,
            FwUpgrade,
            ChMemRd,
            ChMemWr,
            Count
        }

        /// <summary>
        /// Success and Failed are the ends that IsActivityCompleted looks for. The record's timer
        /// picks up WaitOthers, Reset, DisconnAndReconn, Reconnecting, Failed and Success in
        /// OnDataTimerElaplsed. The connection, browse and rack handlers act only on Connecting and
        /// Browsing; any other state there fails with InvalidState.
        /// </summary>
        private enum State
        {
            Idle,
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

        /// <summary>
        /// Each code maps to a fixed text in DoneEventArgs. None, InvalidApp and any unmapped value
        /// get an empty default text, so callers then rely on AccesoryMsg.
        /// </summary>
        public enum ErrorCode
        {
            None,
            UpgradableIfNotSupported,
            CheMemIfNotSupported,
            NullDeviceData,
            NullPkgData,
            ChMemFileNotExist,
            EventNotFromDevice,
            ConnectionNotSupported,
            Exception,
            Connection,
            DeviceUnknown,
            Browse,
            InvalidState,
            UnhandledState,
            Timeout,
            BlNotUpported,
            InvalidApp
        }

        /// <summary>
        /// Payload of the Info event. The two-argument constructor stores -1 as Percentage, which
        /// stands for a message with no progress figure, such as "Connecting to device...".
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

            public InfoEventArgs(WDevice device, string msg)
                : this(device, msg, -1)
            { }
        }

        public class DoneEventArgs : EventArgs
        {
            public bool Success { get; private set; }
            public WDevice Device { get; private set; }
            public ErrorCode Error { get; private set; }
            public string DefaultMsg { get; private set; }
            /// <summary>
            /// Holds the caller's detail text, such as an exception message or the handler's own
            /// error string. It is kept apart from DefaultMsg, which depends only on the error
            /// code.
            /// </summary>
            public string AccesoryMsg;
            public DoneEventArgs(bool success, WDevice device, ErrorCode error, string accMsg)
            {
                Success = success;
                Device = device;
                Error = error;
                AccesoryMsg = accMsg;
                // DefaultMsg comes from the code alone. For example, Timeout gives "Communication
                // timeout.", while None and InvalidApp fall to the default branch and give "".
                switch (error)
                {
                    case ErrorCode.UpgradableIfNotSupported:
                        DefaultMsg = "Device does not support IUpgradable interface.";
                        break;
                    case ErrorCode.CheMemIfNotSupported:
                        DefaultMsg = "Device does not support IChMemManager interface.";
                        break;
                    case ErrorCode.NullDeviceData:
                        DefaultMsg = "Null reference for device data.";
                        break;
                    case ErrorCode.NullPkgData:
                        DefaultMsg = "Null reference for pkg data.";
                        break;
                    case ErrorCode.ChMemFileNotExist:
                        DefaultMsg = "Channels memory file doesn't exist.";
                        break;
                    case ErrorCode.EventNotFromDevice:
                        DefaultMsg = "Received event not from device.";
                        break;
                    case ErrorCode.ConnectionNotSupported:
                        DefaultMsg = "Device does not support IDeviceConnection interface.";
                        break;
                    case ErrorCode.Exception:
                        DefaultMsg = "Intercepted exception.";
                        break;
                    case ErrorCode.Connection:
                        DefaultMsg = "Error during connection to device.";
                        break;
                    case ErrorCode.DeviceUnknown:
                        DefaultMsg = "Received event form unknown device.";
                        break;
                    case ErrorCode.Browse:
                        DefaultMsg = "Error occurred during device browsing.";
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
            /// Success report with no error; OnDoneOnDevice raises DeviceDone with it.
            /// </summary>
            public DoneEventArgs(bool success, WDevice device)
                : this(success, device, ErrorCode.None, "")
            { }
        }

        /// <summary>
        /// Parameters of a channel-memory job. For a read, a non-empty FileName picks a file read;
        /// otherwise the first manager reads the range given by the four group and channel numbers,
        /// passed as they stand, with GrNumToRead defaulting to -1. For a write, a non-null ChMem
        /// object is written in place of the file. A non-null ChMemMgr replaces the first
        /// processor's manager for writes only.
        /// </summary>
        public class ChMemData
        {
            public string FileName { get; set; }
            public ChMem ChMem { get; set; }
            public int FirstGrToRead { get; set; }
            public int GrNumToRead { get; set; }
            public int FirstChToRead { get; set; }
            public int ChNumToRead { get; set; }
            public IChMemMgr ChMemMgr { get; set; }
            public ChMemData()
            {
                FileName = "";
                FirstGrToRead = 0;
                GrNumToRead = -1;
                FirstChToRead = 0;
                ChNumToRead = 0;
                ChMem = null;
            }
        }

        /// <summary>
        /// Per-device run record, stored in _activityData under its device. State drives every Run*
        /// method. IsActivityPossible and IsActivityPossibleVerified let a device in a rack check
        /// its siblings before a reset. ProcessorIndex tells which ListChMemProc entry a chained
        /// memory job is on.
        /// </summary>
        private class ActivityData
        {
            public Activity Activity { get; private set; }
            public WDevice Device { get; private set; }
            public bool DisconnectOnDone { get; set; }
            public SeldeVo.FwUpgrade.LibraryItem LibraryItem { get; set; }
            public ChMemData ChMemData { get; set; }
            public State State { get; set; }
            public ErrorCode Error { get; set; }
            public bool IsActivityPossible { get; set; }
            public bool IsActivityPossibleVerified { get; set; }
            public bool Success { get; set; }
            public int ProcessorIndex { get; set; }
            public List<String> ProcessorInfoList { get; set; }

            /// <summary>
            /// A System.Timers.Timer that fires on a thread-pool thread. Everything it triggers
            /// therefore has to take the manager's lock.
            /// </summary>
            private Timer _timer;

            public ActivityData(WDevice device, Activity activity)
            {
                Device = device;
                Activity = activity;
                State = State.Idle;
                Error = ErrorCode.None;
                IsActivityPossible = false;
                IsActivityPossibleVerified = false;
                Success = false;
                ProcessorInfoList = new List<string>();
                _timer = new Timer();
                _timer.Elapsed += OnTimerElapsed;
            }

            /// <summary>
            /// Raised once per StartTimer call. Its handler, OnDataTimerElaplsed, reads the
            /// record's State to pick the next step.
            /// </summary>
            public event System.EventHandler TimerElaplsed;

            /// <summary>
            /// Used as a one-shot delay, for example 200 ms between WaitOthers retries or 500 ms
            /// before another connect try.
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
            /// Stops the timer before raising the event, so one StartTimer gives one callback even
            /// though the timer would otherwise repeat.
            /// </summary>
            private void OnTimerElapsed(object sender, ElapsedEventArgs e)
            {
                StopTimer();
                if (TimerElaplsed != null)
                {
                    TimerElaplsed(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        #region Members
        /// <summary>
        /// One record per device started in this run. The key can be swapped for a rebuilt rack
        /// device object in ReplaceRackDevice. Cancel and Start empty it.
        /// </summary>
        private Dictionary<WDevice, ActivityData> _activityData;
        /// <summary>
        /// Queues of requests that share a link, keyed by net master or composite parent. An entry
        /// leaves its list when its device fails or ends, and that removal is what starts the next
        /// entry.
        /// </summary>
        private Dictionary<WDevice, List<Data>> _netDevices;
        // Start, Cancel and each handler hold it, as timers and device events come on other threads.
        object _lock = new object();
        #endregion

        #region Public methods
        public ActivityMgr()
        {
            IsRunning = false;
            _activityData = new Dictionary<WDevice, ActivityData>();
            _netDevices = new Dictionary<WDevice, List<Data>>();
        }

        /// <summary>
        /// Checks the requests, sorts linked devices into queues, and starts every request that can
        /// run now. Everything else happens later in the handlers. With null data it only clears
        /// the old state; IsRunning stays false and Done is not raised.
        /// </summary>
        public void Start(List<Data> data)
        {
            lock (_lock)
            {
                // A second Start before Done or Cancel throws, and the earlier run's records are
                // left untouched.
                if (IsRunning)
                {
                    throw new Exception("Last run activity is not terminated.");
                }
                // Drops records and queues left from a finished or cancelled run, so a device can
                // be started again.
                _activityData.Clear();
                _netDevices.Clear();
                if (data != null)
                {
                    IsRunning = true;
                    // Create the net device dictionary
                    foreach (var item in data)
                    {
                        // First pass: masters and composite parents that were themselves requested
                        // go into their own queue. Requesting master M with slaves S1 and S2 gives
                        // the queue [M, S1, S2] once the second pass is done.
                        WDevice device = item.Device;
                        if (device is INetMaster)
                        {
                            if (!_netDevices.ContainsKey(device))
                                _netDevices.Add(device, new List<Data>());

                            _netDevices[device].Add(item);
                        }
                        else if (device is ICompositeParentDevice)
                        {
                            if (!_netDevices.ContainsKey(device))
                                _netDevices.Add(device, new List<Data>());

                            _netDevices[device].Add(item);
                        }
                    }
                    // Second pass: each slave is appended under its NetParent, creating the queue
                    // if needed. Each composite child goes under its parent when that parent is a
                    // WDevice. A child with no such parent joins no queue and starts directly in
                    // the third pass.
                    foreach (var item in data)
                    {
                        WDevice device = item.Device;
                        if (device is INetSlave)
                        {
                            INetSlave netSlave = device as INetSlave;
                            if (!_netDevices.ContainsKey(netSlave.NetParent))
                                _netDevices.Add(netSlave.NetParent, new List<Data>());

                            _netDevices[netSlave.NetParent].Add(item);
                        }
                        else if (device is ICompositeChildDevice)
                        {
                            ICompositeChildDevice child = device as ICompositeChildDevice;
                            if (child.ParentDevice != null)
                            {
                                WDevice parentDevice = child.ParentDevice as WDevice;
                                if (parentDevice != null)
                                {
                                    if (!_netDevices.ContainsKey(parentDevice))
                                        _netDevices.Add(parentDevice, new List<Data>());

                                    _netDevices[parentDevice].Add(item);
                                }
                            }
                        }
                    }
                    // Third pass: a request that fails a check is reported through DeviceDone and
                    // never runs. One that passes starts at once only if it sits in no queue.
                    foreach (var item in data)
                    {
                        WDevice device = item.Device;
                        // All checks for an item run, so one request can raise several DeviceDone
                        // errors, one per failed check.
                        bool go = true;
                        // A null device is reported and skipped.
                        if (device == null)
                        {
                            OnError(null, ErrorCode.NullDeviceData);
                            go = false;
                            continue;
                        }
                        // FwUpgrade needs a library item and a main processor that is an
                        // IFwUpdateDevice. ChMemWr needs at least one channel-memory processor
                        // plus a ChMem object or an existing file. ChMemRd needs only the
                        // processor.
                        switch (item.ActivityRequired)
                        {
                            case Activity.FwUpgrade:
                                if (item.FwLibIem == null)
                                {
                                    OnError(device, ErrorCode.NullPkgData);
                                    go = false;
                                }
                                if (!(device.MainProcessor is IFwUpdateDevice))
                                {
                                    OnError(device, ErrorCode.UpgradableIfNotSupported);
                                    go = false;
                                }
                                break;
                            case Activity.ChMemWr:
                                {
                                    if (device.ListChMemProc.Count == 0)
                                    {
                                        OnError(device, ErrorCode.CheMemIfNotSupported);
                                        go = false;
                                    }
                                    if ((item.ChMemData.ChMem == null) && (!File.Exists(item.ChMemData.FileName)))
                                    {
                                        OnError(device, ErrorCode.ChMemFileNotExist);
                                        go = false;
                                    }
                                    break;
                                }
                            case Activity.ChMemRd:
                                {
                                    if (device.ListChMemProc.Count == 0)
                                    {
                                        OnError(device, ErrorCode.CheMemIfNotSupported);
                                        go = false;
                                    }
                                    break;
                                }
                        }
                        if (go)
                        {
                            // Queued requests are skipped here; StartNewDeviceOnNetList below
                            // starts them once per queue.
                            if (!IsOnNetDeviceList(device))
                            {
                                StartActivity(device, item);
                            }
                        }
                        else
                        {
                            // A rejected request leaves its queue without starting the next one,
                            // because the loop after this one starts each queue anyway.
                            RemoveFromNetDeviceList(device, false);
                        }
                    }
                    // One start pass per queue, following the rule in StartNewDeviceOnNetList.
                    foreach (var list in _netDevices.Values)
                    {
                        StartNewDeviceOnNetList(list);
                    }
                    // Covers the case where nothing was started. IsActivityCompleted is true for
                    // an empty record table, so if the only request lacks its library item, the
                    // error is raised, then Done, and IsRunning goes back to false.
                    if (IsActivityCompleted())
                    {
                        ActivityCompleted();
                    }
                }
            }
        }

        #region Device Done Event Handler
        /// <summary>
        /// Fires once per device result: success from OnDoneOnDevice, or failure from OnError. The
        /// device is null for a request that had no device. Handlers run inside the manager's lock,
        /// on whichever thread raised the event.
        /// </summary>
        public delegate void DeviceDoneEventHandler(object sender, DoneEventArgs e);
        public event DeviceDoneEventHandler DeviceDone;
        #endregion

        #region Info EventHandler
        /// <summary>
        /// Progress and status messages. Percentage is -1 when there is no figure; for chained
        /// memory jobs it is scaled across processors.
        /// </summary>
        public delegate void InfoEventHandler(object sender, InfoEventArgs e);
        public event InfoEventHandler Info;
        #endregion

        #region Done Event Handler
        /// <summary>
        /// Raised by ActivityCompleted once no record is between states. It is not raised by
        /// Cancel.
        /// </summary>
        public event System.EventHandler Done;
        #endregion

        #region Warning
        //----------------WARNING-----------------
        public event EventHandler<String> WarningMessage;
        #endregion

        /// <summary>
        /// Stops every record and detaches the manager from every event it could have hooked:
        /// connection, rack, browse, processor activity, update and memory done. The table is then
        /// emptied. It raises no DeviceDone or Done and does not close connections.
        /// </summary>
        public void Cancel()
        {
            lock (_lock)
            {
                foreach (var item in _activityData.Values)
                {
                    // A timer that fires during Cancel waits on the lock. It then finds its record
                    // gone from _activityData and does nothing.
                    item.StopTimer();
                    item.State = State.Idle;
                    // Slaves resolve to their net parent's connection, matching where Connect
                    // attached the handlers.
                    IDeviceConnection conn = GetConnection(item.Device);
                    if (conn != null)
                    {
                        conn.ConnectionOpened -= OnDeviceConnectionOpened;
                        conn.Timeout -= OnDeviceCommunicationTimeout;
                        conn.ConnectionClosed -= OnDeviceConnectionClosed;
                        WRack rack = conn as WRack;
                        if (rack != null)
                        {
                            rack.RackBuilt -= OnRackBuilt;
                        }
                    }
                    item.TimerElaplsed -= OnDataTimerElaplsed;
                    // Clears the flag StartActivity set on the update manager, along with the Done
                    // and progress handlers RunFwUpgrade adds.
                    if (item.Activity == Activity.FwUpgrade)
                    {
                        IFwUpdateDevice dev = item.Device.MainProcessor as IFwUpdateDevice;
                        if (dev != null)
                        {
                            dev.FwUpdateManager.Done -= OnUpgradeDone;
                            dev.FwUpdateManager.IsFwUpdateProcessActive = false;
                        }
                        item.Device.MainProcessor.Activity -= OnDeviceMainProcessorActivity;
                    }
                    else
                    {
                        // The chained memory handlers may be on any processor in ListChMemProc by
                        // now, so all of them are detached.
                        foreach (var chMemProc in item.Device.ListChMemProc)
                        {
                            chMemProc.RdDone -= OnChMemMgrRdDone;
                            chMemProc.WrDone -= OnChMemMgrWrDone;
                            ((Processor)chMemProc).Activity -= OnDeviceMainProcessorActivity;
                        }
                        // A custom write manager is subscribed directly by RunChMemWr, so it is
                        // detached on its own.
                        if (item.ChMemData != null && item.ChMemData.ChMemMgr != null)
                        {
                            item.ChMemData.ChMemMgr.WrDone -= OnChMemMgrWrDone;
                        }
                    }
                    item.Device.MainProcessor.BrowseCompleted -= OnBrowseCompleted;
                }
                _activityData.Clear();
                IsRunning = false;
            }
        }
        #endregion

        #region Activity
        /// <summary>
        /// Creates the record, hooks its timer and begins connecting. Dictionary.Add throws on a
        /// key already present, so a device can be started only once per run.
        /// StartNewDeviceOnNetList checks for this, but the direct start in Start does not.
        /// </summary>
        private void StartActivity(WDevice device, Data d)
        {
            ActivityData data = new ActivityData(device, d.ActivityRequired);
            data.Error = ErrorCode.None;
            data.LibraryItem = d.FwLibIem;
            data.ChMemData = d.ChMemData;
            data.TimerElaplsed += OnDataTimerElaplsed;
            _activityData.Add(device, data);
            if (data.Activity == Activity.FwUpgrade)
            {
                // For these two models a static flag in NETv2Msg is set for the rest of the run.
                // ActivityCompleted sets it back to false.
                if((WDevice.GetDeviceModelFromName(device.DeviceID.Model) == WDevice.Device.MRK960)||(WDevice.GetDeviceModelFromName(device.DeviceID.Model) == WDevice.Device.MRK950))
                {
                    NETv2Msg.TokenFrezeed = true;
                }
                // Marks the update manager busy. OnDoneOnDevice, OnError and Cancel clear the mark
                // again.
                IFwUpdateDevice tmp = device.MainProcessor as IFwUpdateDevice;
                if (tmp != null)
                {
                    tmp.FwUpdateManager.IsFwUpdateProcessActive = true;
                }
            }
            // Connect calls Run at once if the port is already open. Otherwise Run follows from
            // OnDeviceConnectionOpened or OnRackBuilt.
            Connect(device, data);
        }

        /// <summary>
        /// Called again at each state change. Each Run* method reads data.State to choose its step,
        /// so the same call can browse, reset or start the job.
        /// </summary>
        private void Run(WDevice device, ActivityData data)
        {
            switch (data.Activity)
            {
                case Activity.FwUpgrade:
                    RunFwUpgrade(device, data);
                    break;
                case Activity.ChMemRd:
                    RunChMemRd(device, data);
                    break;
                case Activity.ChMemWr:
                    RunChMemWr(device, data);
                    break;
            }
        }

        /// <summary>
        /// Upgrade state machine. Example with the app running, the bootloader supported and a boot
        /// required: Connected leads to a browse; Browsed leads to a reset into the bootloader; the
        /// timer leads to a disconnect and reconnect; then comes another browse. On that second
        /// Browsed the bootloader is running, so the package is written.
        /// </summary>
        private void RunFwUpgrade(WDevice device, ActivityData data)
        {
            switch (data.State)
            {
                case State.Connected:
                case State.Reset:
                    if (device is INetSlave)
                    {
                        // the net master has to free the net comm
                        (device as INetSlave).NetParent.MainProcessor.SendCmd_Open("", "");
                    }
                    // The browse refreshes the processor's device data, which the Browsed branch
                    // reads to choose the next step.
                    BrowseDevice(device.MainProcessor, data, BrowsingMode.FwUpgrade);
                    break;
                case State.Browsed:
                case State.WaitOthers:
                    {
                        // Marks this record checked, so IsDeviceResettable on its rack siblings
                        // can count it.
                        data.IsActivityPossibleVerified = true;
                        Who who = device.MainProcessor.DeviceData.Who;
                        IFwUpdateDevice updateDevice = device.MainProcessor as IFwUpdateDevice;
                        // The upgrade is possible when the bootloader is supported or when no boot
                        // is needed. Otherwise the device fails with BlNotUpported.
                        if (who.IsBlSupported || !updateDevice.FwUpdateManager.IsBootRequired)
                        {
                            data.IsActivityPossible = true;
                            DebugAssert.Assert(updateDevice != null, "Null IUpgradable processor.");
                            // The image can be written right away when the bootloader is already
                            // running or no boot is needed. Otherwise a reset into the bootloader
                            // comes first.
                            if (who.IsBLRunning || !updateDevice.FwUpdateManager.IsBootRequired)
                            {
                                device.MainProcessor.Activity += OnDeviceMainProcessorActivity;
                                // These stay attached until OnUpgradeDone finishes the device, so
                                // progress and Done from every image in a multi-image upgrade
                                // arrive here.
                                updateDevice.FwUpdateManager.Done += OnUpgradeDone;
                                IMultiFwUpdaterDevice multiFwUpdDevice = updateDevice as IMultiFwUpdaterDevice;
                                if (multiFwUpdDevice != null)
                                {
                                    multiFwUpdDevice.MultiFwUpdateManager.Reset();
                                }
                                // Callers usually hold _lock already. Monitor locks can be taken
                                // again by the same thread, so this does not block.
                                lock (_lock)
                                {
                                    try
                                    {
                                        // Opens the package and starts writing its first firmware
                                        // entry at index 0. The last argument is true when that
                                        // entry has a bootloader version. The package's files are
                                        // removed in the finally block whether the call succeeded
                                        // or threw. Later images go through
                                        // IsSecondaryFwUpdateStarted.
                                        data.LibraryItem.Package.Open(data.LibraryItem.File, FwUpgrade.Pkg.OpenMode.Download);
                                        updateDevice.FwUpdateManager.FwUpgrade(Path.Combine(FwUpgrade.Library.WorkingDir, data.LibraryItem.Package.Upgrade.FW[0].FileName), data.LibraryItem.Package.Upgrade.FW[0].FileType,
                                                                              false, data.LibraryItem.Package.Upgrade.FW[0].Version, 0, (data.LibraryItem.Package.Upgrade.FW[0].BootloaderVersion != null));
                                    }
                                    catch (Exception e)
                                    {
                                        Log.TraceException(e);
                                        Failed(device, data, ErrorCode.Exception, e.Message);
                                    }
                                    finally
                                    {
                                        FwUpgrade.Pkg.RemoveAllFiles();
                                    }
                                }
                            }
                            else if (IsDeviceResettable(data))
                            {
                                // The true argument asks the reset to run the bootloader.
                                // ResetDevice then sets the timer that leads to the reconnect.
                                ResetDevice(device.MainProcessor, data, true);
                            }
                            else
                            {
                                // A rack sibling is not ready yet, so Run is retried every 200 ms
                                // through the timer until IsDeviceResettable allows the reset.
                                data.State = State.WaitOthers;
                                data.StartTimer(200);
                            }
                        }
                        else
                        {
                            Failed(device, data, ErrorCode.BlNotUpported, "");
                        }
                        break;
                    }
                // Leads back into Connect, which moves the record to Connected or Connecting.
                case State.Disconnected:
                    Connect(device, data);
                    break;
                default:
                    Failed(device, data, ErrorCode.UnhandledState, "");
                    break;
            }
        }

        /// <summary>
        /// Read state machine. Connected browses in memory-access mode. Browsed decides between the
        /// read and a reset out of the bootloader. After that reset the timer goes through
        /// disconnect and reconnect, so the record comes back here as Connected.
        /// </summary>
        private void RunChMemRd(WDevice device, ActivityData data)
        {
            switch (data.State)
            {
                case State.Connected:
                    BrowseDevice(device.MainProcessor, data, BrowsingMode.ChMemAccess);
                    break;
                case State.Browsed:
                case State.WaitOthers:
                    {
                        data.IsActivityPossibleVerified = true;
                        // A null MainVersion fails the device with InvalidApp and marks it not
                        // possible, so a rack sibling waiting for it also stays blocked.
                        if (device.MainProcessor.MainVersion != null)
                        {
                            data.IsActivityPossible = true;
                            // With the bootloader running, the read cannot start. The device is
                            // reset with false, so the bootloader is not run, and the read is
                            // tried after the reconnect.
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
                                    // The chain starts at the first processor. OnChMemMgrRdDone
                                    // moves ProcessorIndex forward and starts the next one.
                                    // Activity on the current processor feeds the scaled progress
                                    // in OnDeviceMainProcessorActivity.
                                    data.ProcessorIndex = 0;
                                    ((Processor)device.ListChMemProc[data.ProcessorIndex]).Activity += OnDeviceMainProcessorActivity;
                                    IChMemMgr chMemMgr = device.ListChMemProc[data.ProcessorIndex];
                                    chMemMgr.RdDone += OnChMemMgrRdDone;
                                    // Only this first read can be a range read. The next
                                    // processors in OnChMemMgrRdDone always read by FileName.
                                    if (!string.IsNullOrEmpty(data.ChMemData.FileName))
                                    {
                                        chMemMgr.ReadChMem(data.ChMemData.FileName, true);
                                    }
                                    else
                                    {
                                        chMemMgr.ReadChMem(data.ChMemData.FirstGrToRead, data.ChMemData.GrNumToRead, data.ChMemData.FirstChToRead, data.ChMemData.ChNumToRead, true);
                                    }
                                }
                                catch (Exception e)
                                {
                                    Log.TraceException(e);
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
        /// Write state machine. It matches the read one, except that Connected skips the browse
        /// when the processor was already browsed in a mode other than Identify.
        /// </summary>
        private void RunChMemWr(WDevice device, ActivityData data)
        {
            switch (data.State)
            {
                case State.Connected:
                    // Example: a processor browsed earlier in ChMemAccess mode goes straight to
                    // Browsed and Run. One browsed only in Identify mode is browsed again.
                    if (!device.MainProcessor.BrowseData.Browsed || device.MainProcessor.BrowseData.Mode == BrowsingMode.Identify)
                    {
                        BrowseDevice(device.MainProcessor, data, BrowsingMode.ChMemAccess);
                    }
                    else
                    {
                        data.State = State.Browsed;
                        Run(device, data);
                    }
                    break;
                case State.Browsed:
                case State.WaitOthers:
                    {
                        data.IsActivityPossibleVerified = true;
                        if (device.MainProcessor.MainVersion != null)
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
                                    data.ProcessorIndex = 0;
                                    // The custom manager, when given, does the first write.
                                    // Progress is still taken from ListChMemProc[0], and the chain
                                    // in OnChMemMgrWrDone then goes on by index over
                                    // ListChMemProc.
                                    IChMemMgr chMemMgr = (data.ChMemData.ChMemMgr != null) ? data.ChMemData.ChMemMgr : device.ListChMemProc[data.ProcessorIndex];
                                    ((Processor)device.ListChMemProc[data.ProcessorIndex]).Activity += OnDeviceMainProcessorActivity;
                                    chMemMgr.WrDone += OnChMemMgrWrDone;
                                    // A ChMem object takes priority. The file is used only when
                                    // ChMem is null, which Start's check allows only when the file
                                    // exists.
                                    if (data.ChMemData.ChMem == null)
                                    {
                                        chMemMgr.WriteChMem(data.ChMemData.FileName, true);
                                    }
                                    else
                                    {
                                        chMemMgr.WriteChMem(data.ChMemData.ChMem, true);
                                    }
                                }
                                catch (Exception e)
                                {
                                    Log.TraceException(e);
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
        /// Subscribes before browsing so the completion is not missed, and OnBrowseCompleted
        /// detaches itself. The password comes from the connection GetConnection resolves, so a
        /// slave uses its net parent's connection data.
        /// </summary>
        private void BrowseDevice(Processor processor, ActivityData data, BrowsingMode mode)
        {
            data.State = State.Browsing;
            OnInfo(processor.Parent, "Browsing device...");
            processor.BrowseCompleted += OnBrowseCompleted;
            processor.Browse(mode, GetConnection(data.Device).ConnectionData.Psw);
        }

        /// <summary>
        /// The state changes to Reset only when the record is not already Success or Failed. After
        /// a good upgrade or a failed MCR54, the timer then takes the end branch and not the
        /// reconnect. Timer example: a slave waits 1000 ms. Another device waits 500 ms, or on
        /// UPK300 or SiUSB 100 ms for MTK982 and 1000 ms for other models.
        /// </summary>
        private void ResetDevice(Processor processor, ActivityData data, bool execBL)
        {
            if (data.State != State.Success && data.State != State.Failed)
            {
                data.State = State.Reset;
                OnInfo(processor.Parent, "Resetting device...");
            }
            processor.SendCmd_Reset(execBL);
            if (data.Device is INetSlave)
            {
                data.StartTimer(1000);
            }
            else
            {
                IDeviceConnection conn = GetConnection(processor.Parent);
                int timer = 500;
                if (conn != null)
                {
                    LogicPort port = conn.ConnectionData.LogicalPort;
                    if (port == LogicPort.UPK300 || port == LogicPort.SiUSB)
                    {
                        if (data.Device.DeviceModel == Device.MTK982)
                            timer = 100;
                        else
                            timer = 1000;
                    }
                }
                data.StartTimer(timer);
            }
        }

        /// <summary>
        /// With the port open, the record goes to Connected and Run follows at once. Otherwise
        /// handlers are detached and then attached again, so repeated connects after resets never
        /// hold duplicates. The port is then reopened. A null connection fails with
        /// ConnectionNotSupported.
        /// </summary>
        private void Connect(WDevice device, ActivityData data)
        {
            IDeviceConnection conn = GetConnection(device);
            if (conn != null)
            {
                if (!conn.IsPortOpened)
                {
                    conn.ConnectionOpened -= OnDeviceConnectionOpened;
                    conn.ConnectionOpened += OnDeviceConnectionOpened;
                    conn.Timeout -= OnDeviceCommunicationTimeout;
                    conn.Timeout += OnDeviceCommunicationTimeout;
                    if (data.Activity == Activity.FwUpgrade)
                    {
                        // Upgrades set the connection's communication timeout to 2000 before
                        // reopening.
                        conn.CommunicationTimeout = 2000;
                    }
                    data.State = State.Connecting;
                    OnInfo(device, "Connecting to device...");
                    // When Reconnect returns false, the timer retries Connect every 500 ms through
                    // the Reconnecting state.
                    if (!conn.Reconnect())
                    {
                        data.State = State.Reconnecting;
                        data.StartTimer(500);
                    }
                }
                else
                {
                    data.State = State.Connected;
                    Run(device, data);
                }
            }
            else
            {
                Failed(device, data, ErrorCode.ConnectionNotSupported, "");
            }
        }

        /// <summary>
        /// Closes the link, either to end the device or, with reconnect true, to come back after a
        /// reset. When the port is already closed and reconnect is false, it does nothing.
        /// </summary>
        private void Disconnect(WDevice device, ActivityData data, bool reconnect)
        {
            IDeviceConnection conn = GetConnection(device);
            if (conn != null)
            {
                if (conn.IsPortOpened)
                {
                    // On BLE the link is kept open. If the state is anything but Success, it is
                    // set back to Connected and Run is called again. A Success state reports the
                    // device done at once.
                    if (conn.ConnectionData.LogicalPort == LogicPort.BLE)
                    {
                        if (data.State != State.Success)
                        {
                            data.State = State.Connected;
                            Run(device, data);
                        }
                        else
                        {
                            OnDoneOnDevice(device);
                        }
                    }
                    else
                    {
                        // OnDeviceConnectionClosed detaches itself, so it is attached again on
                        // every disconnect. A Success state is kept, so ExecConnectionClosed later
                        // reports the device done.
                        conn.ConnectionClosed += OnDeviceConnectionClosed;
                        if (data.State != State.Success)
                        {
                            data.State = reconnect ? State.DisconnAndReconn : State.Disconnecting;
                            OnInfo(device, "Disconnecting from device...");
                        }
                        conn.Disconnect();
                    }
                }
                else
                {
                    // The port is already closed, so the closed event will not come.
                    // ExecConnectionClosed is called directly to start the reconnect wait.
                    if (reconnect)
                    {
                        data.State = State.DisconnAndReconn;
                        ExecConnectionClosed(device);
                    }
                }
            }
            else
            {
                Failed(device, data, ErrorCode.ConnectionNotSupported, "");
            }
        }

        /// <summary>
        /// A slave has no connection of its own and uses its net parent's. A null result is what
        /// Connect and Disconnect treat as ConnectionNotSupported.
        /// </summary>
        private IDeviceConnection GetConnection(WDevice device)
        {
            IDeviceConnection conn;
            if (device is INetSlave)
            {
                conn = GetIConnection((device as INetSlave).NetParent);
            }
            else
            {
                conn = GetIConnection(device);
            }
            return conn;
        }

        /// <summary>
        /// Fails one device: it marks the record, reports the error, and starts the next request
        /// waiting in the device's queue. A null device returns without reporting anything. For an
        /// MCR54 whose bootloader version equals the one built here, WarningMessage is raised with
        /// its serial, and the device is reset while its Failed state is kept.
        /// </summary>
        private void Failed(WDevice device, ActivityData data, ErrorCode error, string msg)
        {
            if (device != null)
            {
                if (data != null)
                {
                    data.State = State.Failed;
                }
                OnError(device, error, msg);
                if (IsOnNetDeviceList(device))
                {
                    RemoveFromNetDeviceList(device, true);
                }
                //------------ WARNING -----------------
                if ((device.DeviceModel == Device.MCR54))
                {
                    Version fourVersion = Version.CreateFromString("v1.0", true);
                    if (device.BootloaderVer.Equals(fourVersion))
                    {
                        WarningMessage?.Invoke(this, device.Serial.Value);
                        if (data != null)
                        {
                            ResetDevice(device.MainProcessor, data, false);
                        }
                    }
                }
                // Failed can end a run, so it checks completion itself. The memory done handlers
                // rely on this when they return early after calling it.
                if (IsActivityCompleted())
                {
                    ActivityCompleted();
                }
            }
        }

        /// <summary>
        /// A non-rack device may be reset once its own check is done and possible. A device in a
        /// rack may be reset only when every rack device that has a record here is marked possible.
        /// Example: rack devices A and B are both upgrading, and B is still connecting. A waits in
        /// WaitOthers, retrying every 200 ms, until B's browse marks it possible. Rack devices with
        /// no record are not counted.
        /// </summary>
        private bool IsDeviceResettable(ActivityData data)
        {
            bool isPossible = false;
            if (data.Device is IRackDevice)
            {
                IRackDevice rack = data.Device as IRackDevice;
                isPossible = true;
                foreach (var item in rack.Rack.Devices)
                {
                    var serial = item.Serial.Value;
                    if (_activityData.ContainsKey(item))
                    {
                        var otherData = _activityData[item];
                        if (otherData != null && data.IsActivityPossibleVerified)
                        {
                            isPossible &= otherData.IsActivityPossible;
                            if (!isPossible)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            else if (data.Device != null)
            {
                isPossible = data.IsActivityPossibleVerified && data.IsActivityPossible;
            }
            return isPossible;
        }

        /// <summary>
        /// True when every record is Success or Failed, including when there are no records at all.
        /// </summary>
        private bool IsActivityCompleted()
        {
            foreach (var item in _activityData.Values)
            {
                if (item.State != State.Failed && item.State != State.Success)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Ends the run: IsRunning goes false, the static flag set in StartActivity is cleared, and
        /// Done is raised.
        /// </summary>
        private void ActivityCompleted()
        {
            IsRunning = false;
            NETv2Msg.TokenFrezeed = false;
            if (Done != null)
            {
                Done(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs for each device whose link has closed. A record marked Success is reported done. A
        /// record waiting to reconnect waits 8000 ms for MTK982 and 2000 ms for other models, then
        /// reconnects through the timer. Any other state is left alone. A device with no record is
        /// reported as DeviceUnknown.
        /// </summary>
        private void ExecConnectionClosed(WDevice device)
        {
            string errorMsg = "Error occured in connection closed event handler";
            ActivityData data = GetActivityData(device);
            if (data != null)
            {
                if (data.Success)
                {
                    OnDoneOnDevice(device);
                }
                else if (data.State == State.DisconnAndReconn
                      || data.State == State.Reconnecting)
                {
                    int waitTime = (device.DeviceModel == Device.MTK982) ? 8000 : 2000;
                    data.StartTimer(waitTime);
                }

            }
            else
            {
                Failed(device, null, ErrorCode.DeviceUnknown, errorMsg);
            }
        }
        #endregion

        #region Net Device management
        /// <summary>
        /// Linear search through every queue, comparing device references.
        /// </summary>
        private bool IsOnNetDeviceList(WDevice device)
        {
            foreach (var list in _netDevices.Values)
            {
                foreach (var item in list)
                {
                    if (item.Device == device)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes the first entry for the device. With start true it returns whether
        /// StartNewDeviceOnNetList started or still has something running in that queue. The loop
        /// returns right after Remove, so the list is never enumerated after it changes.
        /// </summary>
        private bool RemoveFromNetDeviceList(WDevice device, bool start)
        {
            foreach (var list in _netDevices.Values)
            {
                foreach (var item in list)
                {
                    if (item.Device == device)
                    {
                        list.Remove(item);
                        if (start)
                        {
                            return StartNewDeviceOnNetList(list);
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A single entry is started directly. Otherwise the first net slave found starts alone,
        /// because slaves share one link, while all composite children start together. Returns
        /// whether anything was started or is still running.
        /// </summary>
        private bool StartNewDeviceOnNetList(List<Data> list)
        {
            // Example: a child alone in its queue is started if it has no record yet. Either way
            // the result is true, meaning the queue is still busy.
            if (list.Count == 1)
            {
                if (!_activityData.ContainsKey(list[0].Device))
                {
                    StartActivity(list[0].Device, list[0]);
                }
                return true;
            }
            else if (list.Count > 0)
            {
                bool ret = false;
                foreach (var item in list)
                {
                    // Finished or failed slaves have already left the queue, so the first slave
                    // found is the next one waiting. It is started with no record check, and the
                    // loop stops.
                    if (item.Device is INetSlave)
                    {
                        StartActivity(item.Device, item);
                        return true;
                    }
                    else if (item.Device is ICompositeChildDevice)
                    {
                        if (!_activityData.ContainsKey(item.Device))
                        {
                            StartActivity(item.Device, item);
                        }
                        ret = true;
                    }
                }
                // True while any composite child remains. Example: queue [C1, C2] with both
                // running. When C1 ends, [C2] is left, so the result is true and the link stays
                // open. When C2 ends, the queue is empty, so the result is false, and the timer
                // handler disconnects and checks completion.
                return ret;
            }
            return false;
        }
        #endregion

        #region Interface Event Handlers
        /// <summary>
        /// A timeout from a rack fails every device in that rack. A timeout from any other sender
        /// fails just that device.
        /// </summary>
        private void OnDeviceCommunicationTimeout(object sender, MsgEventArgs e)
        {
            lock (_lock)
            {
                if (sender is WRack)
                {
                    foreach (WDevice item in (sender as WRack).Devices)
                    {
                        OnDeviceTimeout(item);
                    }
                }
                else
                {
                    OnDeviceTimeout(sender as WDevice);
                }
            }
        }

        /// <summary>
        /// Disconnects without reconnecting, then fails the device. A record that has already
        /// failed is skipped, so repeated timeouts do not report again.
        /// </summary>
        private void OnDeviceTimeout(WDevice device)
        {
            var serial = device.Serial.Value;
            if (device != null && _activityData.ContainsKey(device))
            {
                var data = _activityData[device];
                if (data.State != State.Failed)
                {
                    Disconnect(device, data, false);
                    Failed(device, data, ErrorCode.Timeout, "");
                }
            }
        }

        /// <summary>
        /// Each open is handled once, because the handler detaches itself. A rack is browsed in
        /// memory-access mode with an empty password, and its devices move forward in OnRackBuilt.
        /// A single device moves forward only from Connecting; any other state fails with
        /// InvalidState.
        /// </summary>
        private void OnDeviceConnectionOpened(object sender, EventArgs e)
        {
            lock (_lock)
            {
                IDeviceConnection conn = sender as IDeviceConnection;
                string errorMsg = "Error occurred in connection opened event handler";
                if (conn != null)
                {
                    conn.ConnectionOpened -= OnDeviceConnectionOpened;
                    if (sender is WRack)
                    {
                        (sender as WRack).RackBuilt += OnRackBuilt;
                        (sender as WRack).Browse(BrowsingMode.ChMemAccess, "");
                    }
                    else
                    {
                        WDevice device = sender as WDevice;
                        ActivityData data = GetActivityData(device);
                        if (data != null)
                        {
                            if (data.State == State.Connecting)
                            {
                                data.State = State.Connected;
                                // Stops the record's timer, such as a Reconnecting retry, so it
                                // cannot start a second connect after this open.
                                data.StopTimer();
                                Run(data.Device, data);
                            }
                            else
                            {
                                Failed(data.Device, data, ErrorCode.InvalidState, errorMsg);
                            }
                        }
                        else
                        {
                            Failed(device, null, ErrorCode.DeviceUnknown, errorMsg);
                        }
                    }
                }
                else
                {
                    OnError(null, ErrorCode.EventNotFromDevice);
                }
            }
        }

        /// <summary>
        /// Detaches itself and hands each closed device, or every device of a closing rack, to
        /// ExecConnectionClosed.
        /// </summary>
        private void OnDeviceConnectionClosed(object sender, EventArgs e)
        {
            lock (_lock)
            {
                IDeviceConnection conn = sender as IDeviceConnection;
                if (conn != null)
                {
                    conn.ConnectionClosed -= OnDeviceConnectionClosed;

                    if (sender is WRack)
                    {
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
                {
                    OnError(null, ErrorCode.EventNotFromDevice);
                }
            }
        }

        /// <summary>
        /// Events from a net master are matched to the first device in its connected list that has
        /// a record. This fits the queue rule that only one slave on a master runs at a time. Other
        /// devices are looked up directly, and null means no record.
        /// </summary>
        private ActivityData GetActivityData(WDevice device)
        {
            if (device is INetMaster)
            {
                foreach (var d in (device as INetMaster).ConnectedDeviceList)
                {
                    if (_activityData.ContainsKey(d))
                    {
                        return _activityData[d];
                    }
                }
            }
            if (_activityData.ContainsKey(device))
            {
                return _activityData[device];
            }
            return null;
        }

        /// <summary>
        /// A completed browse moves the record from Browsing to Browsed and calls Run again. A
        /// browse finishing in any other state fails with InvalidState. A processor whose parent
        /// has no record fails with DeviceUnknown.
        /// </summary>
        private void OnBrowseCompleted(object sender, EventArgs e)
        {
            lock (_lock)
            {
                string errorMsg = "Error occured in browse completed event handler";
                Processor proc = sender as Processor;
                if (proc != null)
                {
                    proc.BrowseCompleted -= OnBrowseCompleted;
                    var serial = proc.Parent.Serial.Value;
                    if (_activityData.ContainsKey(proc.Parent))
                    {
                        var data = _activityData[proc.Parent];
                        if (data.State == State.Browsing)
                        {
                            data.State = State.Browsed;
                            Run(proc.Parent, data);
                        }
                        else
                        {
                            Failed(proc.Parent, data, ErrorCode.InvalidState, errorMsg);
                        }
                    }
                    else
                    {
                        Failed(proc.Parent, null, ErrorCode.DeviceUnknown, errorMsg);
                    }
                }
            }
        }

        /// <summary>
        /// After a rack is built, each record is first moved onto the device object now in the
        /// rack, matched by serial. Records in Connecting then go to Connected and Run. Rack
        /// devices without a record are ignored.
        /// </summary>
        private void OnRackBuilt(object sender, EventArgs e)
        {
            lock (_lock)
            {
                string errorMsg = "Error occured in rack built completed event handler";
                if (sender is WRack)
                {
                    (sender as WRack).RackBuilt -= OnRackBuilt;
                    foreach (var device in (sender as WRack).Devices)
                    {
                        var serial = device.Serial.Value;
                        ReplaceRackDevice(serial, device);
                        if (_activityData.ContainsKey(device))
                        {
                            var data = _activityData[device];
                            if (data.State == State.Connecting)
                            {
                                data.State = State.Connected;
                                Run(device, data);
                            }
                            else
                            {
                                Failed(device, data, ErrorCode.InvalidState, errorMsg);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-keys the first record whose device serial matches. The loop stops right after the
        /// change, since changing a Dictionary during foreach throws on the next step. The record's
        /// own Device property is left as it was.
        /// </summary>
        private void ReplaceRackDevice(string serial, WDevice device)
        {
            foreach (var item in _activityData)
            {
                if (item.Key.Serial.Value.ToString() == serial)
                {
                    ActivityData data = item.Value;
                    _activityData.Remove(item.Key);
                    _activityData.Add(device, data);
                    break;
                }
            }
        }

        /// <summary>
        /// Next step after a record's timer fires. Records no longer in the table, after Cancel or
        /// a new Start, are ignored.
        /// </summary>
        private void OnDataTimerElaplsed(object sender, EventArgs e)
        {
            lock (_lock)
            {
                ActivityData data = sender as ActivityData;
                if (data != null)
                {
                    data.StopTimer();
                    if (_activityData.ContainsValue(data))
                    {
                        switch (data.State)
                        {
                            // Running takes no timed action.
                            case State.Running:
                                break;
                            case State.Reset:
                                // A slave has no link of its own, so after a reset it goes
                                // straight back into Run. Other devices close and reopen their
                                // link through the DisconnAndReconn path.
                                if (data.Device is INetSlave)
                                {
                                    data.State = State.Reset;
                                    Run(data.Device, data);
                                }
                                else
                                {
                                    Disconnect(data.Device, data, true);
                                }
                                break;
                            // Retries the decision in Run, such as the rack check in
                            // IsDeviceResettable.
                            case State.WaitOthers:
                                Run(data.Device, data);
                                break;
                            // End of one device. Slaves are reported done here, because they never
                            // get a closed event of their own. A queued device then hands the link
                            // to the next request, and the link is closed and completion checked
                            // only once nothing else in that queue started.
                            case State.Failed:
                            case State.Success:
                                data.TimerElaplsed -= OnDataTimerElaplsed;
                                if ((data.Device is INetSlave)
                                    || ((data.Device is ICompositeChildDevice) && (((ICompositeChildDevice)data.Device).ParentDevice != null)))
                                {
                                    if ((data.Device is INetSlave) && data.Success)
                                    {
                                        OnDoneOnDevice(data.Device);
                                    }
                                    if (IsOnNetDeviceList(data.Device))
                                    {
                                        if (!RemoveFromNetDeviceList(data.Device, true))
                                        {
                                            if (!(data.Device is INetSlave))
                                            {
                                                Disconnect(data.Device, data, false);
                                            }
                                            if (IsActivityCompleted())
                                            {
                                                ActivityCompleted();
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (!(data.Device is INetSlave))
                                    {
                                        Disconnect(data.Device, data, false);
                                    }
                                    if (IsActivityCompleted())
                                    {
                                        ActivityCompleted();
                                    }
                                }
                                break;
                            // After the wait set in ExecConnectionClosed or Connect, tries to open
                            // the port again.
                            case State.DisconnAndReconn:
                            case State.Reconnecting:
                                Connect(data.Device, data);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns processor progress into Info. Upgrades and single-processor memory jobs pass it
        /// through. Chains are scaled with integer division: with 3 processors, index 1 at 50%
        /// gives 50/3 + 100*1/3 = 16 + 33 = 49, with the prefix "2/3 ". A 100% report from the last
        /// processor is passed through unscaled.
        /// </summary>
        private void OnDeviceMainProcessorActivity(object sender, ActivityEventArgs e)
        {
            lock (_lock)
            {
                string errorMsg = "Error occured in processor activity event handler";
                Processor proc = sender as Processor;
                if (proc != null)
                {
                    var serial = proc.Parent.Serial.Value;
                    if (_activityData.ContainsKey(proc.Parent))
                    {
                        if ((_activityData[proc.Parent].Activity == Activity.FwUpgrade)|| (proc.Parent.ListChMemProc.Count == 1))
                        {
                            OnInfo(proc.Parent, e.Message, e.Percentage);
                        }
                        else
                        {
                            if ((e.Percentage == 100) && ((_activityData[proc.Parent].ProcessorIndex + 1) == proc.Parent.ListChMemProc.Count))
                            {
                                OnInfo(proc.Parent, e.Message, e.Percentage);
                            }
                            else
                            {
                                int percentage = (e.Percentage / proc.Parent.ListChMemProc.Count) + ((100 * _activityData[proc.Parent].ProcessorIndex) / proc.Parent.ListChMemProc.Count);
                                OnInfo(proc.Parent, string.Format("{0}/{1} ", (_activityData[proc.Parent].ProcessorIndex + 1), proc.Parent.ListChMemProc.Count) + e.Message, percentage);
                            }
                        }
                    }
                    else
                    {
                        Failed(proc.Parent, null, ErrorCode.DeviceUnknown, errorMsg);
                    }
                }
            }
        }

        /// <summary>
        /// A successful image first checks for another image in a multi-image upgrade. If one was
        /// started or the device already failed, this returns with handlers still attached.
        /// Otherwise the record becomes Success and the device is reset, keeping that state, so the
        /// timer leads to disconnect and the closed event reports it done. A failed image fails the
        /// device with the manager's message.
        /// </summary>
        private void OnUpgradeDone(object sender, ActivityDoneEventArgs e)
        {
            lock (_lock)
            {
                IFwUpdateDevice dev = sender as IFwUpdateDevice;
                Processor proc = sender as Processor;
                if (proc != null
                    && _activityData.ContainsKey(proc.Parent))
                {
                    var data = _activityData[proc.Parent];
                    if ((ActivityResultCode)e.Result == ActivityResultCode.Success)
                    {
                        if (IsSecondaryFwUpdateStarted(proc, data))
                        {
                            return;
                        }

                        data.State = State.Success;
                        data.Success = true;
                        ResetDevice(proc, data, false);
                    }
                    else
                    {
                        data.State = State.Failed;
                        data.Success = false;
                        Failed(proc.Parent, data, ErrorCode.None, e.Message);
                    }
                    // Handlers are detached only once this device's upgrade is over, whether it
                    // succeeded or failed.
                    if (dev != null)
                    {
                        dev.FwUpdateManager.Done -= OnUpgradeDone;
                    }
                    proc.Activity -= OnDeviceMainProcessorActivity;
                }
            }
        }

        private bool IsSecondaryFwUpdateStarted(Processor processor, ActivityData data)
        {
            // Maps the just-finished image to a firmware file: index 0, the first image, maps to
            // file 1, and other indexes map to themselves. Example with three files: after the
            // first image, file 1 is Idle, so its write starts and it moves to Writing. When the
            // Done for file 1 comes, a needed boot operation runs and the file moves to Executing.
            // Any other file state counts as no further step.
            IFwUpdateDevice fwUpdateDevice = processor as IFwUpdateDevice;
            if (fwUpdateDevice != null)
            {
                IMultiFwUpdaterDevice multiFwUpdaterDevice = processor as IMultiFwUpdaterDevice;
                if (multiFwUpdaterDevice != null && multiFwUpdaterDevice.MultiFwUpdateManager.IsFwUpdateSupported)
                {
                    // A true return means another image write or boot step is in flight, or the
                    // device has already been failed.
                    // OnUpgradeDone then keeps its handlers subscribed and waits for the next
                    // Done.
                    int i = fwUpdateDevice.FwUpdateManager.UpdatingFwIndex;
                    if (i < multiFwUpdaterDevice.MultiFwUpdateManager.FwNumberToUpdate)
                    {
                        int fwFileIdx = i == 0 ? (i+1) : i;
                        switch (multiFwUpdaterDevice.MultiFwUpdateManager.GetFwUpdateState(fwFileIdx))
                        {
                            case FwUpdateState.Idle:
                                return StartSecondaryFwUpdate(fwUpdateDevice, multiFwUpdaterDevice, data, fwFileIdx);
                            case FwUpdateState.Writing:
                                return HandleSecondaryFwWriteDone(fwUpdateDevice, multiFwUpdaterDevice, data, fwFileIdx);
                            default:
                                break;
                        }
                        i++;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reopens the package and writes the requested entry only when it exists and its version
        /// needs an update. Otherwise it returns false, and the device is finished as a success. An
        /// exception detaches the handlers and fails the device, returning true so OnUpgradeDone
        /// does not touch the failed record.
        /// </summary>
        private bool StartSecondaryFwUpdate(IFwUpdateDevice fwUpdateDevice, IMultiFwUpdaterDevice multiFwUpdaterDevice,
                                            ActivityData data, int fwFileIndex)
        {
            lock (_lock)
            {
                try
                {
                    data.LibraryItem.Package.Open(data.LibraryItem.File, FwUpgrade.Pkg.OpenMode.Download);
                    if (fwFileIndex < data.LibraryItem.Package.Upgrade.FW.Count)
                    {
                        var pkgUpdateFwData = data.LibraryItem.Package.Upgrade.FW[fwFileIndex];
                        if (multiFwUpdaterDevice.MultiFwUpdateManager.IsFwUpdateRequired(fwFileIndex, pkgUpdateFwData.Version))
                        {
                            fwUpdateDevice.FwUpdateManager.FwUpgrade(Path.Combine(FwUpgrade.Library.WorkingDir,
                                                                                  data.LibraryItem.Package.Upgrade.FW[fwFileIndex].FileName),
                                                                                  data.LibraryItem.Package.Upgrade.FW[fwFileIndex].FileType,
                                                                                  false,
                                                                                  data.LibraryItem.Package.Upgrade.FW[fwFileIndex].Version,
                                                                                  fwFileIndex, false);
                            // Marks the file as Writing, so the next Done for this index goes to
                            // HandleSecondaryFwWriteDone and no second write starts.
                            multiFwUpdaterDevice.MultiFwUpdateManager.SetFwFileState(fwFileIndex, FwUpdateState.Writing);
                            return true;
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.TraceException(e);
                    fwUpdateDevice.FwUpdateManager.Done -= OnUpgradeDone;
                    data.Device.MainProcessor.Activity -= OnDeviceMainProcessorActivity;
                    Failed(data.Device, data, ErrorCode.Exception, e.Message);
                    return true;
                }
                finally
                {
                    FwUpgrade.Pkg.RemoveAllFiles();
                }
            }
            return false;
        }

        /// <summary>
        /// After a secondary image is written, runs the boot operation the manager asks for and
        /// marks the file Executing. With no operation needed it returns false, and the upgrade
        /// ends as a success.
        /// </summary>
        private bool HandleSecondaryFwWriteDone(IFwUpdateDevice fwUpdateDevice, IMultiFwUpdaterDevice multiFwUpdaterDevice,
                                               ActivityData data, int fwFileIndex)
        {
            FwUpdateExecOperation operation = multiFwUpdaterDevice.MultiFwUpdateManager.GetFwUpdateRequiredBootOperation(fwFileIndex);
            if (operation != FwUpdateExecOperation.None)
            {
                fwUpdateDevice.FwUpdateManager.Execute((int)operation);
                multiFwUpdaterDevice.MultiFwUpdateManager.SetFwFileState(fwFileIndex, FwUpdateState.Executing);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Chains the read across ListChMemProc. Each Done detaches from its sender and moves
        /// ProcessorIndex on to start the next processor's file read. After the last one, the
        /// record becomes Success. A failure calls Failed and returns early, and Failed does its
        /// own completion check.
        /// </summary>
        private void OnChMemMgrRdDone(object sender, ActivityDoneEventArgs e)
        {
            lock (_lock)
            {
                (sender as IChMemMgr).RdDone -= OnChMemMgrRdDone;
                Processor proc = sender as Processor;
                if (proc != null)
                {
                    proc.Activity -= OnDeviceMainProcessorActivity;
                    IChMemMgr chMem = null;
                    var serial = proc.Parent.Serial.Value;
                    if (_activityData.ContainsKey(proc.Parent))
                    {
                        var data = _activityData[proc.Parent];
                        if (e.Result != ActivityResultCode.Success)
                        {
                            Failed(proc.Parent, data, ErrorCode.None, e.Message);
                            return;
                        }
                        data.ProcessorIndex++;
                        if (data.ProcessorIndex < proc.Parent.ListChMemProc.Count)
                        {
                            ((Processor)proc.Parent.ListChMemProc[data.ProcessorIndex]).Activity += OnDeviceMainProcessorActivity;
                            chMem = proc.Parent.ListChMemProc[data.ProcessorIndex];
                        }
                        if (chMem != null)
                        {
                            try
                            {
                                chMem.RdDone += OnChMemMgrRdDone;
                                chMem.ReadChMem(data.ChMemData.FileName, true);
                            }
                            catch (Exception ex)
                            {
                                Log.TraceException(ex);
                                Failed(proc.Parent, data, ErrorCode.Exception, ex.Message);
                            }
                        }
                        else
                        {
                            // The timer hook is removed, so no timer step follows. The result is
                            // reported either through the disconnect, whose closed event sees the
                            // Success state, or directly here.
                            data.State = State.Success;
                            data.Success = true;
                            data.TimerElaplsed -= OnDataTimerElaplsed;
                            if (data.DisconnectOnDone)
                            {
                                Disconnect(proc.Parent, data, false);
                            }
                            else
                            {
                                OnDoneOnDevice(proc.Parent);
                            }
                        }
                    }
                }
                // Ends the run once this record and all others are Success or Failed.
                if (IsActivityCompleted())
                {
                    ActivityCompleted();
                }
            }
        }

        /// <summary>
        /// Same chain as the read. Each next processor writes the ChMem object when one was given,
        /// and the file otherwise.
        /// </summary>
        private void OnChMemMgrWrDone(object sender, ActivityDoneEventArgs e)
        {
            lock (_lock)
            {
                (sender as IChMemMgr).WrDone -= OnChMemMgrWrDone;
                Processor proc = sender as Processor;
                if (proc != null)
                {
                    proc.Activity -= OnDeviceMainProcessorActivity;
                    IChMemMgr chMem = null;
                    var serial = proc.Parent.Serial.Value;
                    if (_activityData.ContainsKey(proc.Parent))
                    {
                        var data = _activityData[proc.Parent];
                        if (e.Result != ActivityResultCode.Success)
                        {
                            Failed(proc.Parent, data, ErrorCode.None, e.Message);
                            return;
                        }
                        data.ProcessorIndex++;
                        if (data.ProcessorIndex < proc.Parent.ListChMemProc.Count)
                        {
                            ((Processor)proc.Parent.ListChMemProc[data.ProcessorIndex]).Activity += OnDeviceMainProcessorActivity;
                            chMem = proc.Parent.ListChMemProc[data.ProcessorIndex];
                        }
                        if (chMem != null)
                        {
                            try
                            {
                                chMem.WrDone += OnChMemMgrWrDone;
                                if (data.ChMemData.ChMem == null)
                                {
                                    chMem.WriteChMem(data.ChMemData.FileName, true);
                                }
                                else
                                {
                                    chMem.WriteChMem(data.ChMemData.ChMem, true);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.TraceException(ex);
                                Failed(proc.Parent, data, ErrorCode.Exception, ex.Message);
                            }
                        }
                        else
                        {
                            // Same finish as the read: Success, no further timer steps, then a
                            // report through disconnect or directly.
                            data.State = State.Success;
                            data.Success = true;
                            data.TimerElaplsed -= OnDataTimerElaplsed;
                            if (data.DisconnectOnDone)
                            {
                                Disconnect(proc.Parent, data, false);
                            }
                            else
                            {
                                OnDoneOnDevice(proc.Parent);
                            }
                        }
                    }
                }
                if (IsActivityCompleted())
                {
                    ActivityCompleted();
                }
            }
        }
        #endregion

        #region Send Events
        /// <summary>
        /// Clears the busy mark on the update manager before reporting success, so the device can
        /// be updated again.
        /// </summary>
        private void OnDoneOnDevice(WDevice device)
        {
            IFwUpdateDevice dev = device.MainProcessor as IFwUpdateDevice;
            if (dev != null)
            {
                dev.FwUpdateManager.IsFwUpdateProcessActive = false;
            }
            if (DeviceDone != null)
            {
                DeviceDone(this, new DoneEventArgs(true, device));
            }
        }

        private void OnError(WDevice device, ErrorCode error) {
            OnError(device, error, "");
        }

        /// <summary>
        /// The device can be null here, for a request without one, so the processor is reached with
        /// a null-conditional.
        /// </summary>
        private void OnError(WDevice device, ErrorCode error, string msg)
        {
            IFwUpdateDevice dev = device?.MainProcessor as IFwUpdateDevice;
            if (dev != null)
            {
                dev.FwUpdateManager.IsFwUpdateProcessActive = false;
            }
            if (DeviceDone != null)
            {
                DeviceDone(this, new DoneEventArgs(false, device, error, msg));
            }
        }

        /// <summary>
        /// Raised inside the manager's lock on whichever thread is driving the record.
        /// </summary>
        private void OnInfo(WDevice device, string msg, int percentage) {
            if (Info != null) {
                Info(this, new InfoEventArgs(device, msg, percentage));
            }
        }

        private void OnInfo(WDevice device, string msg) {
            OnInfo(device, msg, -1);
        }
        #endregion

        #region Data Class
        /// <summary>
        /// One request passed to Start. FwLibIem is needed only for FwUpgrade, and ChMemData only
        /// for the two memory activities. DisconnectOnDone defaults to true.
        /// </summary>
        public class Data
        {
            public Activity ActivityRequired { get; set; }
            public WDevice Device { get; set; }
            public SeldeVo.FwUpgrade.LibraryItem FwLibIem { get; set; }
            public ChMemData ChMemData { get; set; }
            public bool DisconnectOnDone { get; set; }
            public Data()
            {
                DisconnectOnDone = true;
            }
        }
        #endregion
    }
}
