/*
 * Drives one NETv21 unit at address 0 whose antenna inputs each carry a chain of power-line
 * devices, and turns its replies into state objects, events and follow-up commands. Every reply
 * enters through HandleRxMsg. Positive replies go first to DecodeRxMsg and then to the base
 * processor, while error replies are routed by group. Browsing sends a fixed series of reads, and
 * the replies fill Status, DataList parameters and the discovery state. A device scan works as a
 * loop: a Plm_Discovery reply that reports a running scan starts a one-second timer that polls
 * discovery info until progress reaches 100, then the device list is read again. Its per-channel
 * counts trigger one device-info read per device, and each info reply creates a device that is
 * added to the flat list and to its channel's list.
 */
using System;
using System.Linq;
using System.IO.Ports;
using System.Timers;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo.xFA;
using Norberio.Common.Exceptions;
using SeldeVo.DataList;
using Brarolio.Core.DataList;
using Norberio.RemoteControl;
using static Norberio.Physical.CommMgr;
using Norberio.Common;

namespace SeldeVo.SPL22xx
{
    using Log = Norberio.Common.Log;

    public class Proc : Processor, IFwUpdateDevice, ILiveControl, IDataListSupported, IAlarmGetter, IPowerLineDevMaster
    {
        #region Alarms

        /// <summary>
        /// Alarm code to description table shared by all instances; filled once by the static
        /// constructor and read only by GetAlarmDescription.
        /// </summary>
        private static AlarmsCollection AlarmsCollection;

        /// <summary>
        /// Runs once, before the first use of Proc. It builds the table in a local and assigns the
        /// field only after every entry is in. Each key equals its Alarm's Code, 192 to 207 (0xC0
        /// to 0xCF), so a lookup by the raw code number finds the matching entry.
        /// </summary>
        static Proc()
        {
            AlarmsCollection alarms = new AlarmsCollection();
            alarms.Add(
                192,
                new Alarm
                {
                    Code = 0xC0, //192
                    Description = "Remote control HW failure"
                }
            );
            alarms.Add(
                193,
                new Alarm
                {
                    Code = 0xC1, //193
                    Description = "HW error on internal IIC BUS"
                }
            );
            alarms.Add(
                194,
                new Alarm
                {
                    Code = 0xC2, //194
                    Description = "E2 HW error"
                }
            );
            alarms.Add(
                195,
                new Alarm
                {
                    Code = 0xC3, //195
                    Description = "RF-A power supply failure"
                }
            );
            alarms.Add(
                196,
                new Alarm
                {
                    Code = 0xC4, //196
                    Description = "RF-B power supply failure"
                }
            );
            alarms.Add(
                197,
                new Alarm
                {
                    Code = 0xC5, //197
                    Description = "Bias power supply failure"
                }
            );
            alarms.Add(
                198,
                new Alarm
                {
                    Code = 0xC6, //198
                    Description = "Antenna overload RF-A input level > -10dBm"
                }
            );
            alarms.Add(
                199,
                new Alarm
                {
                    Code = 0xC7, //199
                    Description = "Antenna overload RF-B input level > -10dBm"
                }
            );
            alarms.Add(
                200,
                new Alarm
                {
                    Code = 0xC8, //200
                    Description = "1A bias voltage < 10V"
                }
            );
            alarms.Add(
                201,
                new Alarm
                {
                    Code = 0xC9, //201
                    Description = "1B bias voltage < 10V"
                }
            );
            alarms.Add(
                202,
                new Alarm
                {
                    Code = 0xCA, //202
                    Description = "2A bias voltage < 10V"
                }
            );
            alarms.Add(
                203,
                new Alarm
                {
                    Code = 0xCB, //203
                    Description = "2B bias voltage < 10V"
                }
            );
            alarms.Add(
                204,
                new Alarm
                {
                    Code = 0xCC, //204
                    Description = "1A bias current > 500mA"
                }
            );
            alarms.Add(
                205,
                new Alarm
                {
                    Code = 0xCD, //205
                    Description = "1B bias current > 500mA"
                }
            );
            alarms.Add(
                206,
                new Alarm
                {
                    Code = 0xCE, //206
                    Description = "2A bias current > 500mA"
                }
            );
            alarms.Add(
                207,
                new Alarm
                {
                    Code = 0xCF, //207
                    Description = "2B bias current > 500mA"
                }
            );

            AlarmsCollection = alarms;
        }
        #endregion


        #region Public members

        /// <summary>
        /// Built from an embedded XML resource by LoadDataList in the constructor. DataList replies
        /// are decoded into it, and the error path of HandleRxMsg uses it to find the parameter
        /// named in a failed DataList_Data reply.
        /// </summary>
        public DataList.DataList DataList;
        /// <summary>
        /// Parameters of the UserBasic domain, or an empty set when the loaded list has no such
        /// domain; BrowseMain sends one read for each entry.
        /// </summary>
        public DataList.Parameters Parameters { get; internal set; }

