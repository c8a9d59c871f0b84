/*
 * Drives one MTP60 unit over the NETv21 protocol: it sends read and write commands, decodes the
 * replies into cached state, and exposes that state through the device interfaces the class
 * implements. Received messages go through HandleRxMsg. Positive replies are tried first by the
 * single Transmitter, then by DecodeRxMsg here, then by the base Processor. Negative replies are
 * either dropped or reported as errors, depending on group and command. Browsing starts in
 * ExecBrowse and fans out into command batches whose replies later fill Status, Config, the data
 * list parameters and the power and battery tables. The channel memory manager exists only after
 * the first System_Config reply, and the Sender setter must run before any SendCmd method, because
 * those methods cast _sender to NetV21CmdSender.
 */
using Newtonsoft.Json;
using Brarolio.Core.DataList;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Norberio.Common;
using Norberio.Physical;
using static Norberio.Physical.CommMgr;
using Norberio.Protocol;
using Norberio.Transport;
using static Norberio.Protocol.NETv21Msg;

using SeldeVo.MTP61;

namespace SeldeVo.MTP60
{
    using Log = Norberio.Common.Log;
    using Common = Norberio.Common;

    public class Proc : Processor, IChMemMgr, IChMemProcessor, IFwUpdateDevice, ILiveControl, IDataListSupported, IAlarmGetter
    {
        /// <summary>
        /// Shared by every instance; the static constructor fills it once with the fixed alarm
        /// codes and descriptions that GetAlarmDescription looks up.
        /// </summary>
        private static readonly AlarmsCollection AlarmsCollection;
        /// <summary>
        /// Sets how many PwrProfile objects the constructor creates; IsNarrowModAllowed and
        /// IsWideModAllowed index PwrProfiles with the current PWR_PROFILE value.
        /// </summary>
        public const int PWR_PROFILES_NUM = 4;
        /// <summary>
        /// Sets how many BatteryProfile entries the constructor creates, with Index values 0 to 5;
        /// SaveBatteryProfile compares its index argument against this constant.
        /// </summary>
        public const int BATTERY_PROFILE_NUM = 6;
        /// <summary>
        /// Created in the constructor and returned as FwUpdateManager; DecodeRxMsg passes it
        /// bootloader replies only while its Running flag is set.
        /// </summary>
        private Netv21FwUpgrader _upgrader;
        /// <summary>
        /// Remains null until the first System_Config reply, because its group and channel counts
        /// come from that reply; every channel memory member below forwards to it.
        /// </summary>
        private ChMemMgr _chMemWrManager;
        public Transmitter Transmitter;

        /// <summary>
        /// Holds only Transmitter; it backs TunableChannels and Channels and the event-driven
        /// re-identify in DecodeRxMsg.
        /// </summary>
        private List<Transmitter> _transmitters;

        public Brarolio.Core.DataList.DataList DataList { get; private set; }

        /// <summary>
        /// Parameters cached by message request loop.
        /// </summary>
        public Parameters Parameters { get; internal set; }
        /// <summary>
        /// Power profile secondary list parameters cached by message request loop.
        /// </summary>
        public Parameter[] PwrProfileParameters { get; internal set; }

        /// <summary>
        /// Status and Config are built in little-endian order as field initialisers, before the
        /// constructor body runs, so they exist before any reply arrives.
        /// </summary>
        public MainStatus Status = new MainStatus(WDevice.Endianness.Little);
        public Config Config = new Config(WDevice.Endianness.Little);
        public AutoStatus AutoStatus { get; private set; }
        public Errors Errors { get; private set; }
        public Events Events { get; private set; }
        public EnabledNR EnabledNR { get; private set; }
        public List<PwrProfile> PwrProfiles { get; private set; }
        public PowerTable PowerTable { get; private set; }
        public List<BatteryProfile> BatteryAAProfiles { get; private set; }

        private List<Parameter> _powerProfileParameters = new List<Parameter>();
        /// <summary>
        /// Each parameter in this list is read back during a full browse by BrowseBatteryProfile.
        /// </summary>
        public List<Parameter> BatteryProfileParameters = new List<Parameter>();

        public readonly PresetsCollection Presets = new PresetsCollection(Version.CreateFromString("1.0.0"));

