/*
 * Drives an MRK16 unit over NETv21 as a power-line master, firmware-update target and remote-scan
 * device. The constructor builds the status, configuration, receiver channel and antennas, then
 * loads the embedded data list and splits its user-domain parameters into unit, audio and antenna
 * sets. Incoming replies pass through HandleRxMsg, which offers each one to the receiver, then to
 * DecodeRxMsg, then to the base class. Some replies trigger further reads: status leads to error
 * and event reads, and a parameter-modified event leads to a full parameter re-read. Browsing
 * reads the unit's state, and on completion settings stored from a show are written back once.
 * Every command goes out through the NetV21CmdSender built in the Sender setter, which the
 * receiver shares.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Brarolio.Core.DataList;
using Norberio.Common.Exceptions;
using SeldeVo.Extensions;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;

namespace SeldeVo.MRK16
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// Main processor of the MRK16 (NETv21, little-endian, address 0): status, configuration and
    /// the data list of the unit, its antennas (user parameters with the antenna's Index), the
    /// scan receiver and the antenna devices found on the power line.
    /// </summary>
    public class Proc : PwrLineMasterProc, IFwUpdateDevice, IPowerLineDevMaster, IDataListSupported, IRemoteScanDevice
    {
        /// <summary>
        /// Maps each scan input to the label GetInputName returns.
        /// </summary>
        private static readonly Dictionary<AntennaInput, string> _inputNames = new Dictionary<AntennaInput, string>
        {
            { AntennaInput.AntennaIn_1A, "1A" },
            { AntennaInput.AntennaIn_1B, "1B" },
            { AntennaInput.AntennaIn_2A, "2A" },
            { AntennaInput.AntennaIn_2B, "2B" },
        };

        /// <summary>
        /// Bootloader replies reach the upgrader only while it reports Running; otherwise
        /// DecodeRxMsg leaves them unhandled.
        /// </summary>
        private Netv21FwUpgrader _upgrader;

        public Brarolio.Core.DataList.DataList DataList { get; private set; }
        public Parameters UserParameters { get; } = new Parameters();
        public List<Antenna> Antennas { get; } = new List<Antenna>();
        /// <summary>
        /// PTT audio routing parameters (RX_n_PTT_*) of each receiver of a slot: item i holds those with Index i.
        /// </summary>
        public List<Parameters> AudioParameters { get; } = Enumerable.Range(0, Status.MCRStatus.RX_NUM).Select(i => new Parameters()).ToList();
        public Receiver Receiver { get; private set; }
        public Name Name { get; } = new Name(12);
        public Config Config { get; private set; }
        public Status Status { get; private set; }
        public Errors Errors { get; } = new Errors();
        public Events Events { get; } = new Events();

        /// <summary>
        /// Model, hardware revision and option of the expansion board, from its EXP2_ID parameter;
        /// an empty ID until that parameter has been read.
        /// </summary>
        public ID AuxBoardId
        {
            get
            {
                var id = new ID();
                // layout not in the code: EXP2_ID is taken as a binary parameter holding the board's ID in the NETv2 ID layout (7-byte model, option, class, revision)
                if (UserParameters.TryGetValue((uint)DataId.UserBasic.UserId.EXP2_ID, out Parameter p) && p is BinaryParameter bin && bin.RawData.Length >= ID.ID_MODEL_LENGTH + 3)
                    id.SetFromNetv2Payload(bin.RawData, 0);
                return id;
            }
        }

        /// <summary>
        /// Settings stored on a show; written to the unit when the next browse completes.
        /// </summary>
        internal XElement ShowSettings { get; set; }

        /// <summary> The antenna devices found on the power line are the devices of this net master </summary>
        internal List<WDevice> NetDeviceList => PowerLineDevices.SelectMany(list => list).Cast<WDevice>().ToList();

        public IFwUpdater FwUpdateManager => _upgrader;

        /// <summary>
        /// The order matters. Config, Status, the receiver and the antennas need _endianness and
        /// _ad from the base constructor. The antennas must exist before LoadDataList, because that
        /// method hands each antenna its parameters. One antenna is created per AntennaId value
        /// below Antenna_Num (two), and scan inputs 0 to 3 are registered.
        /// </summary>
        public Proc(MRK16 device)
            : base(device, ConnectionData.ApplicationProtocol.NETv21, new byte[] { 0 }, new List<DeviceMemory>(), WDevice.Endianness.Little, WDevice.Device.MRK16)
        {
            Config = new Config(_endianness);
            Status = new Status(_endianness);
            Receiver = new Receiver(this, _ad[0], _endianness);
            for (int i = 0; i < (int)AntennaId.Antenna_Num; i++)
                Antennas.Add(new Antenna(this, i, _ad[0], _endianness));
            for (int i = 0; i < (int)AntennaInput.Num; i++)
                ScanInputIndexesList.Add(i);
            _upgrader = new Netv21FwUpgrader(this);
            LoadDataList();
            // Each completed browse applies any pending show settings; RestoreSettingsFromShow
            // clears them so they are written only once.
            BrowseCompleted += (s, e) => RestoreSettingsFromShow();
        }

        /// <summary>
        /// Loads the embedded data list definition, if the assembly holds one: the unit's user
        /// parameters are the single ones (Index -1) and those with Index 0, each antenna takes the
        /// ones with its Index.
        /// </summary>
        private void LoadDataList()
        {
            // The data list is created even when no resource matches or loading fails, so DataList
            // is never null afterwards; without a USER domain, though, no parameters are assigned.
            DataList = new Brarolio.Core.DataList.DataList(null);
            var asm = GetType().Assembly;
            // The first manifest resource whose name fits the prefix and extension is used; any
            // further matches are ignored.
            string resName = asm.GetManifestResourceNames().FirstOrDefault(n => n.StartsWith("SeldeVo.MRK16.DL.") && n.EndsWith(".xml"));
            try
            {
                if (resName != null)
                    DataList.LoadFromXml(asm.GetManifestResourceStream(resName));
            }
            catch (Exception ex)
            {
                // A load failure is only logged; the parameter sets then come from whatever the
                // list holds.
                Log.TraceException(ex, "MRK16: failed to load data list.");
            }

            if (!DataList.Domains.ContainsKey((int)DataId.DomainId.USER))
                return;
            var parameters = DataList.Domains[(int)DataId.DomainId.USER].Parameters;
            // Parameters from ANTENNA_NAME through RF by ID belong to the antennas and are kept
            // out of the unit's own set.
            Func<Parameter, bool> isAntennaParam = p => p.ID >= (int)DataId.UserBasic.UserId.ANTENNA_NAME && p.ID <= (int)DataId.UserBasic.UserId.RF;
            // Parameters are keyed by ID, so when two share an ID (for example Index -1 and Index
            // 0) the one enumerated last is kept.
            foreach (var p in parameters.Values.Where(p => p.Index <= 0 && !isAntennaParam(p)))
                UserParameters[(uint)p.ID] = p;
            // PTT routing parameters whose Index is not below AudioParameters.Count are dropped.
            // Those with Index 0 also land in UserParameters through the loop above.
            foreach (var p in parameters.Values.Where(p => p.ID >= (int)DataId.UserBasic.UserId.RX_1_PTT_EN && p.ID <= (int)DataId.UserBasic.UserId.RX_4_PTT_DIG_OUT && p.Index < AudioParameters.Count))
                AudioParameters[p.Index][(uint)p.ID] = p;
            foreach (var antenna in Antennas)
                antenna.InitializeParameters(parameters.Where(p => isAntennaParam(p.Value)));
            if (UserParameters.ContainsKey((uint)DataId.UserBasic.UserId.DEVICE_NAME))
                UserParameters[(uint)DataId.UserBasic.UserId.DEVICE_NAME].PropertyChanged += DeviceName_PropertyChanged;
        }

        private void DeviceName_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Name.Value = ((Parameter)sender).GetStringValue();
        }

        public override Sender Sender
        {
            set
            {
                // The NetV21CmdSender is addressed to _ad[0] and uses the unit's byte order. The
                // casts to NetV21CmdSender elsewhere in this class rely on this setter having
                // built it. Setting null clears the sender of both the processor and the receiver.
                _sender = (value == null) ? null : new NetV21CmdSender(value, _ad[0], _endianness, false);
                Receiver.Sender = _sender;
            }
        }

        /// <summary>
        /// A new list is built on each call; the receiver is the only channel.
        /// </summary>
        public override List<Channel> Channels => new List<Channel> { Receiver };

        /// <summary>
        /// True when the unit's data list holds the DHCP, static address and net mask parameters
        /// and its firmware supports them.
        /// </summary>
        public bool AreEthSettingsSupported => new[] { DataId.UserBasic.UserId.DHCP, DataId.UserBasic.UserId.STATIC_IP, DataId.UserBasic.UserId.NETMASK }
            .All(id => UserParameters.TryGetValue((uint)id, out Parameter p) && p.IsSupportedByTarget);

        public string GetInputName(int input)
        {
            // For example, 2 gives "2A"; 4 or -1 gives an empty string.
            return _inputNames.TryGetValue((AntennaInput)input, out string name) ? name : "";
        }

        protected override PLDevice CreatePlmDevice(PLDevice.Type type, byte ch, byte diversity, uint busId, byte index)
        {
            switch (type)
            {
                case PLDevice.Type.HA:
                case PLDevice.Type.IA:
                case PLDevice.Type.LA:
                    // All three power-line types become the same antenna device class, tied to
                    // this unit's parent with the reported channel, diversity, bus ID and index.
                    return new xFA.xFA(Parent) { Channel = ch, Diversity = diversity, BusID = busId, Index = index };
                default:
                    throw new MsgPayloadDataException("Unknown power line device.");
            }
        }

        public override bool HandleRxMsg(Msg msg)
        {
            bool handled = false;
            bool raiseEvt = true;
            var m = msg as NETv21Msg;
            if (m == null || !IsMsgForMe(m.Header.Source))
                return false;

            // A negative response never counts as handled, even when it is passed to the upgrader.
            if (!NetMsg.IsPositiveResponse(m.ResponseCode))
            {
                // A refused upgrade step still goes to the upgrader while it runs.
                if (m.Header.Group == (byte)NETv21Msg.Group.Bootloader && _upgrader.Running)
                    _upgrader.RxMsg(m);
                else
                    OnErrorResponse(m, Msg.ParseError.UNHANDLED_CMD, null);
                return false;
            }

            try
            {
                // The handlers are tried in order and evaluation stops at the first that accepts.
                // When the receiver accepts, DecodeRxMsg does not run, so raiseEvt keeps its
                // initial true. An exception thrown here leaves handled false.
                handled = Receiver.HandleRxMsg(m) || DecodeRxMsg(m, out raiseEvt) || base.HandleRxMsg(m);
                if (!handled)
                    OnErrorResponse(m, Msg.ParseError.UNHANDLED_CMD, null);
                else if (raiseEvt)
                    OnDataChanged((NETv21Msg.Group)m.Header.Group, (NETv21Msg.Command)m.Header.Command);
            }
            catch (MsgPayloadSizeException ex)
            {
                Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
                OnErrorResponse(m, Msg.ParseError.WRONG_PAYLOAD_SIZE, ex);
            }
            catch (Exception ex)
            {
                Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
                OnErrorResponse(m, Msg.ParseError.RAISED_EX, ex);
            }
            return handled;
        }

        private bool DecodeRxMsg(NETv21Msg msg, out bool raiseEvt)
        {
            raiseEvt = true;
            switch ((NETv21Msg.Group)msg.Header.Group)
            {
                case NETv21Msg.Group.System:
                    switch ((NETv21Msg.Command)msg.Header.Command)
                    {
                        case NETv21Msg.Command.System_Status:
                        case NETv21Msg.Command.System_Status_Ext:
                            // Both status variants are parsed the same way. Pending flags only
                            // trigger follow-up reads; their replies arrive later through
                            // System_Error and System_Event.
                            Status.SetFromPayload(msg.Payload, 0);
                            if (Status.ErrorsPending)
                                ((NetV21CmdSender)_sender).SendCmd_ReadErrors();
                            if (Status.EventsPending)
                                ((NetV21CmdSender)_sender).SendCmd_ReadEvents();
                            return true;
                        case NETv21Msg.Command.System_AppVer:
                            _verMain = Version.CreateFromPayload(false, msg.Payload, 0, WDevice.Device.MRK16, true, Version.GetFormatFromSize(msg.PayloadSize));
                            // Parameter support is re-evaluated against the new firmware version.
                            // ReadUserParameters reads only parameters marked supported, so
                            // parameters are read only after this reply has set that mark.
                            DataList.VerifyParameterSupport(IsVersionSupported);
                            return true;
                        case NETv21Msg.Command.System_Config:
                            Config.SetFromPayload(msg.Payload, 0);
                            return true;
                        case NETv21Msg.Command.System_Error:
                            // Error lists are ignored while the bootloader is running and when the
                            // payload is empty, but the reply still counts as handled.
                            if (!_node.Who.IsBLRunning && msg.PayloadSize >= 1)
                                Errors.SetFromPayload(msg.Payload, 0);
                            return true;
                        case NETv21Msg.Command.System_Event:
                            Events.SetFromPayload(msg.Payload, 0);
                            // Parameters changed on the unit are read again.
                            if (Events.Codes.Contains(Events.Code.PAR_MODIFIED))
                                ReadUserParameters();
                            return true;
                    }
                    // Other System commands fall through to base.HandleRxMsg.
                    return false;

                case NETv21Msg.Group.DataList:
                    switch ((NETv21Msg.Command)msg.Header.Command)
                    {
                        case NETv21Msg.Command.DataList_Ver:
                            DataList.Ver_SetFromPayload(msg.Payload, 0);
                            return true;
                        case NETv21Msg.Command.DataList_Data:
                            DataList.Data_SetFromPayload(msg.Payload, 0);
                            return true;
                    }
                    return false;

                case NETv21Msg.Group.Control:
                    // Save acknowledgements carry nothing to decode.
                    return msg.Header.Command == (byte)NETv21Msg.Command.Control_Save;

                case NETv21Msg.Group.Plm:
                    return HandlePlmRxMsg(msg);

                case NETv21Msg.Group.Bootloader:
                    if (!_upgrader.Running)
                        return false;
                    _upgrader.RxMsg(msg);
                    // Upgrade traffic is handled but raises no data-changed event.
                    raiseEvt = false;
                    return true;
            }
            return false;
        }

        protected override void ExecBrowse()
        {
            // The open command with the browse password goes out before anything else in the
            // browse.
            SendCmd_Open(_browseData.Password);
            base.ExecBrowse();
            switch (_browseData.Mode)
            {
                // A firmware-upgrade browse skips reading configuration, status, parameters and
                // power-line devices; only the open, the base browse and the Who read are sent.
                case WDevice.BrowsingMode.FwUpgrade:
                    break;
                default:
                    ((NetV21CmdSender)_sender).SendCmd_ReadConfig();
                    ((NetV21CmdSender)_sender).SendCmd_ReadStatusExt(CommMgr.TxPriorityLevel.Medium);
                    ReadUserParameters();
                    SendCmd_ReadPlmGetDevices();
                    break;
            }
            ((NetV21CmdSender)_sender).SendCmd_ReadWho();
        }

        /// <summary>
        /// Reads every readable and supported parameter of the unit and of its antennas.
        /// </summary>
        private void ReadUserParameters()
        {
            // One read is queued per parameter: the unit's own ones first, then each antenna's in
            // antenna order.
            foreach (var p in UserParameters.Values.Concat(Antennas.SelectMany(a => a.UserParameters.Values)))
            {
                if (p.IsReadable && p.IsSupportedByTarget)
                    SendCmd_DataListReadData(p);
            }
        }

        /// <summary>
        /// Each overload forwards to the current sender unchanged; they differ only in parameter
        /// type and value form.
        /// </summary>
        public void SendCmd_DataListReadData(Parameter parameter)
        {
            _sender.SendCmd_DataListReadData(parameter);
        }

        public void SendCmd_DataListWriteData(Parameter parameter, string value)
        {
            _sender.SendCmd_DataListWriteData(parameter, value);
        }

        public void SendCmd_DataListWriteData(Parameter parameter, double value)
        {
            _sender.SendCmd_DataListWriteData(parameter, value);
        }

        public void SendCmd_DataListWriteData(Parameter parameter, byte[] data)
        {
            _sender.SendCmd_DataListWriteData(parameter, data);
        }

        /// <summary>
        /// These overloads accept the SeldeVo.DataList parameter type and forward it to the sender
        /// the same way.
        /// </summary>
        public void SendCmd_DataListReadData(SeldeVo.DataList.Parameter parameter)
        {
            _sender.SendCmd_DataListReadData(parameter);
        }

        public void SendCmd_DataListWriteData(SeldeVo.DataList.Parameter parameter, string value)
        {
            _sender.SendCmd_DataListWriteData(parameter, value);
        }

        public void SendCmd_DataListWriteData(SeldeVo.DataList.Parameter parameter, double value)
        {
            _sender.SendCmd_DataListWriteData(parameter, value);
        }

        public void SendCmd_DataListWriteData(SeldeVo.DataList.Parameter parameter, byte[] data)
        {
            _sender.SendCmd_DataListWriteData(parameter, data);
        }

        public override void SaveAllParameters()
        {
            ((NetV21CmdSender)_sender).SendCmd_SaveAllParams();
        }

        /// <summary>
        /// Writes the settings MRK16.StoreOnShow saved: the unit name, then name, on state, RF and
        /// booster of each antenna in antenna order.
        /// </summary>
        private void RestoreSettingsFromShow()
        {
            var root = ShowSettings;
            // Cleared before the checks, so settings that find no sender when a browse completes
            // are dropped, not kept for the next browse.
            ShowSettings = null;
            if (root == null || _sender == null)
                return;

            var name = root.Element(MRK16.XmlTags.NAME);
            if (name != null && UserParameters.ContainsKey((uint)DataId.UserBasic.UserId.DEVICE_NAME))
                SendCmd_DataListWriteData(UserParameters[(uint)DataId.UserBasic.UserId.DEVICE_NAME], name.Value);

            var antennas = root.Element(MRK16.XmlTags.ANTENNAS)?.Elements(MRK16.XmlTags.ANTENNA).ToList() ?? new List<XElement>();
            // XML antenna entries are paired with Antennas by position; extra entries on either
            // side are ignored.
            for (int i = 0; i < Math.Min(antennas.Count, Antennas.Count); i++)
            {
                var parameters = Antennas[i].UserParameters;
                // An antenna without data-list parameters is skipped, for example when no data
                // list was loaded.
                if (parameters.Count == 0)
                    continue;
                SendCmd_DataListWriteData(parameters[(uint)DataId.UserBasic.UserId.ANTENNA_NAME], (string)antennas[i].Element(MRK16.XmlTags.NAME));
                SendCmd_DataListWriteData(parameters[(uint)DataId.UserBasic.UserId.ANTENNA_ON], (int)antennas[i].Element(MRK16.XmlTags.ON));
                SendCmd_DataListWriteData(parameters[(uint)DataId.UserBasic.UserId.RF], (int)antennas[i].Element(MRK16.XmlTags.RF));
                SendCmd_DataListWriteData(parameters[(uint)DataId.UserBasic.UserId.BOOSTER], (int)antennas[i].Element(MRK16.XmlTags.BOSTER));
            }
        }

        #region IRemoteScanDevice

        /// <summary>
        /// The bands of the unit, as its configuration gives them (empty until it is read).
        /// </summary>
        public RemoteScanRanges RemoteScanRanges
        {
            get
            {
                // A new collection is built on each read, ordered by lower frequency; for example,
                // ranges starting at 600 MHz and 470 MHz come out 470 first.
                var ranges = new RemoteScanRanges();
                foreach (FreqRange range in Config.Ranges.OrderBy(r => r.Min))
                    ranges.Add(new RemoteScanRange { MinFreqHz = range.Min, MaxFreqHz = range.Max });
                return ranges;
            }
        }

        /// <summary>
        /// Rebuilds the ranges from Config on every call.
        /// </summary>
        public bool IsFreqInRange(int freqHz) => RemoteScanRanges.IsFreqInRange(freqHz);

        /// <summary>
        /// layout not in the code: 5, as the MPR60Iem on NETv21.
        /// </summary>
        public int MinScanEvalTime => 5;

        /// <summary>
        /// The receiver sends its scan data itself.
        /// </summary>
        public bool IsAutoStatusRequired => false;

        public int ScanChannelsNum => 1;

        public List<RemoteScanRange> PredefinedSanRanges => null;

        /// <summary>
        /// The receiver scans in 50 kHz steps whatever step it is given.
        /// </summary>
        public List<int> ScanSteps => new List<int> { 50000 };

        public bool IsScanSupported => true;

        #endregion
    }
}