        public AutoStatus AutoStatus { get; private set; } 
        public Errors Errors { get; private set; }
        public Events Events { get; private set; }
        /// <summary>
        /// Flat list of every power-line device added since the last device-list reply, across all
        /// channels. It is also the lock object that AddNetDevice and the Plm_GetDevices handler
        /// share.
        /// </summary>
        internal List<WDevice> NetDeviceList { get; private set; }

        public Status Status { get; private set; }
        /// <summary>
        /// One device list per antenna input, indexed by the channel number carried in PLM
        /// messages. PLM replies are routed by using the reported device index as a position in the
        /// channel's list, so entries have to be added in device-index order.
        /// </summary>
        public PowerLineDevices PowerLineDevices { get; private set; }
        /// <summary>
        /// Last value decoded from a Plm_CommunicationTimeout reply.
        /// </summary>
        public U16Data PlmTimeout { get; private set; }
        /// <summary>
        /// Mirrors the discovery-running flag from Plm_Discovery replies; its value starts or stops
        /// _tmrScan.
        /// </summary>
        public BoolData IsPwrLineDeviceScaRunning { get; private set; }

        /// <summary>
        /// Raised by OnScanRunInfo with the channel being scanned and the devices found so far,
        /// while discovery info reports progress below 100.
        /// </summary>
        public event ScanRunInfoEventHandler ScanRunInfo;
        public AntennaScanMode AntennaScanMode { get; private set; }
        /// <summary>
        /// The four antenna inputs in the order 1A, 1B, 2A, 2B as integer indexes; set once in the
        /// constructor.
        /// </summary>
        public List<int> ScanInputIndexesList { get; }

        #endregion

        /// <summary>
        /// Receives bootloader replies only while its Running flag is set; exposed through
        /// FwUpdateManager.
        /// </summary>
        private Netv21FwUpgrader _upgrader;
        private Blinker Blinker;

        private List<WDevice> _pldBrowsing;
        /// <summary>
        /// One-second timer whose ticks request discovery info; it is started and stopped only by
        /// discovery replies, never by the constructor.
        /// </summary>
        private System.Timers.Timer _tmrScan;

        /// <summary>
        /// Sum of the per-channel counts in the last Plm_GetDevices reply, which is the number of
        /// device-info requests sent, not the number of devices actually added.
        /// </summary>
        public int PowerLineDeviceCount;

        /// <summary>
        /// NETv21 unit at address 0; one power line device list per antenna input.
        /// </summary>
        public Proc(WDevice device, WDevice.Device model)
            : base(device, Norberio.Physical.ConnectionData.ApplicationProtocol.NETv21, new byte[] { 0 }, new List<DeviceMemory>(), WDevice.Endianness.Little, model)
        {
            // These containers decode multi-byte fields with _endianness, the byte order held by
            // the base processor.
            AutoStatus = new AutoStatus(_endianness);
            Errors = new Errors();
            Events = new Events();
            NetDeviceList = new List<WDevice>();
            Status = new Status(_endianness);
            // The lists for each input are added right away, so indexing PowerLineDevices by
            // channel works before any scan; later device-list replies clear these lists but never
            // remove them.
            PowerLineDevices = new PowerLineDevices((int)AntennaId.ANTENNA_NUM);
            for (int i = 0; i < (int)AntennaId.ANTENNA_NUM; i++)
                PowerLineDevices.Add(new List<PLDevice>());
            ScanInputIndexesList = new List<int> { (int)AntennaId.Ant1A, (int)AntennaId.Ant1B, (int)AntennaId.Ant2A, (int)AntennaId.Ant2B };
            PlmTimeout = new U16Data(_endianness);
            IsPwrLineDeviceScaRunning = new BoolData();
            AntennaScanMode = new AntennaScanMode();
            _upgrader = new Netv21FwUpgrader(this);
            Blinker = new Blinker(this, null);
            _pldBrowsing = new List<WDevice>();
            // Created stopped; the first Start comes from a Plm_Discovery reply that reports a
            // running scan.
            _tmrScan = new System.Timers.Timer(1000);
            _tmrScan.Elapsed += OnTmrScan_Elapsed;

            // LoadDataList has to run before the next line, which reads DataList.Domains. If
            // loading fails the exception is only logged, the domain may be absent, and Parameters
            // becomes an empty set, so BrowseMain then reads no parameters.
            LoadDataList();
            Parameters = DataList.Domains.ContainsKey(DataId.UserBasic.DOMAIN) ? DataList.Domains[DataId.UserBasic.DOMAIN].Parameters : new DataList.Parameters();
        }

        /// <summary>
        /// Entry point for every reply. A positive reply is tried by DecodeRxMsg, then by the base
        /// processor; if neither takes it, an UNHANDLED_CMD error is reported, otherwise a
        /// data-changed event is raised unless raiseEvt came back false. Exceptions thrown while
        /// decoding are caught and reported, not passed on. On the error path, handled stays false
        /// unless a PLM error is routed to a power-line device, and that route returns early.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            bool handled = false;
            // DecodeRxMsg overwrites this through its out parameter before it is read.
            bool raiseEvt = true;