        /// <summary>
        /// One transmitter shares the unit's NETv21 address. Parameters are the single and index 0 entries of
        /// the data list's first domain, shared with the transmitter. The channel memory manager is
        /// built when the config reply gives the group and channel counts.
        /// </summary>
        public Proc(WDevice device)
            : base(device, ConnectionData.ApplicationProtocol.NETv21, new byte[] { 0 }, new List<DeviceMemory>(), WDevice.Endianness.Little, WDevice.Device.MTP60)
        {
            // The tables use the endianness the base constructor stored, so they decode payloads
            // in the same byte order as Status and Config.
            AutoStatus = new AutoStatus(_endianness);
            Errors = new Errors();
            Events = new Events();
            PowerTable = new PowerTable(_endianness);
            PwrProfiles = new List<PwrProfile>();
            // Fills the profile lists up front, so the index-based lookups in the range checks and
            // the save code never hit an empty list.
            for (int i = 0; i < PWR_PROFILES_NUM; i++)
                PwrProfiles.Add(new PwrProfile(_endianness));
            BatteryAAProfiles = new List<BatteryProfile>();
            for (int i = 0; i < BATTERY_PROFILE_NUM; i++)
                BatteryAAProfiles.Add(new BatteryProfile { Index = i });
            // The transmitter uses the unit's first address entry; the Sender setter later gives
            // it its own command sender at that same address.
            Transmitter = new Transmitter(this, _ad[0], _endianness);
            _transmitters = new List<Transmitter> { Transmitter };
            _upgrader = new Netv21FwUpgrader(this);

            // Must run before the Parameters cache is built, because the cache is read from
            // DataList.Domains.
            LoadDataList();
            Parameters = new Parameters();
            // When the embedded resource is missing or fails to parse, domain 0 is absent, so
            // Parameters stays empty and no DataList read is sent for it in BrowseMain.
            if (DataList.Domains.ContainsKey(0))
            {
                // Only entries with Index 0 or below are kept, so indexed copies of a parameter
                // (Index 1, 2, ...) are left out; the cache is keyed by parameter ID, so a later
                // entry with the same ID replaces an earlier one.
                foreach (Parameter p in DataList.Domains[0].Parameters.Values.Where(x => x.Index <= 0))
                    Parameters[(uint)p.ID] = p;
            }
            // The transmitter receives the same Parameters instance, so values decoded by either
            // object are seen by both.
            Transmitter.SetParameters(Parameters);
            // Change notifications are wired only when the data list produced at least one cached
            // parameter.
            if (Parameters.Count > 0)
                Transmitter.AttachParametersPropertyChangedEvent();
            // Once a browse finishes, the maximum power is calculated if no value is set yet.
            BrowseCompleted += Proc_BrowseCompleted;
        }

        private void LoadPresetParameter(int index)
        {
            // Freeze and Mixer are same for all presets (lockable)
            foreach (KeyValuePair<uint, Parameter> p in DataList.Domains[0].Parameters.Where(x => x.Value.Index == index
                            && (x.Value.ID >= 1024 && x.Value.ID <= 1051)).ToList())
            {
                switch (p.Value.ID)
                {
                    case (int)ReqID.RX_FREEZE:
                    case (int)ReqID.FUNCTION_BUTTON:
                    case (int)ReqID.SPECIAL_FUNCTIONS:
                    default:
                        break;
                }
            }
        }

        #region receive messages

        /// <summary>
        /// Returns true only for a positive reply that some handler consumed; for a negative
        /// response code isHandled is never set, so the method returns false after the switch below
        /// decides whether to report an error.
        /// </summary>
        public override bool HandleRxMsg(Msg mgs)
        {
            bool isHandled = false;
            bool raiseEvt = true;
            // The header group and command bytes are read from this NETv21 view of the incoming
            // message.
            NETv21Msg msg = mgs as Norberio.Protocol.NETv21Msg;
            if(NetMsg.IsPositiveResponse(msg.ResponseCode))
            {

                try
                {
                    // Handlers are tried in a fixed order, transmitter first, then the
                    // device-level decoder, then the base class; the first one that returns true
                    // ends the chain.
                    isHandled = Transmitter.HandleRxMsg(msg);

                    if (isHandled == false)
                    {
                        // DecodeRxMsg can clear raiseEvt, for example when the channel memory
                        // manager consumes a reply itself, so OnDataChanged is then skipped even
                        // though the message was handled.
                        isHandled = DecodeRxMsg(msg, out raiseEvt);

                        if (isHandled == false)
                        {
                            isHandled = base.HandleRxMsg(msg);
                        }

                    }

                    // A positive reply that no handler accepted is reported as UNHANDLED_CMD, and
                    // no data-changed event is raised.
                    if (isHandled == false)
                    {
                        OnErrorResponse(msg, Msg.ParseError.UNHANDLED_CMD, null);
                    }
                    else
                    {
                        // Listeners are notified with the group and command of the reply, so they
                        // can refresh only the affected data.
                        if (raiseEvt)
                        {
                            OnDataChanged((Group)msg.Header.Group, (Command)msg.Header.Command);
                        }
                    }

                }
                catch (Common.Exceptions.MsgPayloadSizeException e)
                {
                    // A payload of the wrong length is logged under the device's commercial name
                    // and reported as WRONG_PAYLOAD_SIZE; any other exception thrown while
                    // decoding is reported as RAISED_EX.
                    Log.TraceException(e, WDevice.GetCommercialName(_device.DeviceModel));

                    OnErrorResponse(msg, Msg.ParseError.WRONG_PAYLOAD_SIZE, e);
                }
                catch (Exception e)
                {
                    Log.TraceException(e, WDevice.GetCommercialName(_device.DeviceModel));

                    OnErrorResponse(msg, Msg.ParseError.RAISED_EX, e);
                }
            }
            else
            {
                // Negative replies: commands listed with an empty case are dropped silently, and
                // every other group and command combination is passed to OnErrorResponse as
                // UNHANDLED_CMD.
                switch ((Group)msg.Header.Group)
                {
                    // Negative replies to Who, Open, Close and Ping are not reported as errors.
                    case Group.System:
                        switch ((NETv21Msg.Command)msg.Header.Command)
                        {
                            case NETv21Msg.Command.System_Who:
                            case NETv21Msg.Command.System_Open:
                            case NETv21Msg.Command.System_Close:
                            case NETv21Msg.Command.System_Ping:
                                break;
                            default:
                                OnErrorResponse(msg, Msg.ParseError.UNHANDLED_CMD, null);
                                break;
                        }
                        break;

                    case Group.Prs:
                        OnErrorResponse(msg, Msg.ParseError.UNHANDLED_CMD, null);
                        break;

                    case Group.DataList:
                        {
                            switch ((Command)msg.Header.Command)
                            {
                                // For a refused DataList read or write, the failing parameter is
                                // identified from the first payload bytes when at least 4 are
                                // present, and its domain.group.name path is attached as the
                                // exception text.
                                case Command.DataList_Ver:
                                case Command.DataList_Data:
                                    {
                                        Exception exception = null;
                                        if (msg.PayloadSize >= 4)
                                        {
                                            Parameter parameter = DataList.GetParameterFromPayload(msg.Payload, 0);
                                            if (parameter != null)
                                            {
                                                exception = new Exception("Parameter: " + parameter.DomainName + "." + parameter.GroupName + "." + parameter.Name);
                                            }
                                        }
                                        // When the payload is shorter than 4 bytes or no parameter
                                        // matches, the error is reported with a null exception.
                                        OnErrorResponse(msg, Msg.ParseError.UNHANDLED_CMD, exception);
                                    }
                                    break;
                                default:
                                    OnErrorResponse(msg, Msg.ParseError.UNHANDLED_CMD, null);
                                    break;
                            }
                        }
                        break;

                    // A refused autostatus command is dropped silently; any other Control command
                    // is reported.
                    case Group.Control:
                        switch ((NETv21Msg.Command)msg.Header.Command)
                        {
                            case Command.Control_Autostatus:
                                break;
                            default:
                                OnErrorResponse(msg, Msg.ParseError.UNHANDLED_CMD, null);
                                break;
                        }

                        break;

                    case Group.ChannelMemory:
                        OnErrorResponse(msg, Msg.ParseError.UNHANDLED_CMD, null);
                        break;

                    // Negative replies to the four bootloader commands are not reported here.
                    case Group.Bootloader:
                        switch ((Command)msg.Header.Command)
                        {
                            case Command.Bootloader_Write:
                            case Command.Bootloader_Erase:
                            case Command.Bootloader_Read:
                            case Command.Bootloader_Exec:
                                break;
                            default:
                                OnErrorResponse(msg, Msg.ParseError.UNHANDLED_CMD, null);
                                break;
                        }
                        break;

                    default:
                        OnErrorResponse(msg, Msg.ParseError.UNHANDLED_CMD, null);
                        break;
                }
            }
            // For negative responses this is always false.
            return isHandled;
        }

