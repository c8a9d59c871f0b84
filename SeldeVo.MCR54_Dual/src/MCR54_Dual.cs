/*
 * Exposes a device with a set of receivers as a WDevice that can be reached over its own local
 * connection or over a remote link. A DeviceConnectionMgr owns the local transport. Its open,
 * close and receive events are passed to the main Proc, which gets a Sender when a connection
 * opens and loses it on close. Messages received locally and byte payloads arriving remotely both
 * go to the processor's HandleRxMsg. The stores region writes the processor's current common and
 * per-receiver parameters to XML and hands saved XML back to it. The remote-control region
 * registers the device with the shared remote server and can swap the processor's sender for a
 * remote one.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml.Linq;
using SeldeVo.DataList;
using Norberio.Physical;
using Norberio.RemoteControl;
using Norberio.Transport;

namespace SeldeVo.MCR54_Dual
{
    public class MCR54_Dual : WDevice, IDeviceConnection, IBridgeService, ICompositeChildDevice, IStoreSettingsOnShowDevice, IRemotableDevice
    {
        /// <summary>
        /// Element names for the show-settings XML. Changing a value here changes the tag names
        /// that StoreOnShow writes.
        /// </summary>
        internal class XmlTags
        {
            internal const string DPY_BR = "DpyBr";
            internal const string DPY_LOW_TIMEOUT = "DpyLowTimeout";
            internal const string DPY_OFF_TIMEOUT = "DpyOffTimeout";
            internal const string LED_MODE = "LedMode";
            internal const string PANEL_LOCKED = "PanelLocked";
            internal const string HP_VOL = "HpVol";
            internal const string HP_SIG_SEL = "HpSigSel";
            internal const string HP_RX_SEL = "HpRxSel";
            internal const string CAMERA_SIGNALLING_AUDIO = "CameraSignallingAudio";
            internal const string CAMERA_SIGNALLING_TX_BATT_LOW = "CameraSignallingTxBattLow";
            internal const string CAL_TONE_FREQ = "CalToneFreq";
            internal const string LOCAL_SCAN_MODE = "LocalScanMode";
            internal const string CAL_TONE_LEVEL = "CalToneLevel";
            internal const string SONY2_OUT_ATT = "Sony2OutAtt";
            internal const string SONY_OUT_ATT = "SonyOutAtt";
            internal const string BASE1_SEL = "Base1Sel";
            internal const string BASE2_SEL = "Base2Sel";
            internal const string TOP_SEL = "TopSel";
            internal const string RECEIVERS = "Receivers";
            internal const string RECEIVER = "Receiver";
            internal const string RX_NAME = "RxName";
            internal const string PWR_ON = "PwrOn";
            internal const string GROUP = "Group";
            internal const string CHANNEL = "Channel";
            internal const string SQ_INDEX = "SqIndex";
            internal const string TSQ_SEL = "TsqSel";
            internal const string NOISE_SQ = "NoiseSq";
            internal const string SQ_ON_DELAY = "SqOnDelay";
            internal const string TSQ_ON_DELAY = "TsqOnDelay";
            internal const string RX_BAND = "RxBand";
            internal const string COMPANDER = "Compander";
            internal const string TX_BATTERY_MONITOR = "TxBatteryMonitor";
            internal const string DIVERSITY_MODE = "DiversityMode";
            internal const string LINE_AN_GAIN = "LineAnGain";
            internal const string LINE_DIG_GAIN = "LineDigGain";
            internal const string SIG_PHASE = "SigPhase";
            internal const string RSSI_DETECTOR = "RssiDetector";
            internal const string ADV_TSQ = "AdvTsq";
            internal const string SQ_MODE = "SqMode";
            internal const string TOP_LEVEL = "TopLevel";
            internal const string PTT = "Ptt";
            internal const string PTT_BASE = "PttBase";
            internal const string PTT_TOP = "PttTop";
        }

        /// <summary>
        /// Created once in the constructor and never replaced. Every connection member below
        /// delegates to it.
        /// </summary>
        private DeviceConnectionMgr _devConnMgr;
        public event EventHandler ConnectionOpened;
        public event EventHandler ConnectionClosed;

        /// <summary>
        /// Holds a single parent product id and is initialised inline, so it is never null unless
        /// reassigned through the private setter.
        /// </summary>
        public IReadOnlyCollection<UInt16> ParentPid { get; private set; } = new List<UInt16>() { 0x100E };

        public MCR54_Dual()
        {
            // The open, close and receive handlers are attached here in the constructor, so they
            // are in place before any Connect call can be made.
            _devConnMgr = new DeviceConnectionMgr(this, -1);
            _devConnMgr.ConnectionOpened += new EventHandler(OnConnectionOpened);
            _devConnMgr.ConnectionClosed += new EventHandler(OnConnectionClosed);
            _devConnMgr.RxMsg += new Norberio.Protocol.Msg.EventHandler(OnRxMsg);

            // _mainProc must be assigned before InitMainProcessor runs and before it is added to
            // ListChMemProc, because both use the field. The Proc cast is needed to reach
            // BrowseCompleted.
            _mainProc = new Proc(this);
            ((Proc)_mainProc).BrowseCompleted += new EventHandler(OnProcessorBrowseCompleted);
            base.InitMainProcessor();
            base.ListChMemProc.Add((IChMemMgr)_mainProc);

            _family = WDevice.Family.Intelligent;
            MinimumFwVersion = Version.CreateFromString("v1.7-rc2", false);
        }

        private void OnConnectionOpened(object sender, EventArgs e)
        {
            // Each open wraps the manager's current transport in a new Sender, so the processor
            // always sends through the live connection. This requires the transport to implement
            // ISender.
            _mainProc.Sender = new Norberio.Transport.Sender((ISender)_devConnMgr.Transport);
            if (ConnectionOpened != null)
            {
                ConnectionOpened(sender, e);
            }
        }

        private void OnConnectionClosed(object sender, EventArgs e)
        {
            // With no sender the processor has no link to send through until the next open.
            // RemoteConnectionClosed also relies on this handler.
            _mainProc.Sender = null;
            if (ConnectionClosed != null)
            {
                ConnectionClosed(sender, e);
            }
        }

        /// <summary>
        /// Every received message is passed to the processor unchanged. The device does no
        /// filtering of its own.
        /// </summary>
        protected void OnRxMsg(object sender, Norberio.Protocol.Msg.MsgEventArgs e)
        {
            _mainProc.HandleRxMsg(e.Message);
        }

        private void OnProcessorBrowseCompleted(object sender, EventArgs e)
        {
            // Relays the processor's browse completion to the base class, which handles the
            // follow-up.
            base.OnBrowseCompleted();
        }

        /// <summary>
        /// Handlers are stored on the connection manager, not on this object, so subscribers
        /// receive the manager's timeout events directly.
        /// </summary>
        public event Norberio.Protocol.Msg.EventHandler Timeout
        {
            add
            {
                _devConnMgr.CommunicationTimeout += value;
            }
            remove
            {
                _devConnMgr.CommunicationTimeout -= value;
            }
        }

        public override bool IsPortOpened
        {
            get
            {
                // A remote proxy has no local port. It reports the state of its slave-manager link
                // instead, which RemoteConnectionOpened and RemoteConnectionClosed maintain.
                if (base.IsRemoteDeviceProxy)
                    return base.IsConnectedThroughSlaveManager;
                return _devConnMgr.IsPortOpened;
            }
        }

        public bool Connect(ConnectionData connData)
        {
            return _devConnMgr.Connect(connData);
        }

        public bool Reconnect()
        {
            return _devConnMgr.Reconnect();
        }

        /// <summary>
        /// If the base class reports the communication as opened, closing goes through its
        /// CloseCommunication. Otherwise the manager is disconnected directly.
        /// </summary>
        public void Disconnect()
        {
            if (base.IsOpened)
                base.CloseCommunication();
            else
                _devConnMgr.Disconnect();
        }

        public void FlushConnection()
        {
            _devConnMgr.FlushConnection();
        }

        public void OpenCommunicationLog(string path)
        {
            _devConnMgr.OpenCommunicationLog(path);
        }

        public void CloseCommunicationLog()
        {
            _devConnMgr.CloseCommunicationLog();
        }

        public ConnectionData ConnectionData
        {
            get
            {
                return _devConnMgr.ConnectionData;
            }
            set
            {
                _devConnMgr.ConnectionData = value;
            }
        }

        public DeviceConnectionMgr DevConnMgr
        {
            get { return _devConnMgr; }
        }

        public int CommunicationTimeout
        {
            // Both this property and MaxTries read and write through the manager's current
            // Transport each time, so values apply to whichever transport is active.
            get { return _devConnMgr.Transport.RespTimeout; }
            set { _devConnMgr.Transport.RespTimeout = value; }
        }

        public int MaxTries
        {
            get { return _devConnMgr.Transport.MaxTries; }
            set { _devConnMgr.Transport.MaxTries = value; }
        }

        public ITransport Transport
        {
            get { return _devConnMgr.Transport; }
        }

        public WDevice RemoteDevice { get; set; }

        private bool _isRemoteDiscoveryEnabled;
        public bool IsRemoteDiscoveryEnabled
        {
            get
            {
                return _isRemoteDiscoveryEnabled;
            }
            set
            {
                // The flag can only become true while bridge mode is supported. Clearing
                // IsBridgeModeSupported afterwards does not reset a value that is already true.
                if (IsBridgeModeSupported)
                    _isRemoteDiscoveryEnabled = value;
                else
                    _isRemoteDiscoveryEnabled = false;
            }
        }


        public BridgeEnableMode BridgeEnableMode { get; internal set; }

        public bool IsBridgeModeSupported { get; internal set; }

        public Version MinimumFwVersion { get; internal set; }

        /// <summary>
        /// Forwards to the processor, which builds and sends the bridge-enable command.
        /// </summary>
        public void SendCmd_WriteBridgeEnable(BridgeEnableMode mode)
        {
            ((Proc)_mainProc).SendCmd_WriteBridgeEnable(mode);
        }

        /// <summary>
        /// Bypasses the processor and queues the message straight on the local communication
        /// manager at the given priority.
        /// </summary>
        internal void SendRawMessage(Norberio.Protocol.Msg msg, CommMgr.TxPriorityLevel priority)
        {
            _devConnMgr.CommMgr.SendMsg(msg, priority);
        }

        public bool RemoteDeviceDisconnectRequired { get; set; }
        public bool RemoteDeviceConnected { get; set; }

        public override bool FwCanBeUpdated
        {
            get
            {
                // A USB connection, or no connection data at all, falls through to the final
                // return and reports the firmware as updatable; any other logical port is gated
                // on the bootloader.
                if (_devConnMgr.ConnectionData != null && _devConnMgr.ConnectionData.LogicalPort != ConnectionData.LogicPort.SiUSB)
                {
                    // An unknown bootloader version off USB refuses the update without setting
                    // FwCantUpdateMessage, so any earlier message is left as it was.
                    if (BootloaderVer != null)
                    {
                        // For example, a bootloader at v1.1 on a non-USB port sets the message and
                        // returns false, while v1.2.0 or later returns true.
                        if (BootloaderVer >= Version.CreateFromString("v1.2.0-rc0", true))
                            return true;
                        else
                        {
                            FwCantUpdateMessage = "Required bootloader v1.2 or USB connection.";
                            return false;
                        }
                    }
                    return false;
                }
                return true;
            }
        }

        #region Composite child

        public string CompositeChildDeviceID { get; set; }

        public ICompositeParentDevice ParentDevice { get; set; }

        public int PortNumber { get; set; }

        /// <summary>
        /// The port's offset from the parent's first port. For example, PortNumber 5 with
        /// FirstPortNumber 4 gives index 1. Without a parent the index equals PortNumber.
        /// </summary>
        public int PortIndex { get { return PortNumber - (ParentDevice != null ? ParentDevice.FirstPortNumber : 0); } }

        #endregion

        #region Stores

        /// <summary>
        /// Reads each value from the processor's Parameters at call time. Common settings are
        /// written first as integers, then a Receivers element is added. Assumes MainProcessor is a
        /// Proc.
        /// </summary>
        public void StoreOnShow(XElement root)
        {
            var proc = MainProcessor as Proc;

            root.Add(new XElement(XmlTags.DPY_BR, proc.Parameters[DataId.UserBasic.Common.DPY_BR].GetIntValue()));
            root.Add(new XElement(XmlTags.DPY_LOW_TIMEOUT, proc.Parameters[DataId.UserBasic.Common.DPY_LOW_TIMEOUT].GetIntValue()));
            root.Add(new XElement(XmlTags.DPY_OFF_TIMEOUT, proc.Parameters[DataId.UserBasic.Common.DPY_OFF_TIMEOUT].GetIntValue()));
            root.Add(new XElement(XmlTags.LED_MODE, proc.Parameters[DataId.UserBasic.Common.LED_MODE].GetIntValue()));
            root.Add(new XElement(XmlTags.PANEL_LOCKED, proc.Parameters[DataId.UserBasic.Common.PANEL_LOCKED].GetIntValue()));
            root.Add(new XElement(XmlTags.HP_VOL, proc.Parameters[DataId.UserBasic.Common.HP_VOL].GetIntValue()));
            root.Add(new XElement(XmlTags.HP_SIG_SEL, proc.Parameters[DataId.UserBasic.Common.HP_SIG_SEL].GetIntValue()));
            root.Add(new XElement(XmlTags.HP_RX_SEL, proc.Parameters[DataId.UserBasic.Common.HP_RX_SEL].GetIntValue()));
            root.Add(new XElement(XmlTags.CAMERA_SIGNALLING_AUDIO, proc.Parameters[DataId.UserBasic.Common.CAMERA_SIGNALLING_AUDIO].GetIntValue()));
            root.Add(new XElement(XmlTags.CAMERA_SIGNALLING_TX_BATT_LOW, proc.Parameters[DataId.UserBasic.Common.CAMERA_SIGNALLING_TX_BATT_LOW].GetIntValue()));
            root.Add(new XElement(XmlTags.CAL_TONE_FREQ, proc.Parameters[DataId.UserBasic.Common.CAL_TONE_FREQ].GetIntValue()));
            root.Add(new XElement(XmlTags.LOCAL_SCAN_MODE, proc.Parameters[DataId.UserBasic.Common.LOCAL_SCAN_MODE].GetIntValue()));
            root.Add(new XElement(XmlTags.CAL_TONE_LEVEL, proc.Parameters[DataId.UserBasic.Common.CAL_TONE_LEVEL].GetIntValue()));
            root.Add(new XElement(XmlTags.SONY2_OUT_ATT, proc.Parameters[DataId.UserBasic.Common.SONY2_OUT_ATT].GetIntValue()));
            root.Add(new XElement(XmlTags.SONY_OUT_ATT, proc.Parameters[DataId.UserBasic.Common.SONY_OUT_ATT].GetIntValue()));
            root.Add(new XElement(XmlTags.BASE1_SEL, proc.Parameters[DataId.UserBasic.Common.BASE1_SEL].GetIntValue()));
            root.Add(new XElement(XmlTags.TOP_SEL, proc.Parameters[DataId.UserBasic.Common.TOP_SEL].GetIntValue()));

            // One Receiver child is added per entry, in the order proc.Receivers enumerates them.
            // The name is written as a string and the rest as integers. An empty collection still
            // adds an empty Receivers element.
            var xReceivers = new XElement(XmlTags.RECEIVERS);
            foreach (var rx in proc.Receivers)
            {
                var xRx = new XElement(XmlTags.RECEIVER);
                xRx.Add(new XElement(XmlTags.RX_NAME, rx.Parameters[DataId.UserBasic.Channeled.RX_NAME].GetStringValue()));
                xRx.Add(new XElement(XmlTags.PWR_ON, rx.Parameters[DataId.UserBasic.Channeled.PWR_ON].GetIntValue()));
                xRx.Add(new XElement(XmlTags.GROUP, rx.Parameters[DataId.UserBasic.Channeled.GROUP].GetIntValue()));
                xRx.Add(new XElement(XmlTags.CHANNEL, rx.Parameters[DataId.UserBasic.Channeled.CHANNEL].GetIntValue()));
                xRx.Add(new XElement(XmlTags.SQ_INDEX, rx.Parameters[DataId.UserBasic.Channeled.SQ_INDEX].GetIntValue()));
                xRx.Add(new XElement(XmlTags.TSQ_SEL, rx.Parameters[DataId.UserBasic.Channeled.TSQ_SEL].GetIntValue()));
                xRx.Add(new XElement(XmlTags.NOISE_SQ, rx.Parameters[DataId.UserBasic.Channeled.NOISE_SQ].GetIntValue()));
                xRx.Add(new XElement(XmlTags.SQ_ON_DELAY, rx.Parameters[DataId.UserBasic.Channeled.SQ_ON_DELAY].GetIntValue()));
                xRx.Add(new XElement(XmlTags.TSQ_ON_DELAY, rx.Parameters[DataId.UserBasic.Channeled.TSQ_ON_DELAY].GetIntValue()));
                xRx.Add(new XElement(XmlTags.RX_BAND, rx.Parameters[DataId.UserBasic.Channeled.RX_BAND].GetIntValue()));
                xRx.Add(new XElement(XmlTags.COMPANDER, rx.Parameters[DataId.UserBasic.Channeled.COMPANDER].GetIntValue()));
                xRx.Add(new XElement(XmlTags.TX_BATTERY_MONITOR, rx.Parameters[DataId.UserBasic.Channeled.TX_BATTERY_MONITOR].GetIntValue()));
                xRx.Add(new XElement(XmlTags.DIVERSITY_MODE, rx.Parameters[DataId.UserBasic.Channeled.DIVERSITY_MODE].GetIntValue()));
                xReceivers.Add(xRx);
            }
            root.Add(xReceivers);
        }

        /// <summary>
        /// No parsing happens here. The whole root element is handed to the processor through
        /// ShowSettings.
        /// </summary>
        public void ReloadSettingsFromStore(XElement root)
        {
            (MainProcessor as Proc).ShowSettings = root;
        }

        #endregion

        #region Remote control

        public string MasterZigbeeEui64 { get; set; }

        private MasterControlAllowedMode _masterControlMode;
        public MasterControlAllowedMode MasterControlMode
        {
            get
            {
                return _masterControlMode;
            }
            set
            {
                // Only an actual change registers or unregisters the device and raises
                // PropertyChanged. Assigning the same mode again does nothing.
                if (_masterControlMode != value)
                {
                    _masterControlMode = value;

                    // Any mode other than None registers the device with the shared remote
                    // server; switching to None unregisters it.
                    if (_masterControlMode != MasterControlAllowedMode.None)
                    {
                        // Passes the new mode, so the server is told which kind of master control
                        // is allowed.
                        RemoteServer.Instance.LocalDeviceConnected(this, MasterControlMode);
                    }
                    else
                    {
                        RemoteServer.Instance.LocalDeviceDisconnected(this, false);
                    }
                    OnPropertyChanged("MasterControlMode");
                }
            }
        }

        /// <summary>
        /// Setting a different mode also updates ControlledBySlaveManager and raises
        /// PropertyChanged. Assigning the same mode changes nothing.
        /// </summary>
        private SlaveControlMode _slaveControlMode;
        public SlaveControlMode SlaveControlMode
        {
            get
            {
                return _slaveControlMode;
            }
            set
            {
                if (_slaveControlMode != value)
                {
                    _slaveControlMode = value;
                    // ControlledBySlaveManager has a private setter and changes only here; it
                    // stays true for every mode except None.
                    ControlledBySlaveManager = _slaveControlMode != SlaveControlMode.None;
                    OnPropertyChanged("SlaveControlMode");
                }
            }
        }
        public bool RemoteControlled { get; set; }

        /// <summary>
        /// Written only by the SlaveControlMode setter.
        /// </summary>
        public bool ControlledBySlaveManager { get; private set; }

        /// <summary>
        /// Parses the whole buffer as a NETv2.1 message and feeds it to the same handler as locally
        /// received messages.
        /// </summary>
        public void RemoteDataRecevied(byte[] data)
        {
            var msg = new Norberio.Protocol.NETv21Msg(data, data.Length);
            if (msg != null)
            {
                _mainProc.HandleRxMsg(msg);
            }
        }

        public void RemoteConnectionOpened(Norberio.Transport.Sender sender)
        {
            // Data from the remote link is NETv2.1 framed, so the sender's protocol is set before
            // the processor starts sending through it.
            sender.AppProtocol = ConnectionData.ApplicationProtocol.NETv21;
            _mainProc.Sender = sender;

            // While this flag is set, IsPortOpened on a remote proxy reports true.
            IsConnectedThroughSlaveManager = true;

            if (ConnectionOpened != null)
            {
                // Raised with this device as sender, whereas a local open forwards the connection
                // manager's sender.
                ConnectionOpened(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Clears the remote flag first, then reuses the local close handler, so the processor's
        /// sender is cleared and ConnectionClosed is raised.
        /// </summary>
        public void RemoteConnectionClosed()
        {
            IsConnectedThroughSlaveManager = false;

            OnConnectionClosed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Commands are dropped without error when the local port is not open.
        /// </summary>
        public void SendCommand(byte[] data, CommMgr.TxPriorityLevel priority)
        {
            if (_devConnMgr.IsPortOpened)
            {
                // The raw bytes are wrapped as a NETv2.1 packet before being queued on the
                // local connection.
                _devConnMgr.CommMgr.SendMsg((Norberio.Protocol.Msg)Norberio.Protocol.NETv2Pkt.Encode(data, Norberio.Protocol.ProtocolType.NETv21), priority);
            }
        }

        public IPAddress MasterManagerIp { get; set; }

        /// <summary>
        /// Initialised to an empty string, so the getter returns null only if null is assigned.
        /// </summary>
        private string _slaveInputPassword = "";
        public string SlaveInputPassword
        {
            get
            {
                return _slaveInputPassword;
            }
            set
            {
                _slaveInputPassword = value;
            }
        }
        #endregion
    }
}