            // A message of another type makes this cast throw InvalidCastException, outside the
            // try below.
            NETv21Msg dMsg = (NETv21Msg)msg;

            if (NetMsg.IsPositiveResponse(dMsg.ResponseCode))
            {
                try
                {
                    handled = DecodeRxMsg(dMsg, out raiseEvt);

                    if (!handled)
                    {
                        handled = base.HandleRxMsg(dMsg);
                    }

                    if (!handled)
                        OnErrorResponse(dMsg, Msg.ParseError.UNHANDLED_CMD, null);
                    else
                        if (raiseEvt)
                            OnDataChanged((NETv21Msg.Group)dMsg.Header.Group, (NETv21Msg.Command)dMsg.Header.Command);
                }
                catch (MsgPayloadSizeException e)
                {
                    Log.TraceException(e, WDevice.GetCommercialName(this._device.DeviceModel));
                    OnErrorResponse(dMsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, e);
                }
                catch (Exception e)
                {
                    Log.TraceException(e, WDevice.GetCommercialName(this._device.DeviceModel));
                    OnErrorResponse(dMsg, Msg.ParseError.RAISED_EX, e);
                }
            }
            else
            {
                switch ((NETv21Msg.Group)dMsg.Header.Group)
                {
                    case NETv21Msg.Group.Bootloader:
                        switch ((NETv21Msg.Command)dMsg.Header.Command)
                        {
                            case NETv21Msg.Command.Bootloader_Read:
                            case NETv21Msg.Command.Bootloader_Erase:
                            case NETv21Msg.Command.Bootloader_Write:
                            case NETv21Msg.Command.Bootloader_Exec:
                                // Bootloader error replies go to the upgrader only while it is
                                // running; otherwise they are dropped with no error report.
                                if (_upgrader.Running)
                                {
                                    _upgrader.RxMsg(dMsg);
                                }

                                break;

                            default:
                                OnErrorResponse(dMsg, Msg.ParseError.UNHANDLED_CMD, null);
                                break;
                        }
                        break;

                    case NETv21Msg.Group.Plm:
                        if (dMsg.Header.Command == (byte)NETv21Msg.Command.Plm_Communication)
                        {
                            //Handle Antenna error responses.
                            if (dMsg.ResponseCode == NetMsg.RespCode.NET_ERROR)
                            {
                                byte targetDeviceChannel = 0;
                                byte targetDeviceIndex = 0;

                                // Extracts the target device's channel and index from the NETv21
                                // frame and wraps the inner payload as a PLM message.
                                PLMsg plmMsg = PLMsg.CreateFromNetv2(dMsg, out targetDeviceChannel, out targetDeviceIndex);
                                                                                                
                                // Both indexes are checked against the current lists; a target
                                // outside them falls through to the log line and the error report
                                // below.
                                if (targetDeviceChannel < this.PowerLineDevices.Count && targetDeviceIndex < this.PowerLineDevices[targetDeviceChannel].Count)
                                {
                                    // Returns the device processor's result directly, so this
                                    // reply does not reach the remote-server forwarding at the end
                                    // of the method.
                                    return this.PowerLineDevices[targetDeviceChannel][targetDeviceIndex].MainProcessor.HandleRxMsg(plmMsg);
                                }
                            }                            
                            
                            // Reached for a NET_ERROR whose target is not in the lists and for any
                            // other error code on Plm_Communication.
                            Log.Trace(string.Format("NOT HANDLED PLM ERROR: {0}", dMsg.ResponseCode.ToString()));
                            OnErrorResponse(dMsg, Msg.ParseError.UNHANDLED_CMD, null);
                        }
                        else
                        {
                            OnErrorResponse(dMsg, Msg.ParseError.UNHANDLED_CMD, null);
                        }
                        break;

                    case NETv21Msg.Group.DataList:
                        if (dMsg.Header.Command == (byte)NETv21Msg.Command.DataList_Data)
                        {
                            Exception ex = null;

                            // At least four bytes are needed to read the parameter code from the
                            // start of the payload, so that the error can name the parameter.
                            if (dMsg.PayloadSize >= 4)
                            {
                                //Retrieves parameter code.
                                DataList.Parameter param = this.DataList.GetParameterFromPayload(dMsg.Payload, 0);
                                
                                //Sets all information dealing the error occurred message.
                                if (param != null)
                                {
                                    // The parameter's display name is carried in an Exception so
                                    // that OnErrorResponse can report which parameter failed.
                                    ex = new Exception("Parameter: " + param.DisplayName);
                                }
                            }
                            OnErrorResponse(dMsg, Msg.ParseError.UNHANDLED_CMD, ex);
                        }
                        break;

                    default:
                        OnErrorResponse(dMsg, Msg.ParseError.UNHANDLED_CMD, null);
                        break;
                }
            }