        /// <summary>
        /// Especial handing for large message types 
        /// </summary>
        private bool DecodeRxMsg(NETv21Msg msg, out bool raiseEvt)
        {
            // Starts at true and is set to false in each default branch, so a command is handled
            // only if some case below accepts it.
            bool isHandled = true;
            raiseEvt = true;

            switch ((Group)msg.Header.Group)
            {
                case Group.System:

                    switch ((NETv21Msg.Command)msg.Header.Command)
                    {
                        case NETv21Msg.Command.System_Status:
                        case NETv21Msg.Command.System_Status_Ext:

                            // The main status block always sits at the start of the payload;
                            // PAYLOAD_SIZE marks where any extended data begins.
                            Status.SetFromPayload(msg.Payload, 0);
                            int payloadOffset = MainStatus.PAYLOAD_SIZE;

                            // A pending flag triggers a read of the error or event list; the
                            // replies are decoded by the System_Error and System_Event cases
                            // below.
                            if (Status.ErrorsPending)
                                SendCmd_ReadErrors(); // if ERR_PENDING read errors to clear error
                            if (Status.EventsPending)
                                SendCmd_ReadEvents(); // if ERR_PENDING read errors to clear error

                            // Only the extended status carries the transmitter's status after the
                            // main block; SetStatus returns the number of bytes it consumed, and
                            // that count moves the offset forward.
                            if (msg.Header.Command == (byte)NETv21Msg.Command.System_Status_Ext)
                            {
                                payloadOffset += Transmitter.SetStatus(msg.Payload, payloadOffset, StreamingNotify);
                            }

                            break;

                        case NETv21Msg.Command.System_AppVer:
                            // The application version's format is chosen from the payload size,
                            // and the version is parsed with the JP profile update flag set.
                            _verMain = Version.CreateFromPayload(false, msg.Payload, 0, WDevice.Device.MTP60, update_JPProfile: true, Version.GetFormatFromSize(msg.PayloadSize, 1));

                            //Set if service supported
                            if (_device is MTP60 device)
                            {
                                // Service support is true when the main version is 1.6.0 or
                                // higher; for example 1.5.9 gives false and 1.6.0 gives true.
                                device.IsServiceSupportedByTargetDevice = _verMain >= Version.CreateFromString("1.6.0", false);
                                // The test list is rebuilt on each version reply, so repeated
                                // replies never add duplicate entries; the single test is given
                                // whether the unit's localization equals "JP".
                                device.AvailableTests.Clear();
                                device.AvailableTests.Add(new ServiceTest(0, "JP profile", "",
                                    _device.DeviceID.Localization.Equals("JP"),"<service-test-password>"));
                            }


                            break;

                        // Error codes are decoded only while the bootloader is not running and the
                        // payload holds at least one byte; otherwise the previous Errors contents
                        // stay in place.
                        case NETv21Msg.Command.System_Error:
                            // Check payload size is more than 1.
                            // This will cause the deserialization of parameter on Desktop app, when
                            // 1. Serial command clear error
                            // 2. Desktop get the read error response after aux port connected.
                            // wait for read back current error if no error code pass in C# side.
                            if ((_node.Who.IsBLRunning == false) && msg.PayloadSize >= 1)                      
                                Errors.SetFromPayload(msg.Payload, 0);

                            break;

                        // An event payload of at least one byte replaces the event list, and two
                        // codes then trigger follow-up reads.
                        case NETv21Msg.Command.System_Event:
                            if (msg.PayloadSize >= 1)
                            {
                                Events.SetFromPayload(msg.Payload, 0);

                                // A parameter-modified event re-runs BrowseMain, which re-reads
                                // config, extended status, every cached parameter and the
                                // transmitter.
                                if (Events.Codes.Contains(Events.Code.PAR_MODIFIED))
                                    BrowseMain();

                                // A tuned-frequency change triggers a new identify browse on the
                                // only transmitter.
                                if (Events.Codes.Contains(Events.Code.TUNED_FREQ_CHANGED))
                                    _transmitters[0].BrowseIdentify();

                            }
                            break;

                        case NETv21Msg.Command.System_Config:
                            {
                                // Config is decoded first, because the frequency limits, the group
                                // and channel counts and the PLL step used below all come from it.
                                Config.SetFromPayload(msg.Payload, 0);
                                #region channel frequency
                                // The overall limits are the lowest Min and the highest Max across
                                // all ranges; for example, ranges 470–520 and 510–560 give 470 and
                                // 560. With no ranges at all, the limits stay int.MaxValue and
                                // int.MinValue.
                                int freqMin = int.MaxValue, freqMax = int.MinValue;
                                for (int i = 0; i < Config.Ranges.Count; i++)
                                {
                                    if (Config.Ranges[i].Min < freqMin)
                                        freqMin = Config.Ranges[i].Min;

                                    if (Config.Ranges[i].Max > freqMax)
                                        freqMax = Config.Ranges[i].Max;
                                }
                                // The manager is created only once, from the first config reply;
                                // later replies keep the same manager and its group and channel
                                // counts.
                                if (_chMemWrManager == null)
                                    _chMemWrManager = new ChMemMgr(this, Config.GrNum, Config.ChNum, 250, _endianness, SyncGroup);
                                // The validation data is replaced on every config reply, so
                                // channel writes are checked against the latest ranges and PLL
                                // step.
                                _chMemWrManager.ValidationData = new ChMem.ValidationData(
                                    freqMin, freqMax, Config.PllStep, Config.Ranges);
                                #endregion channel frequency
                            }

                            break;

                        default:
                            isHandled = false;
                            break;
                    }
                    break;

                case Group.Prs:

                    switch ((NETv21Msg.Command)msg.Header.Command)
                    {
                        // These preset replies are accepted without any state change, so they
                        // count as handled and still raise the data-changed event.
                        case NETv21Msg.Command.Prs_Load:
                        case NETv21Msg.Command.Prs_StoreAllPar:
                        case NETv21Msg.Command.Prs_Save:
                        case NETv21Msg.Command.Prs_Name:
                            break;

                        default:
                            isHandled = false;
                            break;
                    }
                    break;

                case Group.DataList:
                    // The version and data replies are decoded into the data list; the data reply
                    // updates the parameter named in its payload.
                    if (this.DataList != null)
                    {
                        switch ((NETv21Msg.Command)msg.Header.Command)
                        {
                            #region from HBT40
                            case Command.DataList_Ver:
                                this.DataList.Ver_SetFromPayload(msg.Payload, 0);
                                break;

                            case Command.DataList_Data:
                                this.DataList.Data_SetFromPayload(msg.Payload, 0);
                                break;
                            #endregion from HBT40
                            default:
                                isHandled = false;
                                break;
                        }
                    }
                    break;

                case Group.Control:
                    switch ((NETv21Msg.Command)msg.Header.Command)
                    {
                        case NETv21Msg.Command.Control_Save:
                            break;

                        // Only the autostatus reply is decoded; a save reply is accepted without
                        // any state change.
                        case NETv21Msg.Command.Control_Autostatus:
                            AutoStatus.SetFromPayload(msg.Payload, 0);
                            break;

                        default:
                            isHandled = false;
                            break;
                    }
                    break;
                case Group.ChannelMemory:

                    // When the channel memory manager consumes the reply, raiseEvt becomes false,
                    // so per-channel traffic does not raise OnDataChanged; the message still
                    // counts as handled.
                    raiseEvt = !_chMemWrManager.RxMsg(msg);
                    break;

                case Group.Bootloader:

                    switch ((NETv21Msg.Command)msg.Header.Command)
                    {
                        case NETv21Msg.Command.Bootloader_Write:
                        case NETv21Msg.Command.Bootloader_Erase:
                        case NETv21Msg.Command.Bootloader_Read:
                        case NETv21Msg.Command.Bootloader_Exec:
                            {
                                // Bootloader replies are handled only during an upgrade; otherwise
                                // isHandled is false and HandleRxMsg passes the message on to the
                                // base processor.
                                if (_upgrader.Running)
                                    _upgrader.RxMsg(msg);
                                else isHandled = false;
                            }
                            break;
                        default:
                            isHandled = false;
                            break;
                    }
                    break;

                default:
                    isHandled = false;
                    break;
            }

            return isHandled;
        }
        #endregion receive messages

