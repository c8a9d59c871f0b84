/*
 * Drives a two-channel optical link board over the NETv21 protocol: it builds its parameter tables
 * from an embedded data list, sends browse and read commands, and decodes the replies into status,
 * configuration, error, event and parameter objects. The main board uses address 0, and each
 * optical channel object uses the next address and gets its own command sender. Channel objects
 * are created from the configuration reply, so ExecBrowse reads the configuration before the
 * channels can exist. Incoming positive replies are tried first by the channel matching the
 * message source, then by DecodeRxMsg, then by the base class. Negative replies are sorted by
 * group, and power-line replies can be passed on to the antenna devices found behind a TX-role
 * board.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using Brarolio.Core.DataList;
using Norberio.Common;
using Norberio.Common.Exceptions;
using SeldeVo.Extensions;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.RemoteControl;
using Norberio.Transport;

namespace SeldeVo.BFLx2
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// Besides the device logic, it exposes the power-line master through IPowerLineDevMaster with
    /// explicit members at the end of the class, each forwarding to a member inherited or defined
    /// here.
    /// </summary>
    public class Proc : PwrLineMasterProc, IFwUpdateDevice, ILiveControl, IDataListSupported, IAlarmGetter, IPowerLineDevMaster
    {
        /// <summary>
        /// Filled once by the static constructor and only read afterwards, by GetAlarmDescription.
        /// </summary>
        private static readonly AlarmsCollection AlarmsCollection;

        /// <summary>
        /// Maps the two antenna inputs to display letters; GetInputName returns an empty string for
        /// any input not listed here.
        /// </summary>
        private static Dictionary<AntennaInput, string> _antennaNames = new Dictionary<AntennaInput, string>
        {
            {AntennaInput.AntennaIn_1, "A"},
            {AntennaInput.AntennaIn_2, "B"}
        };

        /// <summary>
        /// Created in LoadDataList before the XML is loaded, so after construction it is an object
        /// even when the embedded resource is missing; it is then just empty.
        /// </summary>
        public Brarolio.Core.DataList.DataList DataList { get; private set; }

        /// <summary>
        /// Keyed by the parameter ID cast to uint. The constructor fills it with the main-board
        /// groups MISC, BT and LORA_RMT.
        /// </summary>
        public Parameters UserParameters { get; internal set; }
        /// <summary>
        /// Filled in CreateChannels with the parameters that have no channel index (Index == -1).
        /// The numeric lookups in the temperature and supply properties below rely on those IDs
        /// having been added there.
        /// </summary>
        public Parameters DiagnosticParameters { get; internal set; }

        public AutoStatus AutoStatus { get; private set; }
        public Errors Errors { get; private set; }
        public Events Events { get; private set; }

        public Name SerialBoard { get; private set; }

        public Config Config { get; private set; }
        public Status Status { get; private set; }

        /// <summary>
        /// Reads diagnostic parameter 508, so it depends on CreateChannels having run for a TX or
        /// RX configuration.
        /// </summary>
        public double MainBoardTemperature => DiagnosticParameters[508u].GetDoubleValue();

        public double MainRfTemperature
        {
            get
            {
                // The parameter ID depends on the role decoded from the configuration reply. TX
                // reads 602 and RX reads 701. Any other RfType, for example before a configuration
                // has been decoded, returns 0 without touching DiagnosticParameters.
                switch (Config.RfType)
                {
                    case RfType.TX:
                        return DiagnosticParameters[602u].GetDoubleValue();
                    case RfType.RX:
                        return DiagnosticParameters[701u].GetDoubleValue();
                    default:
                        return 0;
                }
            }
        }

        public int SupplyPower
        {
            get
            {
                // Parameter 500 is read as an integer, unlike the two temperature properties,
                // which read doubles.
                var param = DiagnosticParameters[500u];
                return param.GetInt();
            }
        }

        /// <summary>
        /// Created in the constructor with this processor as its owner and exposed through
        /// FwUpdateManager. Both HandleRxMsg and DecodeRxMsg pass bootloader replies to it only
        /// while Running is true.
        /// </summary>
        private Netv21FwUpgrader _upgrader;

        /// <summary>
        /// Position i in this list matches bus address _ad[1 + i] and messages whose header Source
        /// is i + 1. CreateChannels fills the list, and InitializeChannels relies on it being empty
        /// only before the first configuration reply.
        /// </summary>
        public List<OpticalChannel> OpticalChannels;

        /// <summary>
        /// Written only by MacAddr_PropertyChanged, so it keeps its last value when a new MAC text
        /// cannot be parsed.
        /// </summary>
        public string MacAddress { get; private set; }

        /// <summary>
        /// Both flags are recomputed on every System_AppVer reply by comparing the decoded firmware
        /// version with a fixed version string.
        /// </summary>
        public bool IsLoraSupported { get; private set; }
        public bool IsAgcSupported { get; private set; }

        /// <summary> Power-line antennas are managed only in the TX role </summary>
        public bool IsPowerLineSupported { get; private set; }

        /// <summary> The antenna devices found on the power line are the devices of this net master </summary>
        internal List<WDevice> NetDeviceList => PowerLineDevices.SelectMany(list => list).Cast<WDevice>().ToList();

        /// <summary>
        /// Address 0 is the main board, addresses 1 and 2 the two optical channels.
        /// </summary>
        public Proc(WDevice device, WDevice.Device model)
            : base(device, ConnectionData.ApplicationProtocol.NETv21, new byte[] { 0, 1, 2 }, new List<DeviceMemory>(), WDevice.Endianness.Little, model)
        {
            // All the containers and decoders are built before LoadDataList, so a data list load
            // failure still leaves every property non-null.
            OpticalChannels = new List<OpticalChannel>();
            UserParameters = new Parameters();
            DiagnosticParameters = new Parameters();
            // AutoStatus, Config and Status take the little-endian setting passed to the base
            // constructor, because they decode multi-byte fields from payloads.
            AutoStatus = new AutoStatus(_endianness);
            Errors = new Errors();
            Events = new Events();
            SerialBoard = new Name(24);
            Config = new Config(_endianness);
            Status = new Status(_endianness);
            // The upgrader needs this processor to exist; it is created before any message can
            // arrive.
            _upgrader = new Netv21FwUpgrader(this);

            // The data list must be loaded here, because the domain lookup just below reads it. If
            // loading failed, the domain is absent and UserParameters stays empty.
            LoadDataList();
            if (DataList.Domains.ContainsKey(DataId.UserBasic.DOMAIN_ID))
            {
                // The main board parameters are the groups no channel takes.
                foreach (var kvp in DataList.Domains[DataId.UserBasic.DOMAIN_ID].Parameters.Where(x =>
                    x.Value.GroupName == DataId.UserBasic.GroupNames.MISC || x.Value.GroupName == DataId.UserBasic.GroupNames.BT || x.Value.GroupName == DataId.UserBasic.GroupNames.LORA_RMT))
                {
                    // A duplicate ID from the data list is skipped, so the first parameter seen
                    // with that ID is the one kept.
                    if (!UserParameters.ContainsKey((uint)kvp.Value.ID))
                    {
                        UserParameters.Add((uint)kvp.Value.ID, kvp.Value);
                    }
                }
                // The handler is attached only when the data list defines the MAC parameter in one
                // of the three main-board groups; without it, MacAddress stays null.
                if (UserParameters.ContainsKey((uint)DataId.UserBasic.UserId.MAC_ADDR))
                {
                    UserParameters[(uint)DataId.UserBasic.UserId.MAC_ADDR].PropertyChanged += MacAddr_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Reacts only to a StringParameter whose text has exactly 12 characters, and ignores the
        /// property name in the event arguments. Each pair of characters is parsed as hex and
        /// written back as two uppercase hex digits, with a dash after every pair but the last. For
        /// example, "a1b2c3d4e5f6" becomes "A1-B2-C3-D4-E5-F6". The loop runs for i = 0, 2, 4, 6, 8
        /// and 10, and only i below 10 adds a dash, which gives five dashes.
        /// </summary>
        private void MacAddr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is StringParameter param)
            {
                if (param.TextValue.Length == 12)
                {
                    StringBuilder mac = new StringBuilder();
                    try
                    {
                        for (int i = 0; i <= param.TextValue.Length - 2; i += 2)
                        {
                            var b = Convert.ToInt32(param.TextValue.Substring(i, 2), 16);
                            mac.Append(string.Format("{0:X2}", b));

                            if (i < 10)
                            {
                                mac.Append("-");
                            }
                        }

                        // Set only after all six pairs have parsed. A non-hex pair throws inside
                        // the loop, is logged by the catch below, and leaves the previous
                        // MacAddress in place.
                        MacAddress = mac.ToString();
                    }
                    catch (Exception ex)
                    {
                        Log.TraceException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the channel objects for one model and loads their parameter sets from domain 0 of
        /// the data list. It reads Config.ChannelsNum, so it must run after a configuration payload
        /// has been decoded. Channel i is built with address _ad[1 + i], matching the source check
        /// in HandleRxMsg. The model also picks which diagnostic group name supplies the main-board
        /// diagnostics at the end.
        /// </summary>
        private void CreateChannels(WDevice.Device model)
        {
            string diagnoChGroup = null;
            switch (model)
            {
                case WDevice.Device.BFLRX2:
                    for (int i = 0; i < Config.ChannelsNum; i++)
                    {
                        OpticalChannels.Add(new RxOpticalChannel(this, i, _ad[1 + i], _endianness));
                    };

                    diagnoChGroup = DataId.UserBasic.GroupNames.DIAGNOSTIC_RX;
                    break;

                case WDevice.Device.BFLTX2:
                    for (int i = 0; i < Config.ChannelsNum; i++)
                    {
                        OpticalChannels.Add(new TxOpticalChannel(this, i, _ad[1 + i], _endianness));
                    };

                    diagnoChGroup = DataId.UserBasic.GroupNames.DIAGNOSTIC_TX;
                    break;
            }

            // Each channel gets the TR user parameters and the DIAGNOSTIC parameters whose Index
            // equals its position. For example, the second channel takes the entries with Index 1.
            if (DataList != null && DataList.Domains.ContainsKey(0))
            {
                int idx = 0;
                foreach (OpticalChannel channel in OpticalChannels.Cast<OpticalChannel>())
                {
                    // Separate try blocks mean a failure in the user parameters does not stop the
                    // diagnostic parameters, and a failing channel does not stop the next one;
                    // each failure is only logged.
                    try
                    {
                        channel.SetUserParameters(DataList.Domains[0].Parameters.Where(x => x.Value.GroupName == DataId.UserBasic.GroupNames.TR && x.Value.Index == idx));
                    }
                    catch (Exception ex)
                    {
                        Log.TraceException(ex);
                    }
                    try
                    {
                        channel.SetDiagnosticParameters(DataList.Domains[0].Parameters.Where(x => x.Value.GroupName == DataId.UserBasic.GroupNames.DIAGNOSTIC && x.Value.Index == idx));
                    }
                    catch (Exception ex)
                    {
                        Log.TraceException(ex);
                    }

                    // idx is advanced once per channel, in step with the list order, so that it
                    // matches the channel's Index filter.
                    idx++;
                }
            }

            // diagnoChGroup stays null for any model other than the two handled above, which skips
            // this block. The block reads DataList.Domains[0] without the null check used above.
            // The main board diagnostics (group DIAGNOSTIC without index) are common to both roles.
            if (!string.IsNullOrEmpty(diagnoChGroup))
            {
                // Only unindexed entries (Index == -1) are taken, from either the role's
                // diagnostic group or the shared DIAGNOSTIC group. These IDs are the ones read by
                // MainBoardTemperature, MainRfTemperature and SupplyPower.
                var commonGroup = DataList.Domains[0].Parameters.Where(x => x.Value.Index == -1 && (x.Value.GroupName == diagnoChGroup || x.Value.GroupName == DataId.UserBasic.GroupNames.DIAGNOSTIC));
                if (commonGroup != null)
                {
                    foreach (var par in commonGroup)
                    {
                        DiagnosticParameters.Add((uint)par.Value.ID, par.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Runs after every System_Config reply. The first time, the list is empty, so the else
        /// branch creates the channels for the decoded role. On later replies the existing channels
        /// are kept: their senders are rebuilt, the TX filters are copied from the configuration,
        /// and each channel gets the parameter groups of the current role. When RfType is neither
        /// TX nor RX, no channels are created and the scan input list ends up empty.
        /// </summary>
        private void InitializeChannels()
        {
            if (OpticalChannels.Count > 0)
            {
                int idx = 0;
                foreach (OpticalChannel ch in OpticalChannels)
                {
                    // Each channel's sender is built on the same underlying transport as the main
                    // board's sender (_sender.Sender), but addressed to _ad[1 + idx].
                    ch.Sender = new NetV21CmdSender(_sender.Sender, _ad[1 + idx], _endianness, false);
                    idx++;
                }

                if (Config.RfType == RfType.TX)
                {
                    for (int i = 0; i < Config.ChannelsNum; ++i)
                    {
                        // In the TX role, each channel's configuration is expected to be a
                        // TxChannelConfig. The filters are copied only when the matching channel
                        // object is a TxOpticalChannel.
                        var chConfig = (TxChannelConfig)Config.ChannelsConfig[i];
                        if (Channels[i] is TxOpticalChannel txOptChannel)
                        {
                            txOptChannel.Filters = chConfig.Filters;
                            txOptChannel.IfbFilter = chConfig.IfbFilter;
                        }
                    }

                    // This flag is assigned only on this path, which runs when channels already
                    // exist.
                    IsPowerLineSupported = true;
                }
                else
                {
                    IsPowerLineSupported = false;
                }

                // The counter is reset because it was used above for the sender addresses. This
                // pass uses role-specific group names (TX/RX and DIAGNOSTIC_TX/DIAGNOSTIC_RX),
                // whereas CreateChannels used the TR and DIAGNOSTIC groups.
                idx = 0;
                foreach (OpticalChannel channel in OpticalChannels.Cast<OpticalChannel>())
                {
                    switch (Config.RfType)
                    {
                        case RfType.TX:
                            try
                            {
                                channel.SetUserParameters(DataList.Domains[0].Parameters.Where(x =>
                                    x.Value.GroupName == DataId.UserBasic.GroupNames.TX && x.Value.Index == idx));
                            }
                            catch (Exception ex)
                            {
                                Log.TraceException(ex);
                            }
                            try
                            {
                                channel.SetDiagnosticParameters(DataList.Domains[0].Parameters.Where(x =>
                                    x.Value.GroupName == DataId.UserBasic.GroupNames.DIAGNOSTIC_TX &&
                                    x.Value.Index == idx));
                            }
                            catch (Exception ex)
                            {
                                Log.TraceException(ex);
                            }

                            break;

                        case RfType.RX:
                            try
                            {
                                channel.SetUserParameters(DataList.Domains[0].Parameters.Where(x =>
                                    x.Value.GroupName == DataId.UserBasic.GroupNames.RX && x.Value.Index == idx));
                            }
                            catch (Exception ex)
                            {
                                Log.TraceException(ex);
                            }
                            // In the RX role, this call goes through SetDiagnosticParameters,
                            // as the TX branch does for its diagnostic group.
                            try
                            {
                                channel.SetDiagnosticParameters(DataList.Domains[0].Parameters.Where(x =>
                                    x.Value.GroupName == DataId.UserBasic.GroupNames.DIAGNOSTIC_RX &&
                                    x.Value.Index == idx));
                            }
                            catch (Exception ex)
                            {
                                Log.TraceException(ex);
                            }
                            break;
                    }

                    idx++;
                }


                // Every channel is asked to identify itself again after its parameter sets have
                // been replaced.
                foreach (OpticalChannel ch in OpticalChannels)
                {
                    ch.BrowseIdentify();
                }



                // In Wireless and Network browsing, ExecBrowse sends only the configuration read,
                // so the Who read is sent here, once the configuration reply has set up the
                // channels.
                if (BrowseData.Browsing)
                {
                    switch (_browseData.Mode)
                    {
                        case WDevice.BrowsingMode.Wireless:
                        case WDevice.BrowsingMode.Network:
                            SendCmd_ReadWho();
                            break;
                    }
                }
            }
            else
            {
                // First configuration: the channel type is chosen from the decoded role, not from
                // the model given to the constructor.
                switch (Config.RfType)
                {
                    case RfType.TX:
                        CreateChannels(WDevice.Device.BFLTX2);
                        break;
                    case RfType.RX:
                        CreateChannels(WDevice.Device.BFLRX2);
                        break;
                }

                // The scan input list is rebuilt from the new channels' Index values.
                // IPowerLineDevMaster.ScanInputIndexesList exposes this list.
                ScanInputIndexesList.Clear();
                foreach (OpticalChannel ch in OpticalChannels)
                {
                    ch.BrowseIdentify();

                    ScanInputIndexesList.Add(ch.Index);
                }

                if (BrowseData.Browsing)
                {
                    switch (_browseData.Mode)
                    {
                        case WDevice.BrowsingMode.Wireless:
                        case WDevice.BrowsingMode.Network:
                            SendCmd_ReadWho();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Positive responses go through three handlers in turn: the channel matching the source
        /// address, then DecodeRxMsg, then the base class. When none of them accepts the message,
        /// OnErrorResponse reports UNHANDLED_CMD. Otherwise OnDataChanged is raised unless raiseEvt
        /// was cleared. Negative responses are sorted by group and reported through
        /// OnErrorResponse, except bootloader and power-line errors that are passed on. The result
        /// is true only when a positive response was handled, or when a forwarded power-line reply
        /// was handled by its device.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            bool handled = false;
            bool raiseEvt = true;

            var msgV2 = msg as NETv21Msg;
            if (NetMsg.IsPositiveResponse(msgV2.ResponseCode))
            {
                try
                {
                    // Source 0 is the main board and gives -1, which skips the channels; source 1
                    // gives channel 0 and source 2 gives channel 1. A source beyond the channel
                    // count also skips to DecodeRxMsg.
                    var chIdx = msgV2.Header.Source - 1;
                    if (chIdx >= 0 && chIdx < OpticalChannels.Count)
                    {
                        handled = OpticalChannels[chIdx].HandleRxMsg(msgV2);
                    }

                    if (!handled)
                    {
                        handled = DecodeRxMsg(msgV2, out raiseEvt);
                        if (!handled)
                        {
                            handled = base.HandleRxMsg(msgV2);
                        }
                    }

                    if (!handled)
                    {
                        OnErrorResponse(msgV2, Msg.ParseError.UNHANDLED_CMD, null);
                    }
                    else
                    {
                        if (raiseEvt)
                        {
                            OnDataChanged((NETv21Msg.Group)msgV2.Header.Group, (NETv21Msg.Command)msgV2.Header.Command);
                        }
                    }
                }
                catch (MsgPayloadSizeException ex)
                {
                    // A payload size exception is reported as WRONG_PAYLOAD_SIZE and any other
                    // exception as RAISED_EX. Both are logged with the device's commercial name
                    // and passed to OnErrorResponse, and handled stays as it was before the throw.
                    Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
                    OnErrorResponse(msgV2, Msg.ParseError.WRONG_PAYLOAD_SIZE, ex);
                }
                catch (Exception ex)
                {
                    Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
                    OnErrorResponse(msgV2, Msg.ParseError.RAISED_EX, ex);
                }
            }
            else
            {
                // From here on the response code is not positive, so handled stays false on every
                // path except the power-line forwarding, which returns early.
                var group = (NETv21Msg.Group)msgV2.Header.Group;
                switch (group)
                {
                    case NETv21Msg.Group.Bootloader:
                        var cmdFw = (NETv21Msg.Command)msgV2.Header.Command;
                        switch (cmdFw)
                        {
                            case NETv21Msg.Command.Bootloader_Read:
                            case NETv21Msg.Command.Bootloader_Erase:
                            case NETv21Msg.Command.Bootloader_Write:
                            case NETv21Msg.Command.Bootloader_Exec:
                                // Bootloader error replies go to the upgrader while it is running.
                                // When it is not running they are dropped, without any error
                                // report.
                                if (_upgrader.Running)
                                {
                                    _upgrader.RxMsg(msg);
                                }
                                break;

                            default:
                                OnErrorResponse(msgV2, Msg.ParseError.UNHANDLED_CMD, null);
                                break;
                        }

                        break;

                    case NETv21Msg.Group.Plm:
                        if (msgV2.Header.Command == (byte)NETv21Msg.Command.Plm_Communication)
                        {
                            // A power-line communication reply with NET_ERROR is turned into a
                            // power-line message, and the input and device index it names select
                            // the device. For example, input 0 and device 2 reach
                            // PowerLineDevices[0][2]. Out-of-range indexes fall through silently.
                            // The early return also skips the remote forwarding at the end of this
                            // method.
                            if (msgV2.ResponseCode == NetMsg.RespCode.NET_ERROR)
                            {
                                var plm = PLMsg.CreateFromNetv2(msgV2, out byte input, out byte deviceIndex);
                                if (input < PowerLineDevices.Count && deviceIndex < PowerLineDevices[input].Count)
                                {
                                    return PowerLineDevices[input][deviceIndex].MainProcessor.HandleRxMsg(plm);
                                }
                            }
                            else
                            {
                                Log.Trace($"NOT HANDLED PLM ERROR: {msgV2.ResponseCode}");
                                OnErrorResponse(msgV2, Msg.ParseError.UNHANDLED_CMD, null);
                            }
                        }
                        else
                        {
                            OnErrorResponse(msgV2, Msg.ParseError.UNHANDLED_CMD, null);
                        }
                        break;

                    case NETv21Msg.Group.DataList:
                        var cmdData = (NETv21Msg.Command)msgV2.Header.Command;
                        switch (cmdData)
                        {
                            case NETv21Msg.Command.DataList_Data:
                            {
                                Exception ex = null;
                                // With at least 4 payload bytes the data list tries to identify
                                // the parameter, so that the error report can name it as
                                // domain.group.name. The exception is only passed to
                                // OnErrorResponse and is never thrown.
                                if (msgV2.PayloadSize >= 4)
                                {
                                    var param = DataList.GetParameterFromPayload(msgV2.Payload, 0);
                                    if (param != null)
                                    {
                                        ex = new Exception($"Parameter: {param.DomainName}.{param.GroupName}.{param.Name}");
                                    }
                                }

                                OnErrorResponse(msgV2, Msg.ParseError.UNHANDLED_CMD, ex);
                            }
                                break;

                            default:
                                OnErrorResponse(msgV2, Msg.ParseError.UNHANDLED_CMD, null);
                                break;
                        }

                        break;

                    default:
                        OnErrorResponse(msgV2, Msg.ParseError.UNHANDLED_CMD, null);
                        break;
                }
            }

            // Every message that reaches this point is also copied, in its original form, to the
            // remote server when the parent device is remotable.
            if (Parent is IRemotableDevice)
            {
                RemoteServer.Instance.DeviceReceivedData((WDevice)Parent, msg);
            }

            return handled;
        }

        /// <summary>
        /// Decodes main-board replies by group and command. handled starts true, and only the
        /// unknown or rejected cases clear it, which lets HandleRxMsg fall back to the base class.
        /// raiseEvt is set to true at entry and is not changed anywhere below.
        /// </summary>
        private bool DecodeRxMsg(NETv21Msg msg, out bool raiseEvt)
        {
            bool handled = true;
            raiseEvt = true;

            var group = (NETv21Msg.Group)msg.Header.Group;
            switch (group)
            {
                case NETv21Msg.Group.System:
                    var gw = (NETv21Msg.Command)msg.Header.Command;
                    switch (gw)
                    {
                        case NETv21Msg.Command.System_Status:
                        case NETv21Msg.Command.System_Status_Ext:
                            // Byte 0 selects the status group and byte 1 is used below as the
                            // length of the main status block, so these two reads need a payload
                            // of at least 2 bytes.
                            byte statusGroup = msg.Payload[0];
                            byte idx = msg.Payload[1];

                            // Only status group 1 is decoded into Status, starting after the two
                            // header bytes. Its pending flags then queue reads of the error and
                            // event lists, whose replies are System_Error and System_Event.
                            if (statusGroup == 1)
                            {
                                Status.SetFromPayload(msg.Payload, 2);
                                if (Status.ErrorsPending == true)
                                {
                                    SendCmd_ReadErrors();
                                }

                                if (Status.EventsPending == true)
                                {
                                    SendCmd_ReadEvents();
                                }
                            }

                            if (msg.Header.Command == (byte)NETv21Msg.Command.System_Status_Ext)
                            {
                                // In the extended status, the channel blocks follow the main
                                // block, and each SetStatus returns the number of bytes it
                                // consumed. For example, with byte 1 equal to 10 and a first
                                // channel consuming 6 bytes, channel 0 reads from offset 12 and
                                // channel 1 from offset 18.
                                int i = idx + 2;
                                foreach (OpticalChannel ch in OpticalChannels)
                                {
                                    i += ch.SetStatus(msg.Payload, i);
                                }
                            }

                            break;

                        case NETv21Msg.Command.System_AppVer:
                            // The version layout is picked from the payload size. The decoded
                            // version sets the two feature flags and then marks which data list
                            // parameters the target supports; BrowseMain later reads only
                            // parameters flagged IsSupportedByTarget.
                            _verMain = Version.CreateFromPayload(false, msg.Payload, 0, WDevice.Device.BFLX2, true,
                                Version.GetFormatFromSize(msg.PayloadSize));
                            IsLoraSupported = _verMain >= Version.CreateFromString("v100.2.0-rc1");
                            IsAgcSupported = _verMain >= Version.CreateFromString("v1.4.0-rc2");
                            DataList.VerifyParameterSupport(IsVersionSupported);
                            break;

                        case NETv21Msg.Command.System_Error:
                            // Error payloads are ignored while the node reports its bootloader as
                            // running, and when the payload is empty.
                            if (!_node.Who.IsBLRunning && msg.PayloadSize >= 1)
                            {
                                Errors.SetFromPayload(msg.Payload, 0);
                            }
                            break;

                        case NETv21Msg.Command.System_Event:
                            if (msg.PayloadSize >= 1)
                            {
                                Events.SetFromPayload(msg.Payload, 0);
                                // A power-on event triggers a fresh main browse, but without
                                // re-reading the power-line device list (updateAntennaDevices is
                                // false).
                                if (Events.Codes.Contains(Events.Code.PWR_ON))
                                {
                                    BrowseMain(false);
                                }
                            }
                            break;

                        case NETv21Msg.Command.System_Config:
                            // Config must be decoded first, because InitializeChannels reads
                            // RfType, ChannelsNum and ChannelsConfig from it.
                            Config.SetFromPayload(msg.Payload, 0);

                            InitializeChannels();
                            break;

                        case NETv21Msg.Command.System_SerialAux:
                            SerialBoard.SetFromPayload(msg.Payload, 0);
                            break;

                        default:
                            handled = false;
                            break;
                    }

                    break;

                case NETv21Msg.Group.DataList:
                    if (DataList != null)
                    {
                        var gd = (NETv21Msg.Command)msg.Header.Command;
                        switch (gd)
                        {
                            case NETv21Msg.Command.DataList_Ver:
                                DataList.Ver_SetFromPayload(msg.Payload, 0);
                                break;

                            case NETv21Msg.Command.DataList_Data:
                                // Parameter values arrive here, in reply to the data list reads
                                // sent by BrowseMain, ReadDiagnosticCommon and the
                                // SendCmd_DataListReadData overloads.
                                DataList.Data_SetFromPayload(msg.Payload, 0);
                                break;

                            default:
                                handled = false;
                                break;
                        }
                    }
                    break;

                case NETv21Msg.Group.Control:
                    switch ((NETv21Msg.Command)msg.Header.Command)
                    {
                        case NETv21Msg.Command.Control_Autostatus:
                            AutoStatus.SetFromPayload(msg.Payload, 0);
                            break;

                        // Save replies are accepted without any decoding.
                        case NETv21Msg.Command.Control_Save:
                            break;

                        default:
                            handled = false;
                            break;
                    }

                    break;

                case NETv21Msg.Group.Plm:
                    // Power-line replies are decoded only in the TX role, which is the role where
                    // IsPowerLineSupported is set to true.
                    if (Config.RfType == RfType.TX)
                    {
                        handled = HandlePlmRxMsg(msg);
                    }

                    break;

                case NETv21Msg.Group.Bootloader:
                    var cmdFw = (NETv21Msg.Command)msg.Header.Command;
                    switch (cmdFw)
                    {
                        case NETv21Msg.Command.Bootloader_Read:
                        case NETv21Msg.Command.Bootloader_Erase:
                        case NETv21Msg.Command.Bootloader_Write:
                        case NETv21Msg.Command.Bootloader_Exec:
                            // Positive bootloader replies are consumed by the upgrader while it
                            // runs. Otherwise handled is cleared, so the base class gets a chance
                            // to handle them.
                            if (_upgrader.Running)
                            {
                                _upgrader.RxMsg(msg);
                            }
                            else
                            {
                                handled = false;
                            }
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

        private void UserBasicParameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Opens the session with the browse password before the base browse runs. What follows
        /// depends on the mode. Download sends a second open. Direct browsing on a device with no
        /// product version switches to Update mode and reads only the configuration; otherwise it
        /// reads everything, including each channel's board data. Wireless and Network read the
        /// configuration, and the rest follows from the configuration reply through
        /// InitializeChannels.
        /// </summary>
        protected override void ExecBrowse()
        {
            SendCmd_Open(_browseData.Password);

            base.ExecBrowse();

            switch (_browseData.Mode)
            {
                case WDevice.BrowsingMode.Download:
                    SendCmd_Open(_browseData.Password);
                    break;

                case WDevice.BrowsingMode.Direct:
                    if (_device.ProductVer == null)
                    {
                        // The mode is changed before the configuration read, so the second switch
                        // below sends a Who read, because Update is not Wireless or Network.
                        _browseData.Mode = WDevice.BrowsingMode.Update;
                        SendCmd_ReadConfig();
                    }
                    else
                    {
                        BrowseMain();
                        SendCmd_ReadSerialAux();
                        ReadDiagnosticCommon();
                        ReadTxDiagnosticCommon();
                        ReadRxDiagnosticCommon();
                        foreach (var ch in OpticalChannels)
                        {
                            ch.BrowseBoardData();
                        }

                        // The power-line timeout read comes last, after all the main-board and
                        // channel reads of a Direct browse have been queued.
                        SendCmd_ReadPlmCommunicationTimeout();
                    }

                    break;

                case WDevice.BrowsingMode.Wireless:
                case WDevice.BrowsingMode.Network:
                    SendCmd_ReadConfig();
                    break;
            }

            switch (_browseData.Mode)
            {
                case WDevice.BrowsingMode.Wireless:
                case WDevice.BrowsingMode.Network:
                    break;

                default:
                    SendCmd_ReadWho(); // For all default browse mode
                    break;
            }
        }

        /// <summary>
        /// Queues the extended status read, one data list read per readable parameter the target
        /// supports, each channel's browse, and the power-line discovery reads. The device list is
        /// requested only when updateAntennaDevices is true, and the power-on event path passes
        /// false.
        /// </summary>
        private void BrowseMain(bool updateAntennaDevices = true)
        {
            SendCmd_ReadStatusExt();

            foreach (Parameter param in UserParameters.Values)
            {
                if (param.IsReadable && param.IsSupportedByTarget)
                {
                    _sender.SendCmd_DataListReadData(param);
                }
            }

            foreach (var ch in OpticalChannels)
            {
                ch.Browse();
            }
            SendCmd_ReadPlmDiscovery();
            SendCmd_ReadPlmDiscoveryMode();

            if (updateAntennaDevices)
            {
                SendCmd_ReadPlmGetDevices();
            }
        }

        /// <summary>
        /// The data list comes from an XML resource embedded in this assembly. A missing resource
        /// leaves the data list empty without an error, while a load failure is logged and may
        /// leave it partly filled.
        /// </summary>
        private void LoadDataList()
        {
            var thisAssembly = GetType().Assembly;
            DataList = new Brarolio.Core.DataList.DataList(null);

            const string xml = "SeldeVo.BFLx2.DL.22a.xml";

            Stream stream = thisAssembly.GetManifestResourceStream(xml);
            try
            {
                if (stream != null)
                    DataList.LoadFromXml(stream);
            }
            catch (Exception ex)
            {
                Log.TraceException(ex);
            }
        }
        /// <summary>
        /// This and the following command wrappers cast _sender to NetV21CmdSender, which holds
        /// because the Sender setter always creates one for the main-board address.
        /// </summary>
        public void SendCmd_ReadWho()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadWho();
        }

        public void SendCmd_ReadStatusExt()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadStatusExt(CommMgr.TxPriorityLevel.Medium);
        }

        public void SendCmd_ReadStatus()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadStatus(CommMgr.TxPriorityLevel.Medium);
        }

        public void SendCmd_ReadErrors()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadErrors();
        }

        public void SendCmd_ReadEvents()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadEvents();
        }

        public void SendCmd_ReadConfig()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadConfig();
        }

        public void SendCmd_ReadSerialAux()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadSerialAux();
        }

        public void SendCmd_ReadAutoStatus()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadAutoStatus();
        }

        /// <summary>
        /// A disable request is dropped when the device is reached through the slave manager, and
        /// enabling with a 0 ms period throws before anything is sent. For example, (false, 0) on a
        /// slave-managed device does nothing, while (true, 0) throws InvalidParamException.
        /// </summary>
        public void SendCmd_WriteAutoStatus(bool enabled, int ms = 0)
        {
            if (!enabled && _device.IsConnectedThroughSlaveManager)
                return;

            if (enabled && ms == 0)
                throw new InvalidParamException("Can't enable autostatus with 0 ms period.");
            ((NetV21CmdSender)_sender).SendCmd_WriteAutoStatus(enabled, ms);
        }

        public void SendCmd_SaveAllParam()
        {
            ((NetV21CmdSender)_sender).SendCmd_SaveAllParams();
        }

        public void SendCmd_WriteActCodeSet(byte[] code)
        {
            ((NetV21CmdSender)_sender).SendCmd_WriteActCodeSet(code);
        }

        /// <summary>
        /// The data list read and write overloads take either parameter type, and each one passes
        /// straight to the main-board sender, so these calls always address the main board.
        /// </summary>
        public void SendCmd_DataListReadData(SeldeVo.DataList.Parameter parameter)
        {
            _sender.SendCmd_DataListReadData(parameter);
        }

        public void SendCmd_DataListReadData(Brarolio.Core.DataList.Parameter parameter)
        {
            _sender.SendCmd_DataListReadData(parameter);
        }

        public void SendCmd_DataListWriteData(SeldeVo.DataList.Parameter parameter, string value)
        {
            _sender.SendCmd_DataListWriteData(parameter, value);
        }

        public void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, string value)
        {
            _sender.SendCmd_DataListWriteData(parameter, value);
        }

        public void SendCmd_DataListWriteData(SeldeVo.DataList.Parameter parameter, double value)
        {
            _sender.SendCmd_DataListWriteData(parameter, value);
        }

        public void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, double value)
        {
            _sender.SendCmd_DataListWriteData(parameter, value);
        }

        /// <summary>
        /// The byte-array write overloads are virtual, unlike the string and double ones, so a
        /// subclass can change how raw data is written.
        /// </summary>
        public virtual void SendCmd_DataListWriteData(SeldeVo.DataList.Parameter parameter, byte[] data)
        {
            _sender.SendCmd_DataListWriteData(parameter, data);
        }

        public virtual void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, byte[] data)
        {
            _sender.SendCmd_DataListWriteData(parameter, data);
        }

        public override void SaveAllParameters()
        {
            // The device's Control_Save reply is accepted by DecodeRxMsg without decoding any
            // payload.
            SendCmd_SaveAllParam();
        }

        public IFwUpdater FwUpdateManager
        {
            get
            {
                // Returns the same upgrader instance for the whole life of this processor.
                return _upgrader;
            }
        }

        /// <summary>
        /// Looks the code up in the static table; for example, 226 gives "Main board high
        /// temperature". An unknown code is logged with the commercial name and the serial number,
        /// and gives an empty string.
        /// </summary>
        public string GetAlarmDescription(int code)
        {
            if (AlarmsCollection.ContainsKey(code))
            {
                return AlarmsCollection[code].Description;
            }

            Log.AddToLog(string.Format("{0} [{1}] can't find device alarm code {2}.", WDevice.GetCommercialName(_device.DeviceModel), _device.Serial, code));
            return string.Empty;
        }

        public string GetInputName(int input)
        {
            // The integer is cast to AntennaInput before the lookup, so only the two mapped inputs
            // give a letter.
            if (_antennaNames.ContainsKey((AntennaInput)input))
            {
                return _antennaNames[(AntennaInput)input];
            }

            return string.Empty;
        }

        /// <summary>
        /// Setting the transport rebuilds the main-board sender at _ad[0], and gives every existing
        /// channel a new sender at the next address: channel 0 at _ad[1] and channel 1 at _ad[2].
        /// </summary>
        public override Sender Sender
        {
            set
            {
                _sender = new NetV21CmdSender(value, _ad[0], _endianness, false);

                int chIdx = 1;
                foreach (OpticalChannel ch in OpticalChannels)
                {
                    ch.Sender = new NetV21CmdSender(value, _ad[chIdx++], _endianness, false);
                }
            }
        }

        /// <summary>
        /// The reads are queued on a thread-pool task, so this returns at once. Each diagnostic
        /// parameter of the main board is requested from the main-board address.
        /// </summary>
        public void ReadDiagnosticCommon()
        {
            Task.Run(() =>
            {
                foreach (var p in DiagnosticParameters.Values)
                {
                    _sender.SendCmd_DataListReadData(p);
                }
            });
        }

        /// <summary>
        /// Used only in the TX role. For each channel, it calls ReadDiagnostic once for each entry
        /// in that channel's DiagnosticParameters.
        /// </summary>
        public void ReadTxDiagnosticCommon()
        {
            if (Config.RfType == RfType.TX)
            {
                foreach (var ch in OpticalChannels)
                {
                    foreach (Parameter p in ch.DiagnosticParameters.Values)
                    {
                        ch.ReadDiagnostic();
                    }
                }
            }
        }

        /// <summary>
        /// Used only in the RX role. Each channel reads its own diagnostics through its own sender.
        /// </summary>
        public void ReadRxDiagnosticCommon()
        {
            if (Config.RfType == RfType.RX)
            {
                foreach (var ch in OpticalChannels)
                {
                    ch.ReadDiagnostic();
                }
            }
        }

        /// <summary>
        /// Filters the main-board user parameters by group name and queues their reads on a
        /// background task.
        /// </summary>
        private void ReadDiagnosticGroup(string groupName)
        {
            Task.Run(() =>
            {
                foreach (Parameter p in UserParameters.Values.Where(x => x.GroupName == groupName))
                {
                    _sender.SendCmd_DataListReadData(p);
                }
            });
        }

        /// <summary>
        /// The three antenna types HA, IA and LA all become the same device class, built on the
        /// parent device and given the channel, diversity, bus ID and index reported by the power
        /// line. Any other type throws MsgPayloadDataException.
        /// </summary>
        protected override PLDevice CreatePlmDevice(PLDevice.Type type, byte ch, byte diversity, uint busId, byte index)
        {
            PLDevice device = null;
            switch (type)
            {
                case PLDevice.Type.HA:
                case PLDevice.Type.IA:
                case PLDevice.Type.LA:
                    xFA.xFA ant = new xFA.xFA(Parent);
                    ant.Channel = ch;
                    ant.Diversity = diversity;
                    ant.BusID = busId;
                    ant.Index = index;
                    device = ant;
                    break;

                default:
                    throw new MsgPayloadDataException("Unknown power line device.");
            }

            return device;
        }

        /// <summary>
        /// Builds a new list on every call, so the InitializeChannels code that indexes Channels[i]
        /// inside its loop creates a fresh copy on each pass.
        /// </summary>
        public override List<Channel> Channels
        {
            get
            {
                return OpticalChannels.Cast<Channel>().ToList();
            }
        }

        /// <summary>
        /// Runs once, before the first use of the class, and covers alarm codes 192 to 237 in
        /// order.
        /// </summary>
        static Proc()
        {
            AlarmsCollection alarmsCollection = new AlarmsCollection();
            alarmsCollection.Add(192, new Alarm { Code = 192, Description = "Board not supported" });
            alarmsCollection.Add(193, new Alarm { Code = 193, Description = "MB E2 SYS not calibrated" });
            alarmsCollection.Add(194, new Alarm { Code = 194, Description = "MB E2 SYS area 1 not valid" });
            alarmsCollection.Add(195, new Alarm { Code = 195, Description = "MB E2 SYS area 2 not valid" });
            alarmsCollection.Add(196, new Alarm { Code = 196, Description = "MB E2 SYS not valid" });
            alarmsCollection.Add(197, new Alarm { Code = 197, Description = "MB E2 ETH not calibrated" });
            alarmsCollection.Add(198, new Alarm { Code = 198, Description = "MB E2 ETH area 1 not valid" });
            alarmsCollection.Add(199, new Alarm { Code = 199, Description = "MB E2 ETH area 2 not valid" });
            alarmsCollection.Add(200, new Alarm { Code = 200, Description = "MB E2 ETH not valid" });
            alarmsCollection.Add(201, new Alarm { Code = 201, Description = "MB E2 USR not valid" });
            alarmsCollection.Add(202, new Alarm { Code = 202, Description = "MB E2 self test failed" });
            alarmsCollection.Add(203, new Alarm { Code = 203, Description = "MB E2 self test failed" });
            alarmsCollection.Add(204, new Alarm { Code = 204, Description = "AUX board not detected" });
            alarmsCollection.Add(205, new Alarm { Code = 205, Description = "AUX E2 SYS not calibrated" });
            alarmsCollection.Add(206, new Alarm { Code = 206, Description = "AUX E2 SYS area 1 not valid" });
            alarmsCollection.Add(207, new Alarm { Code = 207, Description = "AUX E2 SYS area 2 not valid" });
            alarmsCollection.Add(208, new Alarm { Code = 208, Description = "AUX E2 SYS not valid" });
            alarmsCollection.Add(209, new Alarm { Code = 209, Description = "AUX E2 CAL not calibrated" });
            alarmsCollection.Add(210, new Alarm { Code = 210, Description = "AUX E2 CAL area 1 not valid" });
            alarmsCollection.Add(211, new Alarm { Code = 211, Description = "AUX E2 CAL area 2 not valid" });
            alarmsCollection.Add(212, new Alarm { Code = 212, Description = "AUX E2 CAL not valid" });
            alarmsCollection.Add(213, new Alarm { Code = 213, Description = "AUX E2 self test failed" });
            alarmsCollection.Add(214, new Alarm { Code = 214, Description = "AUX TMP100 failed" });
            alarmsCollection.Add(215, new Alarm { Code = 215, Description = "AUX attenuator failed" });
            alarmsCollection.Add(216, new Alarm { Code = 216, Description = "AUX I/O expander failed" });
            alarmsCollection.Add(217, new Alarm { Code = 217, Description = "AUX MIPI failed" });
            alarmsCollection.Add(218, new Alarm { Code = 218, Description = "AUX RF switch failed" });
            alarmsCollection.Add(219, new Alarm { Code = 219, Description = "Input voltage out of range" });
            alarmsCollection.Add(220, new Alarm { Code = 220, Description = "Input voltage user low" });
            alarmsCollection.Add(221, new Alarm { Code = 221, Description = "DC supply +1.1V fault" });
            alarmsCollection.Add(222, new Alarm { Code = 222, Description = "DC supply +3.3V fault" });
            alarmsCollection.Add(223, new Alarm { Code = 223, Description = "DC supply +5V fault" });
            alarmsCollection.Add(224, new Alarm { Code = 224, Description = "DC supply -5V fault" });
            alarmsCollection.Add(225, new Alarm { Code = 225, Description = "DC supply +12.6V fault" });
            alarmsCollection.Add(226, new Alarm { Code = 226, Description = "Main board high temperature" });
            alarmsCollection.Add(227, new Alarm { Code = 227, Description = "SFP module fault" });
            alarmsCollection.Add(228, new Alarm { Code = 228, Description = "SFP module Loss Of Signal" });
            alarmsCollection.Add(229, new Alarm { Code = 229, Description = "AUX board High temperature" });
            alarmsCollection.Add(230, new Alarm { Code = 230, Description = "Link Antenna fault (short circuit)" });
            alarmsCollection.Add(231, new Alarm { Code = 231, Description = "Link Antenna Current" });
            alarmsCollection.Add(232, new Alarm { Code = 232, Description = "Link RF Overload" });
            alarmsCollection.Add(233, new Alarm { Code = 233, Description = "Link Laser fault" });
            alarmsCollection.Add(234, new Alarm { Code = 234, Description = "Link Optical power lost" });
            alarmsCollection.Add(235, new Alarm { Code = 235, Description = "Link Low optical power" });
            alarmsCollection.Add(236, new Alarm { Code = 236, Description = "Link High optical power" });
            alarmsCollection.Add(237, new Alarm { Code = 237, Description = "Link Overload optical power" });
            AlarmsCollection = alarmsCollection;
        }
        /// <summary>
        /// The power-line interface events add and remove handlers directly on the base class
        /// events.
        /// </summary>
        event ScanRunInfoEventHandler IPowerLineDevMaster.ScanRunInfo { add => base.ScanRunInfo += value; remove => base.ScanRunInfo -= value; }

        event ActivityEventHandler IPowerLineDevMaster.Activity { add => base.Activity += value; remove => base.Activity -= value; }
        /// <summary>
        /// These interface properties expose the inherited power-line state, so interface callers
        /// see the same objects as this class.
        /// </summary>
        SeldeVo.U16Data IPowerLineDevMaster.PlmTimeout => this.PlmTimeout;

        BoolData IPowerLineDevMaster.IsPwrLineDeviceScaRunning => this.IsPwrLineDeviceScaRunning;

        PowerLineDevices IPowerLineDevMaster.PowerLineDevices => this.PowerLineDevices;

        List<int> IPowerLineDevMaster.ScanInputIndexesList => this.ScanInputIndexesList;

        /// <summary>
        /// Each interface method forwards to the member of the same name, so callers holding only
        /// an IPowerLineDevMaster reach the same commands as callers holding a Proc.
        /// </summary>
        void IPowerLineDevMaster.SendCmd_ReadPlmDiscoveryMode()
        {
            this.SendCmd_ReadPlmDiscoveryMode();
        }

        void IPowerLineDevMaster.SendCmd_WritePlmDiscoveryMode(AntennaScanMode.Mode mode)
        {
            this.SendCmd_WritePlmDiscoveryMode(mode);
        }

        void IPowerLineDevMaster.SendCmd_ReadPlmCommunicationTimeout()
        {
            this.SendCmd_ReadPlmCommunicationTimeout();
        }

        void IPowerLineDevMaster.SendCmd_WritePlmCommunicationTimeout(ushort value)
        {
            this.SendCmd_WritePlmCommunicationTimeout(value);
        }

        void IPowerLineDevMaster.SendCmd_ReadPlmGetDevices()
        {
            this.SendCmd_ReadPlmGetDevices();
        }

        void IPowerLineDevMaster.SendCmd_ReadPlmDiscovery()
        {
            this.SendCmd_ReadPlmDiscovery();
        }

        void IPowerLineDevMaster.SendCmd_WriteAntennaScanStart(byte channel)
        {
            this.SendCmd_WriteAntennaScanStart(channel);
        }

        void IPowerLineDevMaster.SendCmd_WriteAntennaScanStop()
        {
            this.SendCmd_WriteAntennaScanStop();
        }

        void IPowerLineDevMaster.SendCmd_ReadPlmDiscoveryInfo()
        {
            this.SendCmd_ReadPlmDiscoveryInfo();
        }

        void IPowerLineDevMaster.SendCmd_ReadPlmDeviceInfo(int channel, int deviceIndex)
        {
            this.SendCmd_ReadPlmDeviceInfo(channel, deviceIndex);
        }

        void IPowerLineDevMaster.SendCmd_WritePlmClearMemory(byte input)
        {
            this.SendCmd_WritePlmClearMemory(input);
        }
    }
}