            //Check if the connected device is a remotable device and receive it
            if (this.Parent is IRemotableDevice)
            {
                // Any reply that reaches this point, positive or negative, handled or not, is also
                // passed to the remote server when the parent can be remoted.
                RemoteServer.Instance.DeviceReceivedData(this.Parent, dMsg);
            }

            return handled;
        }

        /// <summary>
        /// Dispatches a positive reply by group and command, updates the matching state object and
        /// sometimes sends follow-up commands. It returns false for combinations it does not know,
        /// so that HandleRxMsg can try the base processor. It throws MsgPayloadSizeException or
        /// MsgPayloadDataException for malformed PLM replies, which HandleRxMsg catches.
        /// </summary>
        private bool DecodeRxMsg(NETv21Msg msg, out bool raiseEvt)
        {
            bool handled = true;
            raiseEvt = true;

            switch ((NETv21Msg.Group)msg.Header.Group)
            {
                case NETv21Msg.Group.System:
                    switch ((NETv21Msg.Command)msg.Header.Command)
                    {
                        case NETv21Msg.Command.System_Status:
                            // The status decode comes first because its pending flags decide the
                            // follow-up reads; those replies come back as System_Error and
                            // System_Event below.
                            this.Status.SetFromPayload(msg.Payload, 0);
                            if (this.Status.ErrorsPending) this.SendCmd_ReadErrors();
                            if (this.Status.EventsPending) this.SendCmd_ReadEvents();
                            break;

                        case NETv21Msg.Command.System_Who:
                            // Stores the main firmware version decoded from the Who payload.
                            this._verMain = Version.CreateFromPayload(false, msg.Payload, 0, WDevice.Device.Spl_22xx, true, 0);
                            break;

                        case NETv21Msg.Command.System_Error:
                            // Error payloads are ignored while the node reports its bootloader as
                            // running, and when they are empty.
                            if (!this._node.Who.IsBLRunning && msg.PayloadSize >= 1)
                                this.Errors.SetFromPayload(msg.Payload, 0);
                            break;

                        case NETv21Msg.Command.System_Event:
                            if (msg.PayloadSize >= 1)
                            {
                                this.Events.SetFromPayload(msg.Payload, 0);
                                // A power-on event re-reads status, parameters and the discovery
                                // state, but passes false so that the device list is not requested
                                // again.
                                if (Events.Codes.Contains(Events.Code.PWR_ON))
                                    BrowseMain(false);
                            }
                            break;

                        default:
                            handled = false;
                            break;
                    }
                    break;

                case NETv21Msg.Group.DataList:
                    if (this.DataList != null)
                    {
                        switch ((NETv21Msg.Command)msg.Header.Command)
                        {
                            case NETv21Msg.Command.DataList_Ver:
                                this.DataList.Ver_SetFromPayload(msg.Payload, 0);
                                break;

                            case NETv21Msg.Command.DataList_Data:
                                this.DataList.Data_SetFromPayload(msg.Payload, 0);
                                break;

                            default:
                                handled = false;
                                break;
                        }
                    }
                    else
                    {
                        if (Debugger.IsAttached) { }
                    }
                    break;

                case NETv21Msg.Group.Control:
                    switch ((NETv21Msg.Command)msg.Header.Command)
                    {
                        case NETv21Msg.Command.Control_Autostatus:
                            AutoStatus.SetFromPayload(msg.Payload, 0);
                            break;

                        case NETv21Msg.Command.Control_Blink:
                            this.Blinker.SetFromPayload(msg.Payload, 0);
                            break;

                        // A save reply carries no data; it still counts as handled, so a
                        // data-changed event is raised.
                        case NETv21Msg.Command.Control_Save:
                            break;

                        default:
                            handled = false;
                            break;
                    }
                    break;

                case NETv21Msg.Group.Bootloader:
                    switch ((NETv21Msg.Command)msg.Header.Command)
                    {
                        case NETv21Msg.Command.Bootloader_Read:
                        case NETv21Msg.Command.Bootloader_Erase:
                        case NETv21Msg.Command.Bootloader_Write:
                        case NETv21Msg.Command.Bootloader_Exec:
                            //Checks if the upgrade manager is running.
                            if (_upgrader.Running)
                            {
                                _upgrader.RxMsg(msg);
                            }
                            else
                            {
                                // Leaving handled false when the upgrader is idle lets the base
                                // processor try the message.
                                handled = false;
                            }
                            break;

                        default:
                            handled = false;
                            break;
                    }
                    break;

                case NETv21Msg.Group.Plm:
                    switch ((NETv21Msg.Command)msg.Header.Command)
                    {
                        case NETv21Msg.Command.Plm_Communication:
                            //Retrieve the target device id (channel and device index in that channel)
                            byte targetDeviceChannel = 0;
                            byte targetDeviceIndex = 0;
                            // Same extraction as on the error path. A target outside the lists
                            // leaves handled true, so the reply raises a data-changed event
                            // without reaching any device.
                            PLMsg plmMsg = PLMsg.CreateFromNetv2(msg, out targetDeviceChannel, out targetDeviceIndex);
                            
                            if (targetDeviceChannel < 4 && targetDeviceIndex < this.PowerLineDevices[targetDeviceChannel].Count)
                            {
                                handled = (this.PowerLineDevices[targetDeviceChannel][targetDeviceIndex]).MainProcessor.HandleRxMsg(plmMsg);
                            }
                            

                            break;
                        case NETv21Msg.Command.Plm_CommunicationTimeout:
                            this.PlmTimeout.SetFromPayload(msg.Payload, 0);
                            break;

                        case NETv21Msg.Command.Plm_GetDevices:
                            // The payload holds one byte per channel with that channel's device
                            // count. For example, {2,0,1,0} clears all lists, sends info requests
                            // for channel 0 devices 0 and 1 and for channel 2 device 0, and sets
                            // PowerLineDeviceCount to 3. The lists are refilled as the
                            // Plm_DeviceInfo replies arrive.
                            if (msg.PayloadSize == 4)
                            {
                                //Reset the network device lists.
                                lock (this.NetDeviceList)
                                {
                                    this.NetDeviceList.Clear();
                                }

                                //Clears power line browsing list
                                _pldBrowsing.Clear();
                                
                                PowerLineDeviceCount = 0;

                                //The interface automatically browse all plm devices automatically when this message arrives.
                                for (int currentChannel = 0; currentChannel < 4; currentChannel++)
                                {
                                    int devices = msg.Payload[currentChannel];
                                    this.PowerLineDevices[currentChannel].Clear();

                                    for (int currentDevice = 0; currentDevice < devices; currentDevice++)
                                    {
                                        this.SendCmd_ReadPlmDeviceInfo(currentChannel, currentDevice);
                                        PowerLineDeviceCount++;
                                    }
                                }                                
                            }
                            else
                            {
                                // Caught in HandleRxMsg and reported as WRONG_PAYLOAD_SIZE.
                                throw new MsgPayloadSizeException("Antenna [Scan Info]: invalid payload data length.");
                            }
                            break;
                        
                        case NETv21Msg.Command.Plm_Discovery:                                                        
                            // The flag gates the polling timer, so a scan that is already running
                            // when this reply arrives, for instance during a browse, resumes
                            // progress polling.
                            IsPwrLineDeviceScaRunning.SetFromPayload(msg.Payload, 0);
                                                        
                            //In case of the master is connected by RCS the time slave tries to check the state
                            //of the scanning, so we detect if the miaster is scanning to start or stop the timer that is checking scan state.
                            if (IsPwrLineDeviceScaRunning.Value)
                                _tmrScan.Start();                            
                            else
                                _tmrScan.Stop();

                            break;

                        case NETv21Msg.Command.Plm_DiscoveryInfo:
                            // Byte 0 is a progress value where 100 or more means finished, byte 1
                            // is the channel being scanned and byte 2 is the number of devices
                            // found.
                            if (msg.PayloadSize >= 3)
                            {
                                byte runninProcess = msg.Payload[0];
                                byte chRunning = msg.Payload[1];
                                byte devFound = msg.Payload[2];

                                // When the scan finishes, the timer stops, progress is closed at
                                // 100, and the discovery flag and device list are read again; the
                                // device-list reply then rebuilds every channel's list.
                                if (runninProcess >= 100)
                                {
                                    //Process finished.
                                    _tmrScan.Stop();

                                    OnActivity(100, "");


                                    this.SendCmd_ReadPlmDiscovery();
                                    this.SendCmd_ReadPlmGetDevices();
                                }
                                else
                                {
                                    OnActivity(runninProcess, "Scanning antenna devices..");
                                    OnScanRunInfo(chRunning, devFound);
                                }                                
                            }
                            else
                            {
                                // A payload shorter than three bytes also ends the progress
                                // display and stops polling, but it does not re-read the device
                                // list.
                                OnActivity(100, "");
                                _tmrScan.Stop();
                            }

                            
                            break;

                        case NETv21Msg.Command.Plm_DeviceInfo:
                            // Layout is channel, device index, input id, device type, then a
                            // 4-byte bus id.
                            if (msg.PayloadSize == 8)
                            {
                                byte iChannel = msg.Payload[0];
                                byte deviceIndex = msg.Payload[1];
                                byte InputId = msg.Payload[2];
                                PLDevice.Type deviceType = (PLDevice.Type)msg.Payload[3];
                                
                                // Bytes 4 to 7 hold the bus id; a copy of them is reversed first
                                // when the device byte order differs from the host, so
                                // BitConverter reads the right value.
                                byte[] busIdBytes = new byte[4];
                                Array.Copy(msg.Payload, 4, busIdBytes, 0, 4);
                                if (WDevice.NeedArrayReverse(this._endianness))
                                {
                                    Array.Reverse(busIdBytes);
                                }
                                
                                uint busId = BitConverter.ToUInt32(busIdBytes, 0);
                                
                                PLDevice dev;
                                switch (deviceType)
                                {
                                    case PLDevice.Type.BFA:
                                    case PLDevice.Type.LFA:
                                    case PLDevice.Type.ADFA:
                                        // The three supported types are all modelled by the same
                                        // xFA class, created with the same parent as this unit;
                                        // any other type throws MsgPayloadDataException, which is
                                        // reported as RAISED_EX.
                                        dev = new xFA.xFA(this.Parent);
                                        break;

                                    default:
                                        throw new MsgPayloadDataException("Unknown power line device.");
                                }

                                dev.Channel = iChannel;
                                dev.Diversity = InputId;
                                dev.BusID = busId;
                                dev.Index = deviceIndex;
                                // The new device's processor sends its commands through this
                                // unit's sender.
                                dev.MainProcessor.AppMsgSender = this._sender;

                                // A device already known on the same channel with the same bus id
                                // is ignored.
                                AddNetDevice(dev);
                            }
                            else
                            {
                                throw new MsgPayloadSizeException("Antenna [PLD Info]: invalid payload data length.");
                            }
                            break;

                        case NETv21Msg.Command.Plm_DiscoveryMode:
                            this.AntennaScanMode.SetFromPayload(msg.Payload, 0);
                            break;

                        default:
                            handled = false;
                            break;
                    }
                    break;

                default:
                    handled = false;
                    break;
            }

            return handled;
        }