        private void SetFormPayloadBinaryDataListParameter(object sender, SetFromPayloadEventEventArgs e)
        {

        }

        #region browse device

        /// <summary>
        /// The Open with the browse password is queued before the base browse, so the session is
        /// open before any other request; the mode then selects which batches follow.
        /// </summary>
        protected override void ExecBrowse()
        {
            SendCmd_Open(_browseData.Password);
            base.ExecBrowse();

            // Sync queues a second Open with the same password, and no data reads follow.
            switch (_browseData.Mode)
            {
                case SeldeVo.WDevice.BrowsingMode.Sync:
                        SendCmd_Open(_browseData.Password);
                    break;

                // A full browse reads the main data, the power profiles, the power table and the
                // battery profile parameters, in that order.
                case SeldeVo.WDevice.BrowsingMode.Full:

                    BrowseMain();
                    BrowsePwrProfiles();
                    BrowsePowerTable();
                    BrowseBatteryProfile();
                    break;

                // Both streaming modes only re-identify the transmitter.
                case SeldeVo.WDevice.BrowsingMode.StreamingNotify:
                case SeldeVo.WDevice.BrowsingMode.StreamingNotifyWithError:
                    Transmitter.BrowseIdentify();
                    break;
            }

            // Who is read last in every mode, after all the other requests.
            SendCmd_ReadWho();
        }

