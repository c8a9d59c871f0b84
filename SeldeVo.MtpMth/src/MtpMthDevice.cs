/*
 * Wraps a device connection manager and a main processor into one device object. The constructor
 * wires the manager's open, close and received-message events to handlers: on open the processor
 * gets a sender, on close the sender is cleared, and every incoming message is passed to the
 * processor. A derived class supplies the processor through InitProcessor. Connection, logging,
 * timeout and retry members forward to the manager or its transport. The settings part writes the
 * processor's configuration, user settings and presets to XML. On load it parses and range-checks
 * every value into one dictionary before any write command goes to the device.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using Norberio.Common;
using Brarolio.Core.Data;
using Norberio.Transport;
using static Norberio.Protocol.Msg;
using Norberio.Physical;
using SeldeVo.MtpMth.Data;
using EventHandler = System.EventHandler;

namespace SeldeVo.MtpMth
{
    using BatteryType = SeldeVo.MtpMth.Data.BatteryType;
    using LedMode = SeldeVo.MtpMth.Data.LedMode;

    /// <summary>
    /// MTP device
    /// </summary>
    public abstract class MtpMthDevice : WDevice, IDeviceConnection, IDeviceVirtualConnection, ISettingsDevice
    {
        /// <summary>
        /// Device connection manager
        /// </summary>
        private DeviceConnectionMgr _devConnMgr;

        /// <summary>
        /// Device password
        /// </summary>
        public string Password;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="psw">Device password</param>
        public MtpMthDevice(string psw)
        {
            // Only this one manager instance is ever used. Every connection call, the transport
            // properties and the Timeout event go through it, so replacing it would detach all of
            // them.
            _devConnMgr = new DeviceConnectionMgr(this, 30);
            // ConnectionOpened and ConnectionClosed are re-raised to this class's own subscribers
            // after the processor is updated. RxMsg is routed into the main processor.
            _devConnMgr.ConnectionOpened += new EventHandler(OnConnectionOpened);
            _devConnMgr.ConnectionClosed += new EventHandler(OnConnectionClosed);
            _devConnMgr.RxMsg += new Norberio.Protocol.Msg.EventHandler(OnRxMsg);
            // The password is kept here and copied into the connection data on every Connect call.
            _family = Family.MTP_RV;
            Password = psw;
        }

        /// <summary>
        /// Initializes main processor
        /// </summary>
        protected void InitProcessor(Proc proc)
        {
            // The handlers wired in the constructor dereference _mainProc. This is where this
            // class sets it, so a derived class must call this before a connection opens or a
            // message arrives.
            _mainProc = proc;
            // When the processor finishes browsing, OnMainProcBrowseCompleted calls
            // OnBrowseCompleted.
            _mainProc.BrowseCompleted += new EventHandler(OnMainProcBrowseCompleted);
            InitMainProcessor();
            // The processor is also registered in ListChMemProc alongside any other channel-memory
            // processors held there.
            ListChMemProc.Add(_mainProc);
        }

        // Connection opened event handler
        private void OnConnectionOpened(object sender, EventArgs e) 
        {
            // A new Sender is built over the manager's transport on every open, so the processor
            // always sends through the transport of the current connection.
            _mainProc.Sender = new Norberio.Transport.Sender(_devConnMgr.Transport);
            // The manager's sender and event args are passed on unchanged, after the processor
            // already has its sender.
            if (ConnectionOpened != null)
                ConnectionOpened(sender, e);
        }

        // Connection closed event handler
        private void OnConnectionClosed(object sender, EventArgs e) 
        {
            // Clearing the sender on close means the processor keeps no reference to the closed
            // transport until the next open sets a fresh one.
            _mainProc.Sender = null;
            if (ConnectionClosed != null)
                ConnectionClosed(sender, e);
        }

        /// <summary>
        /// Protocol message receipts event handler
        /// </summary>
        protected void OnRxMsg(object sender, MsgEventArgs e)
        {            
            // Every message the manager receives goes to the main processor without filtering or
            // decoding here.
            _mainProc.HandleRxMsg(e.Message);
        }

        /// <summary>
        /// Browse complete event handler
        /// </summary>
        protected void OnMainProcBrowseCompleted(object sender, EventArgs e)
        {
            // Forwards the processor's browse completion to the inherited OnBrowseCompleted with
            // no arguments.
            this.OnBrowseCompleted();            
        }

        /// <summary>
        /// Bootloader FW version
        /// </summary>
        public override Version BootloaderVer { get { return ((Proc)_mainProc).BootloaderVersion; } }


        #region IDeviceConnection Members

        /// <summary>
        /// 'Connection opened' event
        /// </summary>
        public event EventHandler ConnectionOpened;

        /// <summary>
        /// 'Connection closed' event
        /// </summary>
        public event EventHandler ConnectionClosed;

        /// <summary>
        /// 'Communication timeout' event
        /// </summary>
        public event Norberio.Protocol.Msg.EventHandler Timeout
        {
            // Subscribers are added to and removed from the manager's CommunicationTimeout event
            // directly; this class stores no handler of its own for Timeout.
            add{_devConnMgr.CommunicationTimeout += value;}
            remove{_devConnMgr.CommunicationTimeout -= value;}
        }

        /// <summary>
        /// 'Connection port is opened' flag
        /// </summary>
        public override bool IsPortOpened
        {
            get 
            {
                // When a bridge device is set, the port state is that of the bridge rather than of
                // this device's own manager.
                if (BridgeDevice != null)
                    return BridgeDevice.IsPortOpened;
                else
                    return _devConnMgr.IsPortOpened; 
            }
        }

        /// <summary>
        /// Connects device
        /// </summary>
        public bool Connect(ConnectionData connData)
        {
            // The caller's ConnectionData object is modified: its Psw is overwritten with this
            // device's Password before the manager connects.
            connData.Psw = Password;
            return _devConnMgr.Connect(connData);
        }

        /// <summary>
        /// Reconnects device
        /// </summary>
        public bool Reconnect()
        {
            return _devConnMgr.Reconnect();
        }

        /// <summary>
        /// Disconnects device
        /// </summary>
        public void Disconnect()
        {
            // An opened device goes through CloseCommunication. Otherwise the manager is told to
            // disconnect directly.
            if (IsOpened)
                CloseCommunication();
            else 
                _devConnMgr.Disconnect();
        }

        /// <summary>
        /// Flushes connection 
        /// </summary>
        public void FlushConnection()
        {
            _devConnMgr.FlushConnection();
        }

        /// <summary>
        /// Opens communication log
        /// </summary>
        public void OpenCommunicationLog(string path)
        {
            // The log file at path is opened by the manager, which owns the transport whose
            // traffic it records.
            _devConnMgr.OpenCommunicationLog(path);
        }

        /// <summary>
        /// Closes communication log
        /// </summary>
        public void CloseCommunicationLog()
        {
            _devConnMgr.CloseCommunicationLog();
        }

        /// <summary>
        /// Connection data
        /// </summary>
        public ConnectionData ConnectionData { get { return _devConnMgr.ConnectionData; } set { _devConnMgr.ConnectionData = value; } }
        #endregion

        /// <summary>
        /// DeviceConnectionMgr
        /// </summary>
        public DeviceConnectionMgr DevConnMgr { get { return _devConnMgr; } } 

        /// <summary>
        /// Response time out [ms]
        /// </summary>
        public int CommunicationTimeout { get { return _devConnMgr.Transport.RespTimeout; } set { _devConnMgr.Transport.RespTimeout = value; } }

        /// <summary>
        /// Maximal number of command sending before unsuccessful termination
        /// </summary>
        public int MaxTries { get { return _devConnMgr.Transport.MaxTries; } set { _devConnMgr.Transport.MaxTries = value; } }

        /// <summary>
        /// Transport
        /// </summary>
        public Norberio.Transport.ITransport Transport { get { return _devConnMgr.Transport; } }

        #region IDeviceVirtualConnection

        /// <summary>
        /// Connects device to communication manager directly
        /// </summary>
        public bool VirtualConnect(ConnectionData connData, Norberio.Physical.CommMgr commMgr)
        {
            // Hands the given communication manager to the connection manager together with the
            // connection data. The result is whatever the manager reports.
            return _devConnMgr.VirtualConnect(connData, commMgr);
        }

        /// <summary>
        /// Device that communicates as bridge
        /// </summary>
        public WDevice BridgeDevice 
        { 
            // Plain auto-property. When non-null, IsPortOpened reports this device's port state
            // instead.
            get; 
            set; 
        }
        #endregion

        #region ISettingsDevice

        /// <summary>
        /// 'Settings are written to device' event
        /// </summary>
        public event EventHandler SettingsWriteCompleted;

        /// <summary>
        /// Fires 'Settings are written to device' event
        /// </summary>
        internal void FireSettingsWriteCompletedEvent()
        {
            // Raised with this device as sender. Being internal, only code in the same assembly
            // can fire it.
            if (SettingsWriteCompleted != null)
                SettingsWriteCompleted(this, EventArgs.Empty);
        }

        /// <summary>
        /// Saves device settings to a file
        /// </summary>
        /// <param name="fname">Settings file</param>
        public void SaveDeviceSettings(string fname)
        {
            // Delegates to the inherited SaveSettings.
            SaveSettings(fname);
        }

        /// <summary>
        /// Loads device settings from a file
        /// </summary>
        /// <param name="fname">Settings file</param>
        public void LoadDeviceSettings(string fname)
        {
            // Delegates to the inherited LoadSettings.
            LoadSettings(fname);
        }

        /// <summary>
        /// Written as the Version attribute on the settings root element.
        /// </summary>
        private const string LOCAL_SETTINGS_VER = "1.0";
        
        /// <summary>
        /// Saves device specialized settings to a file
        /// </summary>
        protected override void SaveSpecializedSettings(XElement root) 
        {
            // The root gets the Version attribute, then Configuration, UserSettings and, for an
            // AdvProc only, Presets. The loaders look these up by element name.
            root.Add(new XAttribute("Version", LOCAL_SETTINGS_VER));
            SaveSettingsConfig(root);
            SaveSettingsUser(root);
            SaveSettingsPresets(root);
        }

        private void SaveSettingsConfig(XElement root)
        {
            // MainProcessor is assumed to be a Proc here, because p is dereferenced without a
            // check.
            Proc p = MainProcessor as Proc;

            XElement cfg = new XElement("Configuration");
            root.Add(cfg);

            // Channel memory
            XElement ele = new XElement("ChannelMemory");
            cfg.Add(ele);
            // Channel memory dimensions are stored as attributes of ChannelMemory.
            ele.Add(new XAttribute("Groups", p.ChMem.GroupsNum));
            ele.Add(new XAttribute("Channels", p.ChMem.ChannelsNum));

            // RF
            ele = new XElement("Range");
            cfg.Add(ele);
            // Frequencies are stored multiplied by one million, so a FreqMinMHz of 470 is written
            // as 470000000.
            ele.Add(new XAttribute("Min", p.Range.FreqMinMHz * 1000000));
            ele.Add(new XAttribute("Max", p.Range.FreqMaxMHz * 1000000));
            // The raw PllStep value is written without conversion.
            ele.Add(new XAttribute("Step", p.PllStep.Value));
        }

        private void SaveSettingsUser(XElement root)
        {
            Proc mproc = MainProcessor as Proc;
            // May be null for a device whose processor is not an AdvProc; the lock and hidden
            // lines below are then skipped.
            AdvProc aproc = MainProcessor as AdvProc;
            XElement ele;

            XElement user = new XElement("UserSettings");
            root.Add(user);

            // Device
            user.Add(new XAttribute("ReceiverName", mproc.ReceiverName));
            // The transmitter name is read from the processor's Transmitter, not from the
            // processor itself.
            user.Add(new XAttribute("TransmitterName", mproc.Transmitter.Name));

            // RF
            ele = new XElement("RF");
            user.Add(ele);
            XElement ele1 = new XElement("TunedChannel");
            ele.Add(ele1);
            // Only the first tunable channel's tuned group and channel are saved.
            ele1.Add(new XAttribute("Group", mproc.TunableChannels[0].TunedChannel.Group));
            ele1.Add(new XAttribute("Channel", mproc.TunableChannels[0].TunedChannel.Channel));
            ele1 = new XElement("Power");
            ele.Add(ele1);
            ele1.Add(new XAttribute("Index", mproc.PowerTableIndex.Value));

            // Audio
            ele = new XElement("Audio");
            user.Add(ele);
            // Enum values are written as integers and booleans as 1 or 0. LoadSettingsUser accepts
            // exactly 0 and 1 for the boolean fields.
            ele.Add(new XElement("Modulation", (int)mproc.AudioSettings.ModulationBandwidth));
            ele.Add(new XElement("IsCompanderC", mproc.AudioSettings.IsCompanderEncJnc ? 1 : 0));
            ele.Add(new XElement("HPF", mproc.AudioSettings.HpFilter));
            ele.Add(new XElement("LPF", (int)mproc.AudioSettings.LowPassFilter));
            ele.Add(new XElement("Gain", mproc.AudioSettings.Gain));
            ele.Add(new XElement("IsInputLevelShown", mproc.AudioSettings.IsInputLevelShowed ? 1 : 0));
            // Limiter and mic-mode elements appear only when the processor supports them.
            // LoadSettingsUser reads them under the same two flags.
            if (mproc.IsLimiterSupported)
                ele.Add(new XElement("LimiterOn", mproc.AudioSettings.IsLimiterActive ? 1 : 0));
            if (mproc.IsMicModeSupported)
                ele.Add(new XElement("MicMode", (int)mproc.MicSettings.Mode));
            ele.Add(new XElement("PhaseInverted", mproc.MicSettings.IsPhaseInverted ? 1 : 0));
            ele.Add(new XElement("Ptt", (int)mproc.MicSettings.PttMode));

            // Settings
            ele = new XElement("Settings");
            user.Add(ele);
            // Battery type and battery data mode are written as integers and cast back to their
            // enums in SendPresetDataToDevice.
            ele.Add(new XElement("BatteryType", (int)mproc.Battery.Type));
            ele.Add(new XElement("BatteryData", (int)mproc.BatteryData.Value));
            ele.Add(new XElement("LedMode", mproc.LedSettings.Mode));
            ele.Add(new XElement("LedLight", mproc.LedSettings.Intensity));

            // Locks
            if (aproc != null)
            {
                ele = new XElement("Lock");
                user.Add(ele);
                // In user settings the lock and hidden flags are attributes named Base and Ext.
                // Preset locks use child elements instead, and each loader reads the matching
                // form.
                ele.Add(new XAttribute("Base", aproc.MenuLocked.BaseFlags));
                ele.Add(new XAttribute("Ext", aproc.MenuLocked.ExtendedFlags));

                ele = new XElement("Hidden");
                user.Add(ele);
                ele.Add(new XAttribute("Base", aproc.MenuHidden.BaseFlags));
                ele.Add(new XAttribute("Ext", aproc.MenuHidden.ExtendedFlags));
            }
        }

        private void SaveSettingsPresets(XElement root)
        {
            XElement ele;

            // The Presets section is written only for an AdvProc, so a plain Proc's file has no
            // Presets element.
            if (_mainProc is AdvProc)
            {
                Proc p = _mainProc as Proc;
                AdvProc advp = _mainProc as AdvProc;

                ele = new XElement("Presets");
                root.Add(ele);
                // Loaded is written as an attribute of Presets and is sent back last on load,
                // through SendCmd_WriteLoadPreset.
                ele.Add(new XAttribute("Loaded", advp.Presets.Loaded));
                for (int i = 0; i < advp.Presets.Data.Count; i++)
                {
                    XElement preset = new XElement("Preset");
                    // ID is the preset's position in the device list. LoadSettingsPresets throws
                    // if a Preset element's ID differs from its position in the file.
                    preset.Add(new XAttribute("ID", i));
                    preset.Add(new XAttribute("Name", advp.Presets.Data[i].Name));

                    XElement ele1 = new XElement("RF");
                    preset.Add(ele1);
                    // Each preset value is read through GetValue with its DataId, and
                    // LoadSettingsPresets writes it back with SetValue under the same DataId.
                    ele1.Add(new XElement("TunedGroup", advp.Presets.Data[i].GetValue(PresetData.DataId.Group)));
                    ele1.Add(new XElement("TunedChannel", advp.Presets.Data[i].GetValue(PresetData.DataId.Channel)));
                    ele1.Add(new XElement("PowerIndex", advp.Presets.Data[i].GetValue(PresetData.DataId.RfPower)));

                    // Audio
                    ele1 = new XElement("Audio");
                    preset.Add(ele1);
                    ele1.Add(new XElement("Modulation", advp.Presets.Data[i].GetValue(PresetData.DataId.Mod)));
                    ele1.Add(new XElement("IsCompanderC", advp.Presets.Data[i].GetValue(PresetData.DataId.Compander)));
                    ele1.Add(new XElement("HPF", advp.Presets.Data[i].GetValue(PresetData.DataId.Hpf)));
                    ele1.Add(new XElement("LPF", advp.Presets.Data[i].GetValue(PresetData.DataId.Lpf)));
                    ele1.Add(new XElement("Gain", advp.Presets.Data[i].GetValue(PresetData.DataId.Gain)));
                    // The limiter and mic-mode flags come from the processor, so they apply to
                    // every preset alike.
                    if (p.IsLimiterSupported)
                        ele1.Add(new XElement("LimiterOn", advp.Presets.Data[i].GetValue(PresetData.DataId.Limiter)));
                    if (p.IsMicModeSupported)
                        ele1.Add(new XElement("MicMode", advp.Presets.Data[i].GetValue(PresetData.DataId.MicMode)));
                    ele1.Add(new XElement("PhaseInverted", advp.Presets.Data[i].GetValue(PresetData.DataId.SignalPhase)));
                    ele1.Add(new XElement("Ptt", advp.Presets.Data[i].GetValue(PresetData.DataId.Ptt)));

                    // Settings
                    ele1 = new XElement("Settings");
                    preset.Add(ele1);
                    ele1.Add(new XElement("BatteryType", advp.Presets.Data[i].GetValue(PresetData.DataId.BatteryType)));
                    ele1.Add(new XElement("BatteryData", advp.Presets.Data[i].GetValue(PresetData.DataId.BatteryData)));
                    ele1.Add(new XElement("LedMode", advp.Presets.Data[i].GetValue(PresetData.DataId.LedMode)));
                    ele1.Add(new XElement("LedLight", advp.Presets.Data[i].GetValue(PresetData.DataId.LedIntensity)));

                    // Preset Lock and Set flags are stored as Base and Ext child elements.
                    ele1 = new XElement("Lock");
                    preset.Add(ele1);
                    ele1.Add(new XElement("Base", advp.Presets.Data[i].GetValue(PresetData.DataId.LockBase)));
                    ele1.Add(new XElement("Ext", advp.Presets.Data[i].GetValue(PresetData.DataId.LockExtended)));

                    ele1 = new XElement("Set");
                    preset.Add(ele1);
                    ele1.Add(new XElement("Base", advp.Presets.Data[i].GetValue(PresetData.DataId.SetBase)));
                    ele1.Add(new XElement("Ext", advp.Presets.Data[i].GetValue(PresetData.DataId.SetExtended)));

                    // Each preset is appended to Presets only after all its sections are built.
                    ele.Add(preset);
                }
            }
        }

        /// <summary>
        /// Loads device specialized settings from a file
        /// </summary>
        protected override void LoadSpecializedSettings(XElement root) 
        {
            // One fresh dictionary collects every loaded value, so each key is added once per
            // load. Dictionary.Add would throw on a repeated key.
            Dictionary<string, object> settingsData = new Dictionary<string, object>();

            LoadSettingsConfig(root, settingsData);
            LoadSettingsUser(root, settingsData);
            LoadSettingsPresets(root, settingsData);
            
            // All three loaders run first and CheckParam throws on the first out-of-range value.
            // An invalid file therefore stops the load before any command reaches the device.
            SendPresetDataToDevice(settingsData);
        }

        private void LoadSettingsConfig(XElement root, Dictionary<string, object> settingsData)
        {
        }

        private void LoadSettingsUser(XElement root, Dictionary<string, object> settingsData)
        {
            // pproc is dereferenced throughout, so MainProcessor must be a Proc. aproc is null for
            // a processor that is not an AdvProc.
            Proc pproc = MainProcessor as Proc;
            AdvProc aproc = MainProcessor as AdvProc;
            XElement ele;

            // Settings
            XElement user = XmlParser.GetElement(root, "UserSettings", true);

            // Device
            string recName = "";
            string trsName = "";
            XmlParser.GetAttribute(user, "ReceiverName", ref recName, true);
            // The string keys added here must match those read in SendPresetDataToDevice exactly.
            settingsData.Add("ReceiverName", recName);
            XmlParser.GetAttribute(user, "TransmitterName", ref trsName, true);
            settingsData.Add("TransmitterName", trsName);

            // RF
            XElement rf = XmlParser.GetElement(user, "RF", true);
            XElement tc = XmlParser.GetElement(rf, "TunedChannel", true);
            int grp = -1;
            int ch = -1;
            XmlParser.GetAttribute(tc, "Group", ref grp, true);
            XmlParser.GetAttribute(tc, "Channel", ref ch, true);
            // Both bounds are inclusive, so with GroupsNum of 8 any group from 0 to 8 passes.
            CheckParam(grp, 0, pproc.ChMem.GroupsNum, "Tuning group");
            CheckParam(ch, 0, pproc.ChMem.ChannelsNum, "Tuning channel");
            // The tuned channel object is built with the main processor's endianness.
            SeldeVo.MtpMth.Data.TunedChannel tunedChannel = new SeldeVo.MtpMth.Data.TunedChannel(_mainProc.Endianness);
            tunedChannel.Group = grp;
            tunedChannel.Channel = ch;
            // The same typeof(TunedChannel).ToString() expression is used as the key when
            // SendPresetDataToDevice reads the value back.
            settingsData.Add(typeof(TunedChannel).ToString(), tunedChannel);

            ele = XmlParser.GetElement(rf, "Power", true);
            int pwrIndex = -1;
            XmlParser.GetAttribute(ele, "Index", ref pwrIndex, true);
            // Power index is checked against the AdvProc power table when MainProcessor is an
            // AdvProc.
            if (aproc != null)
                CheckParam(pwrIndex, 0, aproc.PowerTable.Items.Count, "RF power");
            // Without an AdvProc the power index is stored unchecked.
            settingsData.Add("RfPowerIndex", pwrIndex);

            // Audio
            XElement audio = XmlParser.GetElement(user, "Audio", true);
            int mod = -1;
            XmlParser.GetElementValue(audio, "Modulation", ref mod, true);
            // Modulation, like the other boolean-like fields, passes only for 0 or 1; a value of 2
            // throws.
            CheckParam(mod, 0, 1, "Modulation");
            settingsData.Add("Modulation", mod);
            int cmpnd = -1;
            XmlParser.GetElementValue(audio, "IsCompanderC", ref cmpnd, true);
            CheckParam(cmpnd, 0, 1, "Compander");
            settingsData.Add("IsCompanderC", cmpnd);
            int hpf = -1;
            XmlParser.GetElementValue(audio, "HPF", ref hpf, true);
            // The high pass filter table is set only by an AdvProc.
            if (pproc.HP_FILTER_TAB != null)
                CheckParam(hpf, 0, pproc.HP_FILTER_TAB.Length, "High pass filter");
            settingsData.Add("HPF", hpf);

            int lpf = -1;
            // When the low pass filter is not supported, the file's LPF is not read and the fixed
            // value 2 is stored instead. This way SendPresetDataToDevice always finds the key.
            if (pproc.IsLowPassFilterSupported)
            {
                XmlParser.GetElementValue(audio, "LPF", ref lpf, true);
                CheckParam(lpf, 0, pproc.LowPassFilterItems.Count, "Low pass filter");
                settingsData.Add("LPF", lpf);
            }
            else
                settingsData.Add("LPF", 2);

            int gain = -1;
            XmlParser.GetElementValue(audio, "Gain", ref gain, true);
            // Gain must lie between the processor's GAIN_MIN and GAIN_MAX, both inclusive.
            CheckParam(gain, pproc.GAIN_MIN, pproc.GAIN_MAX, "Gain");
            settingsData.Add("Gain", gain);
            int incl = -1;
            XmlParser.GetElementValue(audio, "IsInputLevelShown", ref incl, true);
            CheckParam(incl, 0, 1, "Show input level");
            settingsData.Add("IsInputLevelShown", incl);
            // When the limiter is not supported, 0 is stored, so SendPresetDataToDevice passes
            // false for it.
            if (pproc.IsLimiterSupported)
            {
                int lmt = -1;
                XmlParser.GetElementValue(audio, "LimiterOn", ref lmt, true);
                CheckParam(lmt, 0, 1, "Limiter");
                settingsData.Add("LimiterOn", lmt);
            }
            else
                settingsData.Add("LimiterOn", 0);
            // When mic mode is not supported, 0 is stored and sent as MicMode 0.
            if (pproc.IsMicModeSupported)
            {
                int mmd = -1;
                XmlParser.GetElementValue(audio, "MicMode", ref mmd, true);
                // The upper bound is the MIC_MODES count itself, because CheckParam includes max.
                CheckParam(mmd, 0, Proc.MIC_MODES.Count, "Mic mode");
                settingsData.Add("MicMode", mmd);
            }
            else
                settingsData.Add("MicMode", 0);

            int phi = -1;
            XmlParser.GetElementValue(audio, "PhaseInverted", ref phi, true);
            CheckParam(phi, 0, 1, "Phase inverted");
            settingsData.Add("PhaseInverted", phi);
            int ptt = -1;
            XmlParser.GetElementValue(audio, "Ptt", ref ptt, true);
            // PTT accepts 0 to 3, four values in all.
            CheckParam(ptt, 0, 3, "PTT");
            settingsData.Add("Ptt", ptt);

            // Settings
            XElement stg = XmlParser.GetElement(user, "Settings", true);
            int batType = -1;
            XmlParser.GetElementValue(stg, "BatteryType", ref batType, true);
            // Battery type accepts 0 to 2, and the battery data mode below accepts 0 or 1.
            CheckParam(batType, 0, 2, "Battery type");
            settingsData.Add("BatteryType", batType);
            int batData = -1;
            XmlParser.GetElementValue(stg, "BatteryData", ref batData, true);
            CheckParam(batData, 0, 1, "Battery data");
            settingsData.Add("BatteryData", batData);
            int ledMode = -1;
            XmlParser.GetElementValue(stg, "LedMode", ref ledMode, true);
            CheckParam(ledMode, 0, 2, "Led mode");
            settingsData.Add("LedMode", ledMode);
            int ledLight = -1;
            XmlParser.GetElementValue(stg, "LedLight", ref ledLight, true);
            // LED light accepts 0 to 16 inclusive, seventeen values.
            CheckParam(ledLight, 0, 16, "Led light");
            settingsData.Add("LedLight", ledLight);

            // Locks
            if (aproc != null)
            {
                // Lock and hidden flags are read only for an AdvProc and are stored without any
                // range check.
                XElement lck = XmlParser.GetElement(user, "Lock", true);
                int lockBase = -1;
                XmlParser.GetAttribute(lck, "Base", ref lockBase, true);
                settingsData.Add("LockBase", lockBase);
                int lockExt = -1;
                XmlParser.GetAttribute(lck, "Ext", ref lockExt, true);
                settingsData.Add("LockExt", lockExt);
                ele = XmlParser.GetElement(user, "Hidden", true);
                // The same two locals are reset to -1 and reused for the Hidden element's flags.
                lockBase = -1;
                XmlParser.GetAttribute(ele, "Base", ref lockBase, true);
                settingsData.Add("HiddenBase", lockBase);
                lockExt = -1;
                XmlParser.GetAttribute(ele, "Ext", ref lockExt, true);
                // The key HiddenkExt is spelled the same way where SendPresetDataToDevice reads
                // it, so both must change together.
                settingsData.Add("HiddenkExt", lockExt);
            }
        }

        private void LoadSettingsPresets(XElement root, Dictionary<string, object> settingsData)
        {
            // Presets are loaded only for an AdvProc. Otherwise neither Presets nor Loaded is
            // added, and SendPresetDataToDevice reads them only when aproc is non-null.
            if (_mainProc is AdvProc)
            {
                Proc p = _mainProc as Proc;
                AdvProc advp = _mainProc as AdvProc;

                // The collection is built with the processor's endianness and filled in the loop
                // below.
                Preset presets = new Preset(_mainProc.Endianness);
                XElement elm = XmlParser.GetElement(root, "Presets", true);
                int loaded = -1;
                XmlParser.GetAttribute(elm, "Loaded", ref loaded, true);
                // The collection is stored before the loop fills it, so the dictionary holds the
                // same object with every preset added afterwards.
                settingsData.Add("Loaded", loaded);
                settingsData.Add("Presets", presets);
                int i = 0;
                foreach (XElement pre in elm.Elements("Preset"))
                {
                    // Presets beyond the device's preset count are ignored. The method returns,
                    // leaving the collection with as many entries as the device has.
                    if (i >= advp.Presets.Data.Count)
                        return;
                    int id = -1;
                    XmlParser.GetAttribute(pre, "ID", ref id, true);
                    // IDs must run 0, 1, 2 in file order. A Preset whose ID is not its position
                    // throws, for example ID 3 as the second element.
                    if (id != i)
                        throw new Exception("Error loading preset data. Preset ID mismatch.");

                    // Each new PresetData takes the payload size of the device preset at the same
                    // index. It is added before use, so presets.Data[i] is always the entry just
                    // created.
                    presets.Data.Add(new PresetData(_mainProc.Endianness, advp.Presets.Data[i].PAYLOAD_SIZE, i));
                    string name = "";
                    XmlParser.GetAttribute(pre, "Name", ref name, true);
                    // The name is stored in the preset's Name.Value, which is what
                    // SendCmd_WritePresetName receives later.
                    presets.Data[i].Name.Value = name;
                    XElement tc = XmlParser.GetElement(pre, "RF", true);
                    int grp = -1;
                    XmlParser.GetElementValue(tc, "TunedGroup", ref grp, true);
                    // The same inclusive range checks as for user settings apply. The message is
                    // prefixed with the preset ID, giving labels such as Preset[2].Tuning group.
                    CheckParam(grp, 0, p.ChMem.GroupsNum, string.Format("Preset[{0}].Tuning group", id));
                    presets.Data[i].SetValue(PresetData.DataId.Group, grp);
                    int ch = -1;
                    XmlParser.GetElementValue(tc, "TunedChannel", ref ch, true);
                    CheckParam(ch, 0, p.ChMem.ChannelsNum, string.Format("Preset[{0}].Tuning channel", id));
                    presets.Data[i].SetValue(PresetData.DataId.Channel, ch);
                    int pwrIndex = -1;
                    XmlParser.GetElementValue(tc, "PowerIndex", ref pwrIndex, true);
                    CheckParam(pwrIndex, 0, advp.PowerTable.Items.Count, string.Format("Preset[{0}].RF power", id));
                    presets.Data[i].SetValue(PresetData.DataId.RfPower, pwrIndex);

                    XElement audio = XmlParser.GetElement(pre, "Audio", true);
                    int mod = -1;
                    XmlParser.GetElementValue(audio, "Modulation", ref mod, true);
                    CheckParam(mod, 0, 1, string.Format("Preset[{0}].Modulation", id));
                    presets.Data[i].SetValue(PresetData.DataId.Mod, mod);
                    int cmpnd = -1;
                    XmlParser.GetElementValue(audio, "IsCompanderC", ref cmpnd, true);
                    CheckParam(cmpnd, 0, 1, string.Format("Preset[{0}].Compander", id));
                    presets.Data[i].SetValue(PresetData.DataId.Compander, cmpnd);
                    int hpf = -1;
                    XmlParser.GetElementValue(audio, "HPF", ref hpf, true);
                    // HP_FILTER_TAB is used here without the null check made in LoadSettingsUser.
                    CheckParam(hpf, 0, p.HP_FILTER_TAB.Length, string.Format("Preset[{0}].High pass filter", id));
                    presets.Data[i].SetValue(PresetData.DataId.Hpf, hpf);
                    int lpf = -1;
                    // Unlike the user settings, a preset's LPF is read and checked whether or not
                    // the low pass filter is supported.
                    XmlParser.GetElementValue(audio, "LPF", ref lpf, true);
                    CheckParam(lpf, 0, p.LowPassFilterItems.Count, string.Format("Preset[{0}].Low pass filter", id));
                    presets.Data[i].SetValue(PresetData.DataId.Lpf, lpf);
                    int gain = -1;
                    XmlParser.GetElementValue(audio, "Gain", ref gain, true);
                    CheckParam(gain, p.GAIN_MIN, p.GAIN_MAX, string.Format("Preset[{0}].Gain", id));
                    presets.Data[i].SetValue(PresetData.DataId.Gain, gain);
                    // When the limiter or mic mode is unsupported, this loop sets no value for it
                    // in the preset.
                    if (p.IsLimiterSupported)
                    {
                        int lmt = -1;
                        XmlParser.GetElementValue(audio, "LimiterOn", ref lmt, true);
                        CheckParam(lmt, 0, 1, string.Format("Preset[{0}].Limiter", id));
                        presets.Data[i].SetValue(PresetData.DataId.Limiter, lmt);
                    }
                    if (p.IsMicModeSupported)
                    {
                        int mmd = -1;
                        XmlParser.GetElementValue(audio, "MicMode", ref mmd, true);
                        CheckParam(mmd, 0, Proc.MIC_MODES.Count, string.Format("Preset[{0}].Mic mode", id));
                        presets.Data[i].SetValue(PresetData.DataId.MicMode, mmd);
                    }
                    int phi = -1;
                    XmlParser.GetElementValue(audio, "PhaseInverted", ref phi, true);
                    CheckParam(phi, 0, 1, string.Format("Preset[{0}].Phase inverted", id));
                    presets.Data[i].SetValue(PresetData.DataId.SignalPhase, phi);
                    int ptt = -1;
                    XmlParser.GetElementValue(audio, "Ptt", ref ptt, true);
                    CheckParam(ptt, 0, 3, string.Format("Preset[{0}].PTT", id));
                    presets.Data[i].SetValue(PresetData.DataId.Ptt, ptt);

                    // Settings
                    XElement stg = XmlParser.GetElement(pre, "Settings", true);
                    int batType = -1;
                    XmlParser.GetElementValue(stg, "BatteryType", ref batType, true);
                    CheckParam(batType, 0, 2, string.Format("Preset[{0}].Battery type", id));
                    presets.Data[i].SetValue(PresetData.DataId.BatteryType, batType);
                    int batData = -1;
                    XmlParser.GetElementValue(stg, "BatteryData", ref batData, true);
                    CheckParam(batData, 0, 1, string.Format("Preset[{0}].Battery data", id));
                    presets.Data[i].SetValue(PresetData.DataId.BatteryData, batData);
                    int ledMode = -1;
                    XmlParser.GetElementValue(stg, "LedMode", ref ledMode, true);
                    CheckParam(ledMode, 0, 2, string.Format("Preset[{0}].Led mode", id));
                    presets.Data[i].SetValue(PresetData.DataId.LedMode, ledMode);
                    int ledLight = -1;
                    XmlParser.GetElementValue(stg, "LedLight", ref ledLight, true);
                    CheckParam(ledLight, 0, 16, string.Format("Preset[{0}].Led light", id));
                    presets.Data[i].SetValue(PresetData.DataId.LedIntensity, ledLight);

                    // Preset Lock and Set flags are read as child element values, matching how
                    // SaveSettingsPresets writes them. No range check is made.
                    XElement lckToElement = XmlParser.GetElement(pre, "Lock", true);
                    int lockBase = -1;
                    XmlParser.GetElementValue(lckToElement, "Base", ref lockBase, true);
                    presets.Data[i].SetValue(PresetData.DataId.LockBase, lockBase);
                    int lockExt = -1;
                    XmlParser.GetElementValue(lckToElement, "Ext", ref lockExt, true);
                    presets.Data[i].SetValue(PresetData.DataId.LockExtended, lockExt);

                    // The lockBase and lockExt locals are reset to -1 and reused for the Set
                    // element.
                    XElement setToElement = XmlParser.GetElement(pre, "Set", true);
                    lockBase = -1;
                    XmlParser.GetElementValue(setToElement, "Base", ref lockBase, true);
                    presets.Data[i].SetValue(PresetData.DataId.SetBase, lockBase);
                    lockExt = -1;
                    XmlParser.GetElementValue(setToElement, "Ext", ref lockExt, true);
                    presets.Data[i].SetValue(PresetData.DataId.SetExtended, lockExt);

                    // i counts the Preset elements accepted so far and is the ID expected of the
                    // next one.
                    ++i;
                }
            }
        }

        private void SendPresetDataToDevice(Dictionary<string, object> settingsData)
        {
            // pproc must be a Proc because it is dereferenced directly. Lock, hidden and preset
            // commands are sent only when aproc is not null.
            Proc pproc = MainProcessor as Proc;
            AdvProc aproc = MainProcessor as AdvProc;

            // Commands are sent in a fixed order: names, tuned channel, power, audio, mic,
            // battery, LED, then locks and presets. Each value is unboxed from the dictionary
            // filled by the loaders.
            pproc.SendCmd_WriteReceiverName((string)settingsData["ReceiverName"]);
            pproc.SendCmd_WriteTransmitterName((string)settingsData["TransmitterName"]);
            // The tuned channel is sent through the Transmitter as a group and channel pair.
            var tr = (SeldeVo.MtpMth.Data.TunedChannel)settingsData[typeof(TunedChannel).ToString()];
            pproc.Transmitter.SendCmd_WriteTuneCh(tr.Group, tr.Channel);
            pproc.SendCmd_WriteRfPowerIndex((int)settingsData["RfPowerIndex"]);
            // The 1 or 0 flags become booleans by comparing with 0. Modulation and LPF are cast
            // from their stored integers to their enums.
            pproc.SendCmd_WriteAudioExtended((int)settingsData["Gain"],
                             (int)settingsData["HPF"],
                             (int)settingsData["IsInputLevelShown"] != 0,
                             (int)settingsData["IsCompanderC"] != 0,
                             (int)settingsData["LimiterOn"] != 0,
                             (ModulationBandwidth)settingsData["Modulation"],
                             (LowPassFilter)settingsData["LPF"]);
            pproc.SendCmd_WriteMic((MicMode)settingsData["MicMode"],
                                    (int)settingsData["PhaseInverted"] != 0,
                                    (PttMode)settingsData["Ptt"]);
            // Battery type and battery data mode go out as two separate commands.
            pproc.SendCmd_WriteBattery((BatteryType)settingsData["BatteryType"]);
            pproc.SendCmd_WriteBatteryMode((BatteryDataMode)settingsData["BatteryData"]);
            pproc.SendCmd_WriteLed((int)settingsData["LedLight"], (LedMode)settingsData["LedMode"]);
            if (aproc != null)
            {
                aproc.SendCmd_WriteLock((int)settingsData["LockBase"], (int)settingsData["LockExt"]);
                aproc.SendCmd_WriteHidden((int)settingsData["HiddenBase"], (int)settingsData["HiddenkExt"]);
            }
            // The presets stored under Presets are sent only for an AdvProc, matching
            // LoadSettingsPresets.
            if (aproc != null)
            {
                Preset presets = (Preset)settingsData["Presets"];
                if (presets != null)
                {
                    // Iterates over the presets present both on the device and in the file;
                    // device presets missing from the file keep their device values.
                    for (int i = 0; i < aproc.Presets.Data.Count && i < presets.Data.Count; i++)
                    {
                        // A device preset gets a new name only if its name is editable, and new
                        // data only if it is editable. Otherwise the device keeps its own values
                        // for that preset.
                        if (aproc.Presets.Data[i].IsNameEditable)
                            aproc.SendCmd_WritePresetName(i, presets.Data[i].Name.Value);
                        if (aproc.Presets.Data[i].IsEditable)
                            aproc.SendCmd_WritePresetData(i, presets.Data[i]);
                    }
                }
                // The Loaded value from the file is sent after all preset data.
                aproc.SendCmd_WriteLoadPreset((int)settingsData["Loaded"]);
            }
        }

        private void CheckParam(int value, int min, int max, string param)
        {
            // Both bounds are inclusive. With min 0 and max 1, the values 0 and 1 pass, while -1
            // or 2 throw with the parameter name and range in the message.
            if (value < min || value > max)
                throw new Exception(string.Format("Parameter '{0}' out of range [{1}..{2}].", param, min, max));
        }

        #endregion
    }
}