        /// <summary>
        /// Sends Open with the browse password before the base browse, then runs the steps for the
        /// selected mode. A Who read is sent last in every mode, including after a switch to ERROR.
        /// </summary>
        protected override void ExecBrowse()
        {
            SendCmd_Open(_browseData.Password);
            base.ExecBrowse();

            switch (_browseData.Mode)
            {
                case WDevice.BrowsingMode.FWUpGrading:
                    SendCmd_Open(_browseData.Password);
                    break;

                case WDevice.BrowsingMode.Main:
                    // A null product version means the earlier read failed. Switching to ERROR
                    // skips the main reads, but the Who read below is still sent.
                    if (_device.ProductVer == null)
                    {
                        //Read command error, do not continue browsing.
                        _browseData.Mode = WDevice.BrowsingMode.ERROR;
                    }
                    else
                    {
                        BrowseMain();
                        this.SendCmd_ReadPlmCommunicationTimeout();
                        // The timeout is read before the fixed value 500 is written.
                        this.SendCmd_WritePlmCommunicationTimeout(500);

                    }
                    break;

                case WDevice.BrowsingMode.Identify:
                case WDevice.BrowsingMode.MinIdentify:
                    BrowseIdentify();
                    break;
            }

            SendCmd_ReadWho();
        }