        private void BrowseMain()
        {
            // Config is requested before the extended status, so the frequency ranges and channel
            // memory manager are ready before status and parameter replies are decoded.
            SendCmd_ReadConfig();

            SendCmd_ReadStatusExt();

            // params from DL
            foreach (Parameter p in Parameters.Values)
            {
                _sender.SendCmd_DataListReadData(p);
            }

            // The transmitter browse is queued after the device-level reads.
            Transmitter.Browse();
        }

        private void BrowsePwrProfiles()
        {
            try
            {
                foreach (var item in _powerProfileParameters)
                {
                    _sender.SendCmd_DataListReadData(item);
                }
            }
            catch (Exception e)
            {
                Log.TraceException(e,"");
            }
        }

        private void BrowseBatteryProfile()
        {
            // A failure while queueing is logged and ends the loop, so any remaining parameters
            // are not requested in this browse.
            try
            {
                foreach (var item in BatteryProfileParameters)
                {
                    _sender.SendCmd_DataListReadData(item);
                }
            }
            catch (Exception e)
            {
                Log.TraceException(e, "");
            }
        }

        /// <summary>
        /// Reads every power table value, then every label; GetRfLevelFormIndex serves the labels
        /// once their replies have been decoded.
        /// </summary>
        private void BrowsePowerTable()
        {
            try
            {
                // Both loops share one try block, so an exception while queueing a value also
                // skips every label read.
                foreach (var item in PowerTable.Values.Values)
                {
                    _sender.SendCmd_DataListReadData(item);
                }

                foreach (var item in PowerTable.Labels.Values)
                {
                    _sender.SendCmd_DataListReadData(item);
                }
            }
            catch (Exception e)
            {
                Log.TraceException(e, "");
            }
        }

        private void BrowsePresetFlags()
        {
            for (int i = 0; i < 16; i++)
            {
                var param_RXFreeze = DataList.Domains[0].Parameters.Where(x => x.Value.Index == i && x.Value.ID == (int)ReqID.RX_FREEZE).FirstOrDefault().Value;
                if (param_RXFreeze != null)
                    _sender.SendCmd_DataListReadData(param_RXFreeze);
            }
        }
        #endregion browse device

        /// <summary>
        /// Builds an empty data list first, so DataList is never null after construction, even when
        /// the resource is missing or fails to load.
        /// </summary>
        private void LoadDataList()
        {
            Assembly _assembly = this.GetType().Assembly;

            this.DataList = new Brarolio.Core.DataList.DataList(null);

            string resName = ("SeldeVo.MTP60.DL.20a.xml");
            // The resource name must match the embedded file exactly; GetManifestResourceStream
            // returns null when there is no match, and loading is then skipped.
            Stream resStream = _assembly.GetManifestResourceStream(resName);

            try
            {
                // A parse exception is logged and not rethrown, so construction goes on with
                // whatever the data list holds.
                if (resStream != null)
                    this.DataList.LoadFromXml(resStream);
            }
            catch (Exception ex)
            {
                Log.TraceException(ex, "");
            }
        }

        /// <summary>
        /// A MaxPower of 0 is taken to mean no maximum is known yet, so the calculation runs only
        /// then and a nonzero value is kept.
        /// </summary>
        private void Proc_BrowseCompleted(object sender, EventArgs e)
        {
            if (this.PowerTable.MaxPower == 0)
                this.PowerTable.CalculateMaximumPower();
        }

        /// <summary>
        /// Calculate current AA power profile array value when power profile property is changed.
        /// </summary>
        private void PowerProfileItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is BinaryParameter item)
            {
                // * There are 2 secondary parameters (SetFromPayload and SetFromPayload2), need cache both for correct calculation.
                PwrProfiles[item.Index].FreqStep = Config.PllStep;
                PwrProfiles[item.Index].MinimumRangeFreq = Config.Ranges[0].Min;
                PwrProfiles[item.Index].MaximumRangeFreq = Config.Ranges[Config.Ranges.Count - 1].Max;

                PwrProfiles[item.Index].SetFromPayload(item.RawData, 0);
            }
        }

        /// <summary>
        /// Calculate current AA power profile array value when power profile property is changed.
        /// </summary>
        private void PowerProfileband_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is BinaryParameter item)
            {
                // * There are 2 secondary parameters (SetFromPayload and SetFromPayload2), need cache both for correct calculation.
                PwrProfiles[item.Index].SetFromPayload2(item.RawData, 0);
            }
        }

        /// <summary>
        /// Calculate current AA battery profile array value when power profile property is changed.
        /// </summary>
        private void BatteryProfileItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is BinaryParameter item)
                BatteryAAProfiles[item.Index].SetFromPayload(item.RawData, 0);
        }


        #region Cmd
        /// <summary>
        /// Each SendCmd method below casts _sender to NetV21CmdSender, which holds because the
        /// Sender setter always wraps the supplied sender in one; they require that setter to have
        /// run.
        /// </summary>
        public void SendCmd_ReadWho()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadWho();
        }

        public void SendCmd_ReadStatusExt()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadStatusExt(TxPriorityLevel.High);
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

        public void SendCmd_ReadAutoStatus()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadAutoStatus();
        }

        /// <summary>
        /// Enabling needs a nonzero period; for example, enabled true with ms 0 throws
        /// InvalidParamException, while enabled false with the default 0 is sent as given.
        /// </summary>
        public void SendCmd_WriteAutoStatus(bool enabled, int ms = 0)
        {
            if (enabled == true && ms == 0)
            {
                throw new Common.Exceptions.InvalidParamException("Can't enable autostatus with 0 ms period.");
            }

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
        /// These overloads pass either parameter type and a string, double or raw byte value
        /// straight to the command sender, without any checks here.
        /// </summary>
        public void SendCmd_DataListReadData(SeldeVo.DataList.Parameter parameter)
        {
            _sender.SendCmd_DataListReadData(parameter);
        }

        public void SendCmd_DataListReadData(Parameter parameter)
        {
            _sender.SendCmd_DataListReadData(parameter);
        }

        public void SendCmd_DataListWriteData(SeldeVo.DataList.Parameter parameter, string value)
        {
            _sender.SendCmd_DataListWriteData(parameter, value);
        }

        public void SendCmd_DataListWriteData(Parameter parameter, string value)
        {
            _sender.SendCmd_DataListWriteData(parameter, value);
        }

        public void SendCmd_DataListWriteData(SeldeVo.DataList.Parameter parameter, double value)
        {
            _sender.SendCmd_DataListWriteData(parameter, value);
        }

        public void SendCmd_DataListWriteData(Parameter parameter, double value)
        {
            _sender.SendCmd_DataListWriteData(parameter, value);
        }

        public virtual void SendCmd_DataListWriteData(SeldeVo.DataList.Parameter parameter, byte[] data)
        {
            _sender.SendCmd_DataListWriteData(parameter, data);
        }

        public virtual void SendCmd_DataListWriteData(Parameter parameter, byte[] data)
        {
            _sender.SendCmd_DataListWriteData(parameter, data);
        }

        #endregion Cmd

        #region member from iChMemMgr

        /// <summary>
        /// RdDone, WrDone and Failed attach handlers directly to the channel memory manager, so
        /// they can only be subscribed once a System_Config reply has created it.
        /// </summary>
        public event ActivityDoneEventHandler RdDone
        {
            add
            {
                _chMemWrManager.AllChMemRead += value;
            }

            remove
            {
                _chMemWrManager.AllChMemRead -= value;
            }
        }
        public event ActivityDoneEventHandler WrDone
        {
            add
            {
                _chMemWrManager.AllChMemWritten += value;
            }

            remove
            {
                _chMemWrManager.AllChMemWritten -= value;
            }
        }
        public event EventHandler Failed
        {
            add
            {
                _chMemWrManager.Failed += value;
            }

            remove
            {
                _chMemWrManager.Failed -= value;
            }
        }

        /// <summary>
        /// All channel memory reads and writes go to the manager, which sends the group and channel
        /// commands through the ISendCmd methods of this class and receives replies via
        /// DecodeRxMsg.
        /// </summary>
        public bool WriteChMem(ChMem chMem, bool All = true)
        {
            return _chMemWrManager.WriteChMem(chMem, All);
        }
        public bool WriteChMem(string file, bool All = true)
        {
            return _chMemWrManager.WriteChMem(file, All);
        }

        public bool ReadChMem(string file, bool All = true)
        {
            return _chMemWrManager.ReadChMem(file, All);
        }

        public override void SaveAllParameters()
        {
            SendCmd_SaveAllParam();
        }

        public bool ReadChMem(int firstGr, int nGroups, int firstCh, int nChannels, bool All = true)
        {
            return _chMemWrManager.ReadChMem(firstGr, nGroups, firstCh, nChannels, All);
        }
        public bool ReadChMem(bool All = true)
        {
            return _chMemWrManager.ReadChMem(All);
        }

        /// <summary>
        /// Extended channel names are not available on this device, so every such member throws.
        /// </summary>
        public bool ReadChNamesExp()
        {
            throw new Exception("Not supported by this device.");
        }

        public bool ReadChNamesExp(int firstCh, int nChannels)
        {
            throw new Exception("Not supported by this device.");
        }

        public bool WriteChChNamesExp(Dictionary<int, ChMem.ChNameExp> chNamesExp)
        {
            throw new Exception("Not supported by this device.");
        }

        /// <summary>
        /// ChMem, Running, IsChNameExpSupported, IsChCompanderSupported and ChMemValidationData
        /// read the manager's current state.
        /// </summary>
        public ChMem ChMem { get { return _chMemWrManager.ChMem; } }
        public bool Running
        {
            get { return _chMemWrManager.Running; }
        }

        public bool IsChNameExpSupported { get { return _chMemWrManager.IsChNameExpSupported; } }

        public bool IsChCompanderSupported { get { return _chMemWrManager.IsChCompanderSupported; } }

        public ChMem.ValidationData ChMemValidationData
        {
            get { return _chMemWrManager.ValidationData; }
        }
        /// <summary>
        /// A fixed value of 100, which is passed to the channel memory manager when it is created.
        /// </summary>
        public int SyncGroup
        {
            get { return 100; }
        }


        #endregion

        #region member from iChMemProcessor
        public void SendCmd_WriteGrHeader(int gr, bool locked, bool hidden, string name, string descr)
        {
            ((NetV21CmdSender)_sender).SendCmd_WriteGrHeader(gr, locked, hidden, name, descr);
        }
        /// <summary>
        /// The group header is read with the full group read command.
        /// </summary>
        public void SendCmd_ReadGrHeader(int gr)
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadGrFull(gr);
        }
        public void SendCmd_ReadCh(int gr, int ch)
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadCh(gr, ch);
        }
        public void SendCmd_WriteCh(int gr, int ch, byte flags, double freq)
        {
            ((NetV21CmdSender)_sender).SendCmd_WriteCh(gr, ch, flags, freq);
        }

        /// <summary>
        /// Multi-channel reads throw here, so channel memory is read one channel at a time through
        /// SendCmd_ReadCh.
        /// </summary>
        public void SendCmd_ReadNCh(int gr, int ch)
        {
            throw new NotSupportedException("Mulpiple channels read not supported by MTP60.");
        }
        public void SendCmd_WriteChNameExp(int ch, string name, byte nr)
        {
            throw new Exception("Not supported by this device.");
        }
        public void SendCmd_ReadChNameExp(int ch)
        {
            throw new Exception("Not supported by this device.");
        }
        #endregion member from iChMemProcessor

        /// <summary>
        /// Write-only: the supplied sender is wrapped for the unit's first address and endianness,
        /// and the processor and presets share one wrapper.
        /// </summary>
        public override Sender Sender
        {
            set
            {
                _sender = new NetV21CmdSender(value, _ad[0], _endianness);
                Presets.Sender = _sender;
                // The transmitter gets its own wrapper over the same underlying sender, at the
                // same address.
                Transmitter.Sender = new NetV21CmdSender(value, _ad[0], _endianness);
            }
        }

        #region iFwUpdateDevice

        /// <summary>
        /// Returns the upgrader built in the constructor, the same object that receives bootloader
        /// replies while an upgrade runs.
        /// </summary>
        public IFwUpdater FwUpdateManager
        {
            get
            {
                return _upgrader;
            }
        }
        #endregion iFwUpdateDevice

        /// <summary>
        /// Both properties build a new list on each call, with the single transmitter cast to the
        /// requested type.
        /// </summary>
        public List<ITunableChannel> TunableChannels => _transmitters.Cast<ITunableChannel>().ToList();
        public override List<Channel> Channels => _transmitters.Cast<Channel>().ToList();

        /// <summary>
        /// An unknown code is logged with the model name and serial, and an empty string is
        /// returned instead of throwing; known codes run 192–202 and 213–224.
        /// </summary>
        public string GetAlarmDescription(int code)
        {
            if (AlarmsCollection.ContainsKey(code))
                return AlarmsCollection[code].Description;
            else
            {
                Log.AddToLog(String.Format("{0} [{1}] can't find device alarm code {2}.",
                    WDevice.GetCommercialName(_device.DeviceModel), _device.Serial, code));
                return "";
            }
        }

        /// <summary>
        /// Return default compander mode - start from software 2.3.0, default mode is NR 22.
        /// </summary>
        public NR DefaultCompander => NR.D_DSP_ENS;

        /// <summary>
        /// Raise progrss changed event.
        /// </summary>
        public void OnActivity(int percentage, string msg)
        {
            base.OnActivity(percentage, msg);
        }

        /// <summary>
        /// The format is chosen by exact, case-sensitive extension: "p.json" is written as JSON,
        /// while "p.JSON" or "p.txt" go to the text writer.
        /// </summary>
        public async Task SaveBatteryProfile(string fname, int index)
        {
            if (index <= Proc.BATTERY_PROFILE_NUM)
            {
                if (Path.GetExtension(fname) == ".json")
                {
                    await SaveBatteryProfilesJson(fname, index);
                }
                else
                {
                    await SaveBatteryProfilesText(fname, index);
                }
            }
        }

        /// <summary>
        /// Serialises one profile as indented JSON on a thread-pool task; an existing file is
        /// overwritten, and exceptions surface when the task is awaited.
        /// </summary>
        private Task SaveBatteryProfilesJson(string fname, int index)
        {
            return Task.Run(() =>
            {
                JsonSerializer serializer = new JsonSerializer();
                serializer.Formatting = Formatting.Indented;

                using (StreamWriter sw = new StreamWriter(fname))
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    serializer.Serialize(writer, this.BatteryAAProfiles[index]);
                }
            });
        }

        /// <summary>
        /// Writes a readable report: header lines, a units line, then one "voltage; charge; time"
        /// row for each of the first ItemsNum items.
        /// </summary>
        private Task SaveBatteryProfilesText(string fname, int index)
        {
            return Task.Run(() =>
            {
                using (StreamWriter w = new StreamWriter(fname))
                {
                    // profile info
                    BatteryProfile profile = this.BatteryAAProfiles[index];
                    // The profile number is written 1-based, so index 2 appears as "Profile: 3".
                    w.WriteLine(string.Format("Profile: {0}", index + 1));
                    w.WriteLine(string.Format("Name: {0}", profile.Name));
                    w.WriteLine(string.Format("IsValid: {0}", profile.IsValid));
                    w.WriteLine(string.Format("IsRecording: {0}", profile.IsRecording));
                    w.WriteLine(string.Format("BatteryType: {0}", profile.BatteryType));
                    w.WriteLine(string.Format("TableSize: {0}", profile.ItemsNum));
                    w.WriteLine(string.Format("AverageTemp: {0}", profile.AverageTemp));
                    w.WriteLine(string.Format("RfPower: {0}", profile.RfPower));
                    w.WriteLine(string.Format("MicMode: {0}", profile.MicMode));
                    w.WriteLine(string.Format("AveragePower: {0}", profile.AveragePower));
                    w.WriteLine(string.Format("ShutdownThreshold: {0}", profile.ShutdownThreshold));
                    w.WriteLine(string.Format("RfOffThreshold: {0}", profile.RfOffThreshold));
                    w.WriteLine(string.Format("RfOnThreshold: {0}", profile.RfOnThreshold));
                    w.WriteLine("Table [mV]; [mWh]; [s]");

                    for (int i = 0; i < profile.ItemsNum; i++)
                    {
                        w.WriteLine(string.Format("{0}; {1}; {2}", profile.Items[i].Voltage, profile.Items[i].Charge, profile.Items[i].Time));
                    }
                }
            });
        }


        /// <summary>
        /// Reads a profile from a JSON file on a thread-pool task, whatever the file extension; it
        /// is the counterpart of the JSON save, and parse or I/O errors surface when the task is
        /// awaited.
        /// </summary>
        public static Task<BatteryProfile> LoadBatteryProfile(string fname)
        {
            return Task.Run(() =>
            {
                using (StreamReader file = File.OpenText(fname))
                {
                    JsonSerializer serializer = new JsonSerializer();

                    return (BatteryProfile)serializer.Deserialize(file, typeof(BatteryProfile));
                }
            });
        }

        /// <summary>
        /// Returns the label text for an RF level index; an index at or past the label count gives
        /// an empty string.
        /// </summary>
        public string GetRfLevelFormIndex(int index)
        {
            if (index < PowerTable.Labels.Count)
                return PowerTable.Labels[(uint)index].GetStringValue();

            return "";
        }

        /// <summary>
        /// The current PWR_PROFILE parameter value selects the profile; for example, 2.0 uses
        /// PwrProfiles[2], while any negative value allows narrow modulation at every frequency.
        /// </summary>
        public bool IsNarrowModAllowed(int freqHz)
        {
            int margin = (int)Parameters[(uint)ReqID.PWR_PROFILE].GetDoubleValue();
            return margin < 0 ? true : PwrProfiles[margin].IsNarrowModAllowed(freqHz);
        }

        /// <summary>
        /// Same selection as IsNarrowModAllowed, but tests wide modulation against the selected
        /// profile.
        /// </summary>
        public bool IsWideModAllowed(int freqHz)
        {
            int margin = (int)Parameters[(uint)ReqID.PWR_PROFILE].GetDoubleValue();
            return margin < 0 ? true : PwrProfiles[margin].IsWideModAllowed(freqHz);
        }

        /// <summary>
        /// Builds the alarm table in a local collection and assigns the static field once the table
        /// is complete; it holds 23 codes, 192–202 and 213–224.
        /// </summary>
        static Proc()
        {
            AlarmsCollection alarms = new AlarmsCollection();
            alarms.Add(192, new Alarm() { Code = 192, Description = "Board not supported" });
            alarms.Add(193, new Alarm() { Code = 193, Description = "Main EEPROM self test failed" });
            alarms.Add(194, new Alarm() { Code = 194, Description = "Accelerometer failure" });
            alarms.Add(195, new Alarm() { Code = 195, Description = "RF attenuator failure" });
            alarms.Add(196, new Alarm() { Code = 196, Description = "Digital pot failure (FIN)" });
            alarms.Add(197, new Alarm() { Code = 197, Description = "Digital pot failure (MOD)" });
            alarms.Add(198, new Alarm() { Code = 198, Description = "PLL failure" });
            alarms.Add(199, new Alarm() { Code = 199, Description = "USB controller failure" });
            alarms.Add(200, new Alarm() { Code = 200, Description = "ADC failure" });
            alarms.Add(201, new Alarm() { Code = 201, Description = "Haptic driver failure" });
            alarms.Add(202, new Alarm() { Code = 202, Description = "Gas gauce access failure" });
            // Codes 213 to 224 cover the Bluetooth module, from its boot and version checks to its
            // upgrade, EEPROM and SPIF errors.
            alarms.Add(213, new Alarm() { Code = 213, Description = "BT not functional" });
            alarms.Add(214, new Alarm() { Code = 214, Description = "BT boot timeout" });
            alarms.Add(215, new Alarm() { Code = 215, Description = "BT boot failed" });
            alarms.Add(216, new Alarm() { Code = 216, Description = "BT bad BL version" });
            alarms.Add(217, new Alarm() { Code = 217, Description = "BT bad APP version" });
            alarms.Add(218, new Alarm() { Code = 218, Description = "BT upgrade DFU error" });
            alarms.Add(219, new Alarm() { Code = 219, Description = "BT upgrade BL error" });
            alarms.Add(220, new Alarm() { Code = 220, Description = "BT upgrade APP error" });
            alarms.Add(221, new Alarm() { Code = 221, Description = "BT EEPROM error" });
            alarms.Add(222, new Alarm() { Code = 222, Description = "BT SPIF bad format" });
            alarms.Add(223, new Alarm() { Code = 223, Description = "BT SPIF checksum error" });
            alarms.Add(224, new Alarm() { Code = 224, Description = "BT SPIF I/O error" });
            AlarmsCollection = alarms;
        }
    }
}