        /// <summary>
        /// Reading the device list here also fills the power-line lists, because its reply triggers
        /// one device-info read per device.
        /// </summary>
        private void BrowseIdentify()
        {
            this.SendCmd_ReadAppVer();
            
            this.SendCmd_ReadPlmGetDevices();
        }

        /// <summary>
        /// Sends status, every UserBasic parameter, the discovery flag and mode, and optionally the
        /// device list. The status reply can add reads of errors and events, and a discovery reply
        /// that reports a running scan starts the polling timer.
        /// </summary>
        private void BrowseMain(bool updateAntennaDevices = true)
        {
            this.SendCmd_ReadStatus();
            foreach (DataList.Parameter param in Parameters.Values)
            {
                _sender.SendCmd_DataListReadData(param);
            }
            this.SendCmd_ReadPlmDiscovery();
            this.SendCmd_ReadPlmDiscoveryMode();
            if(updateAntennaDevices)
                 this.SendCmd_ReadPlmGetDevices();
        }

        /// <summary>
        /// Creates the list for this device model, gives it the current sender so that parameters
        /// can be read and written, then loads the XML embedded under the given manifest name.
        /// GetManifestResourceStream returns null when no resource has that name. Any exception
        /// from loading is logged and swallowed, which leaves the list with whatever had loaded.
        /// </summary>
        private void LoadDataList()
        {
            var assem = GetType().Assembly;

            this.DataList = new DataList.DataList(this._device.DeviceModel);
            this.DataList.Sender = this._sender;
            this.DataList.AdvancedPassword = "ADVANCED_PASSWORD_PLACEHOLDER";

            string dl_name = "SeldeVo.SPL22xx.DL.dl_spl.xml";
            System.IO.Stream dl = assem.GetManifestResourceStream(dl_name);

            try
            {
                this.DataList.LoadFromXml(dl, null);
            }
            catch (Exception e)
            {
                Log.TraceException(e);
                if (Debugger.IsAttached) { }
            }

        }

        /// <summary>
        /// Each SendCmd wrapper casts _sender to the sender type that exposes its command; the
        /// Sender setter stores a NetV21CmdSender, and a _sender of another type makes the cast
        /// throw InvalidCastException.
        /// </summary>
        public void SendCmd_ReadWho()
        {
            ((NetV2CmdSender)this._sender).SendCmd_ReadWho();
        }
        public void SendCmd_ReadStatus()
        {
            ((NetV2CmdSender)this._sender).SendCmd_ReadStatus(TxPriorityLevel.Medium);
        }

        public void SendCmd_ReadErrors()
        {
            ((NetV2CmdSender)this._sender).SendCmd_ReadErrors();
        }

        public void SendCmd_ReadEvents()
        {
            ((NetV2CmdSender)this._sender).SendCmd_ReadEvents();
        }

        public void SendCmd_ReadAutoStatus()
        {
            ((NetV2CmdSender)this._sender).SendCmd_ReadAutoStatus();
        }

        /// <summary>
        /// Disabling is skipped entirely when the device is connected through a slave manager.
        /// Enabling needs a nonzero period, so WriteAutoStatus(true) with the default ms of 0
        /// throws InvalidParamException; when disabling, ms is passed on but carries no check.
        /// </summary>
        public void SendCmd_WriteAutoStatus(bool enabled, int ms = 0)
        {
            if (!enabled && this._device.IsConnectedThroughSlaveManager)
            {
                return;
            }

            if (enabled && ms == 0)
            {
                throw new InvalidParamException("Can't enable autostatus with 0 ms period.");
            }
            ((NetV2CmdSender)this._sender).SendCmd_WriteAutoStatus(enabled, ms);
        }

        public void SendCmd_SaveAllParam()
        {
            ((NetV21CmdSender)this._sender).SendCmd_SaveAllParams();
        }

        public void SendCmd_ReadPlmCommunicationTimeout()
        {
            ((NetV21CmdSender)this._sender).SendCmd_ReadPlmCommunicationTimeout();
        }

        public void SendCmd_WritePlmCommunicationTimeout(ushort value)
        {
            ((NetV21CmdSender)this._sender).SendCmd_WritePlmCommunicationTimeout(value);
        }

        public void SendCmd_ReadPlmGetDevices()
        {
            ((NetV21CmdSender)this._sender).SendCmd_ReadPlmGetDevices();
        }

        public void SendCmd_ReadPlmDiscovery()
        {
            ((NetV21CmdSender)this._sender).SendCmd_ReadPlmDiscovery();
        }

        public void SendCmd_WriteAntennaScanStart(byte channel = 0xff)
        {
            ((NetV21CmdSender)this._sender).SendCmd_PlmStartDiscovery(channel);
        }

        public void SendCmd_WriteAntennaScanStop()
        {
            ((NetV21CmdSender)this._sender).SendCmd_PlmStopDiscovery();
        }

        public void SendCmd_ReadPlmDiscoveryMode()
        {
            ((NetV21CmdSender)this._sender).SendCmd_ReadPlmDiscoveryMode();
        }

        public void SendCmd_WritePlmDiscoveryMode(AntennaScanMode.Mode mode)
        {
            ((NetV21CmdSender)this._sender).SendCmd_WritePlmDiscoveryMode((byte)mode);
        }

        public void SendCmd_ReadPlmDiscoveryInfo()
        {
            ((NetV21CmdSender)this._sender).SendCmd_ReadPlmDiscoveryInfo();
        }

        public void SendCmd_ReadPlmDeviceInfo(int channel, int deviceIndex)
        {
            ((NetV21CmdSender)this._sender).SendCmd_ReadPlmDeviceInfo(channel, deviceIndex);
        }

        public void SendCmd_WritePlmClearMemory(byte input)
        {
            ((NetV21CmdSender)this._sender).SendCmd_WritePlmClearMemory(input);
        }

        /// <summary>
        /// Each DataList overload exists for both parameter types and forwards the parameter and
        /// value unchanged to the sender.
        /// </summary>
        public void SendCmd_DataListReadData(DataList.Parameter parameter)
        {
            this._sender.SendCmd_DataListReadData(parameter);
        }

        public void SendCmd_DataListReadData(Brarolio.Core.DataList.Parameter parameter)
        {
            this._sender.SendCmd_DataListReadData(parameter);
        }

        public void SendCmd_DataListWriteData(DataList.Parameter parameter, string value)
        {
            this._sender.SendCmd_DataListWriteData(parameter, value);
        }

       
        public void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, string value)
        {
            this._sender.SendCmd_DataListWriteData(parameter, value);
        }
        
        public void SendCmd_DataListWriteData(DataList.Parameter parameter, double value)
        {
            this._sender.SendCmd_DataListWriteData(parameter, value);
        }

        public void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, double value)
        {
            this._sender.SendCmd_DataListWriteData(parameter, value);
        }

        public virtual void SendCmd_DataListWriteData(DataList.Parameter parameter, byte[] data)
        {
            this._sender.SendCmd_DataListWriteData(parameter, data);
        }

        public virtual void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, byte[] data)
        {
            this._sender.SendCmd_DataListWriteData(parameter, data);
        }

        /// <summary>
        /// Saving all parameters is a single device command; no parameter is written here.
        /// </summary>
        public override void SaveAllParameters()
        {
            SendCmd_SaveAllParam();
        }

        /// <summary>
        /// Alarms win over state. A high bias current or a bias voltage alarm gives red, and a low
        /// bias current gives yellow. Otherwise the input and bias flags choose the colour: both
        /// set gives magenta, input only gives blue, bias only gives cyan, and neither gives off.
        /// For example, In true, Bias true and no alarms gives magenta. The id is cast to an index
        /// into the Status arrays, so it must lie within them.
        /// </summary>
        public LedColor GetAntennaColor(AntennaId id)
        {
            LedColor color = LedColor.Off;
            int idx = (int)id;

            if (this.Status.AlarmIBiasHigh[idx] || this.Status.AlarmVBias[idx])
            {
                return LedColor.Red;
            }

            if (this.Status.AlarmIBiasLow[idx])
            {
                return LedColor.Yellow;
            }

            if (this.Status.In[idx])
            {
                color = this.Status.Bias[idx] ? LedColor.Magenta : LedColor.Blue;
            }
            else
            {
                if (this.Status.Bias[idx])
                {
                    color = LedColor.Cyan;
                }
            }
            
            return color;
        }

        /// <summary>
        /// Raised on a thread-pool thread each second while the scan timer runs; the reply comes
        /// back as Plm_DiscoveryInfo.
        /// </summary>
        private void OnTmrScan_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.SendCmd_ReadPlmDiscoveryInfo();
        }

        /// <summary>
        /// Nothing is built or raised when no handler is subscribed.
        /// </summary>
        protected void OnScanRunInfo(int chScanning, int devices)
        {
            if (this.ScanRunInfo != null)
            {
                ScanRunInfoEventArgs args = new ScanRunInfoEventArgs();
                args.ChRunning = chScanning;
                args.DevicesFound = devices;
                
                this.ScanRunInfo(this, args);
            }
        }

        public IFwUpdater FwUpdateManager
        {
            get { return _upgrader; }
        }


        /// <summary>
        /// Looks the code up in the static table. For example, 195 returns "RF-A power supply
        /// failure", while 208 is not in the table, so it is logged with the commercial name and
        /// serial and an empty string is returned.
        /// </summary>
        public string GetAlarmDescription(int code)
        {
            if (AlarmsCollection.ContainsKey(code))
            {
                return AlarmsCollection[code].Description;
            }
            else
            {
                Log.AddToLog(string.Format("{0} [{1}] can't find device alarm code {2}.", WDevice.GetCommercialName(this._device.DeviceModel), this._device.Serial.ToString(), code));
                return "";
            }
        }

        /// <summary>
        /// Wraps the given transport sender in a NetV21CmdSender addressed to _ad[0], the address 0
        /// passed to the base constructor, with this unit's byte order.
        /// </summary>
        public override Sender Sender
        {
            set
            {
                _sender = new NetV21CmdSender(value, this._ad[0], this._endianness, false);
            }
        }

        /// <summary>
        /// Deduplicates by channel and bus id together, so the same bus id on two channels gives
        /// two entries. The device is added to the flat list and then to its channel's list, taking
        /// the flat-list lock first and the channel lock inside it. device.Channel indexes
        /// PowerLineDevices, so it must be below the number of lists.
        /// </summary>
        private void AddNetDevice(PLDevice device)
        {
            lock (this.NetDeviceList)
            {
                foreach (PLDevice cachedDevice in this.NetDeviceList)
                {
                    if (device.Channel == cachedDevice.Channel && device.BusID == cachedDevice.BusID)
                    {
                        return;
                    }
                }
                
                this.NetDeviceList.Add(device);
                int channelToAdd = device.Channel;

                lock (this.PowerLineDevices[channelToAdd])
                {
                    this.PowerLineDevices[channelToAdd].Add(device);
                }
            }
        }

        #region IPowerLineDevMaster interface

        /// <summary>
        /// Forwards interface subscriptions to this class's Activity event, the same event the scan
        /// progress reports go through.
        /// </summary>
        event ActivityEventHandler IPowerLineDevMaster.Activity
        {
            add { this.Activity += value; }
            remove { this.Activity -= value; }
        }

        #endregion

        /// <summary>
        /// Maps an input index to its label; any value other than the four antenna ids returns an
        /// empty string.
        /// </summary>
        public string GetInputName(int input)
        {
            string inputName = "";

            switch ((AntennaId)input)
            {
                case AntennaId.Ant1A:
                    inputName = "1A";
                    break;

                case AntennaId.Ant1B:
                    inputName = "1B";
                    break;

                case AntennaId.Ant2A:
                    inputName = "2A";
                    break;
                    
                case AntennaId.Ant2B:
                    inputName = "2B";
                    break;
            }
            return inputName;
        }
    }
}
