/*
 * Connects one MTP61 (or MTH610) to the NETv2.1 protocol: it builds the device's state objects,
 * sends the reads and writes, and decodes the replies into that state. The constructor creates the
 * status, config, power and preset objects and the single Transmitter, then loads the embedded
 * data list. The Sender setter must run before any SendCmd call, because every command goes
 * through the senders it builds. ExecBrowse queues the reads. Replies come back through
 * HandleRxMsg and DecodeRxMsg. A System_Config reply creates the channel memory manager. Once a
 * browse completes, any stored ShowSettings are written back and saved.
 */
using Brarolio.Core.DataList;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo.Extensions;

namespace SeldeVo.MTP61
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// MTP61 NETv2.1 device processor: decodes status, config, data list, preset and channel
    /// memory replies and sends the reads and writes of the MTP61 screens.
    /// </summary>
    public class Proc : Processor, IChMemMgr, IChMemProcessor, IFwUpdateDevice, IDataListSupported
    {
        /// <summary>
        /// Firmware upgrader. Bootloader-group replies go to it only while it is Running, whether
        /// they are positive or negative.
        /// </summary>
        private readonly Netv21FwUpgrader _upgrader;
        /// <summary>
        /// Stays null until the first System_Config reply. After that it is reused, and each later
        /// config reply only refreshes its ValidationData.
        /// </summary>
        private ChMemMgr _chMemWrManager;
        /// <summary>
        /// Holds only Transmitter. Channels and TunableChannels build a new list from it on every
        /// access.
        /// </summary>
        private readonly List<Transmitter> _transmitters;

        public Transmitter Transmitter { get; private set; }
        public Brarolio.Core.DataList.DataList DataList { get; private set; }
        /// <summary>
        /// UserBasic domain parameters, single (Index -1) or of index 0, keyed by DataId.UserBasic id.
        /// </summary>
        public Parameters Parameters { get; private set; }
        public MainStatus Status { get; private set; }
        public Config Config { get; private set; }
        public AutoStatus AutoStatus { get; private set; }
        public Errors Errors { get; private set; }
        public Events Events { get; private set; }
        public List<PwrProfile> PwrProfiles { get; private set; }
        public PowerTable PowerTable { get; private set; }
        public PresetsCollection Presets { get; private set; }
        /// <summary>
        /// Show settings stored by MTP61.StoreOnShow, written back to the device once the next
        /// browse completes.
        /// </summary>
        public XElement ShowSettings { get; set; }

        /// <summary>
        /// Maps show-setting XML element names to UserBasic ids. RestoreSettingsFromShow writes
        /// NAME as a string and parses every other value as an invariant-culture double.
        /// </summary>
        private static readonly Dictionary<string, int> ShowSettingIds = new Dictionary<string, int>
        {
            { MTP61.XmlTags.NAME, DataId.UserBasic.NAME },
            { MTP61.XmlTags.GROUP, DataId.UserBasic.GROUP },
            { MTP61.XmlTags.CHANNEL, DataId.UserBasic.CHANNEL },
            { MTP61.XmlTags.RF_POWER, DataId.UserBasic.RF_POWER },
            { MTP61.XmlTags.MOD_BAND, DataId.UserBasic.MOD_BAND },
            { MTP61.XmlTags.COMPANDER, DataId.UserBasic.COMPANDER },
            { MTP61.XmlTags.LIMITER, DataId.UserBasic.LIMITER },
            { MTP61.XmlTags.MIC_MODE, DataId.UserBasic.MIC_MODE },
            { MTP61.XmlTags.MIC_GAIN, DataId.UserBasic.MIC_GAIN },
            { MTP61.XmlTags.PTT_MODE, DataId.UserBasic.PTT_MODE },
            { MTP61.XmlTags.PH_INV, DataId.UserBasic.PH_INV },
            { MTP61.XmlTags.HP_FILTER, DataId.UserBasic.HP_FILTER },
            { MTP61.XmlTags.LED_STYLE, DataId.UserBasic.LED_STYLE },
            { MTP61.XmlTags.LED_BRIGHTNESS, DataId.UserBasic.LED_BRIGHTNESS },
            { MTP61.XmlTags.DPY_BRIGHTNESS, DataId.UserBasic.DPY_BRIGHTNESS },
            { MTP61.XmlTags.DPY_LOW_TIMEOUT, DataId.UserBasic.DPY_LOW_TIMEOUT },
            { MTP61.XmlTags.DPY_OFF_TIMEOUT, DataId.UserBasic.DPY_OFF_TIMEOUT },
            { MTP61.XmlTags.DPY_DIR, DataId.UserBasic.DPY_DIR },
            { MTP61.XmlTags.DPY_LOCK_TIMEOUT, DataId.UserBasic.DPY_LOCK_TIMEOUT },
            { MTP61.XmlTags.BT_ENABLE, DataId.UserBasic.BT_ENABLE },
            { MTP61.XmlTags.BATTERY_SHOW_MODE, DataId.UserBasic.BATTERY_SHOW_MODE },
        };

        /// <summary>
        /// The order matters: LoadDataList fills PowerTable and PwrProfiles and calls
        /// Transmitter.SetParameters, so all three must exist before it runs.
        /// </summary>
        public Proc(WDevice device)
            : base(device, ConnectionData.ApplicationProtocol.NETv21, new byte[] { 0 }, new List<DeviceMemory>(), WDevice.Endianness.Little, WDevice.Device.MTP61)
        {
            Status = new MainStatus(_endianness);
            Config = new Config(_endianness);
            AutoStatus = new AutoStatus(_endianness);
            Errors = new Errors();
            Events = new Events();
            PwrProfiles = new List<PwrProfile>();
            PowerTable = new PowerTable(_endianness);
            // Starts at version 1.0.0. A System_AppVer reply later passes the device version in
            // through SetDeviceVersion.
            Presets = new PresetsCollection(Version.CreateFromString("1.0.0"));
            Transmitter = new Transmitter(this, _ad[0], _endianness);
            _transmitters = new List<Transmitter> { Transmitter };
            _upgrader = new Netv21FwUpgrader(this);
            LoadDataList();
            // Runs after every completed browse. RestoreSettingsFromShow does nothing unless
            // ShowSettings is set.
            BrowseCompleted += (s, e) => RestoreSettingsFromShow();
        }

        /// <summary>
        /// Loads the embedded data list definition, if the assembly holds one, and sorts its
        /// UserBasic parameters into Parameters, the power table and the power profiles.
        /// </summary>
        private void LoadDataList()
        {
            // Both objects are replaced here. If no resource matches or loading fails, the
            // UserBasic domain check below finds nothing and Parameters stays empty.
            DataList = new Brarolio.Core.DataList.DataList(null);
            Parameters = new Parameters();
            var asm = GetType().Assembly;
            // An MTH610 runs on this processor with its own list.
            string model = _device is MTH610.MTH610 ? "MTH610" : "MTP61";
            // Takes the first resource named "SeldeVo.MTP61.DL." plus the model that ends in
            // ".xml". For an MTH610, only names starting "SeldeVo.MTP61.DL.MTH610" qualify.
            string resName = asm.GetManifestResourceNames().FirstOrDefault(n => n.StartsWith("SeldeVo.MTP61.DL." + model) && n.EndsWith(".xml"));
            try
            {
                if (resName != null)
                    DataList.LoadFromXml(asm.GetManifestResourceStream(resName));
            }
            catch (Exception ex)
            {
                // A load failure is logged and swallowed, so construction continues with whatever
                // domains the list holds.
                Log.TraceException(ex, "MTP61: failed to load data list.");
            }

            if (DataList.Domains.ContainsKey(DataId.UserBasic.DOMAIN_ID))
            {
                // Power table values and labels are keyed by parameter Index. Each profile item
                // adds one profile. Any other parameter is kept only when its Index is -1 or 0, so
                // indexed copies above 0 are not stored. Duplicate ids overwrite earlier entries.
                foreach (Parameter p in DataList.Domains[DataId.UserBasic.DOMAIN_ID].Parameters.Values)
                {
                    if (p.ID == DataId.UserBasic.POWER_TAB_VALUE)
                        PowerTable.Values[(uint)p.Index] = p;
                    else if (p.ID == DataId.UserBasic.POWER_TAB_LABEL)
                        PowerTable.Labels[(uint)p.Index] = p;
                    else if (p.ID == DataId.UserBasic.PWR_PROFILE_ITEM)
                    {
                        // One profile per profile-item parameter. The change handler finds a
                        // profile by the item's Index in this list, so Index is expected to match
                        // the order the items are added in.
                        PwrProfiles.Add(new PwrProfile(_endianness));
                        p.PropertyChanged += PwrProfileItem_PropertyChanged;
                    }
                    else if (p.Index <= 0)
                        Parameters[(uint)p.ID] = p;
                }
            }
            // The Transmitter shares this same Parameters instance, so entries added here are
            // visible to it.
            Transmitter.SetParameters(Parameters);
        }

        /// <summary>
        /// Decodes a power profile whenever its data-list item changes. Range limits and the step
        /// are copied from Config before SetFromPayload, because decoding builds ranges from
        /// FreqStep and MinimumRangeFreq. The change is ignored until a config reply has supplied
        /// at least one range, and also when the item's Index falls outside PwrProfiles.
        /// </summary>
        private void PwrProfileItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is BinaryParameter item && item.Index < PwrProfiles.Count && Config.Ranges != null && Config.Ranges.Count > 0)
            {
                PwrProfiles[item.Index].FreqStep = Config.PllStep;
                // The lowest frequency is the first range's Min and the highest is the last
                // range's Max. For example, ranges 470–550 and 600–700 give 470 and 700.
                PwrProfiles[item.Index].MinimumRangeFreq = Config.Ranges[0].Min;
                PwrProfiles[item.Index].MaximumRangeFreq = Config.Ranges[Config.Ranges.Count - 1].Max;
                PwrProfiles[item.Index].SetFromPayload(item.RawData, 0);
            }
        }

        #region receive messages

        /// <summary>
        /// Positive replies go to DecodeRxMsg first and then to the base processor. A reply still
        /// unhandled is reported as UNHANDLED_CMD, and a handled one raises a data-changed event
        /// unless DecodeRxMsg cleared raiseEvt.
        /// </summary>
        public override bool HandleRxMsg(Msg mgs)
        {
            bool isHandled = false;
            NETv21Msg msg = mgs as NETv21Msg;
            if (NetMsg.IsPositiveResponse(msg.ResponseCode))
            {
                try
                {
                    bool raiseEvt = true;
                    isHandled = DecodeRxMsg(msg, out raiseEvt);
                    if (!isHandled)
                        isHandled = base.HandleRxMsg(msg);

                    if (!isHandled)
                        OnErrorResponse(msg, Msg.ParseError.UNHANDLED_CMD, null);
                    else if (raiseEvt)
                        OnDataChanged((NETv21Msg.Group)msg.Header.Group, (NETv21Msg.Command)msg.Header.Command);
                }
                catch (MsgPayloadSizeException ex)
                {
                    // Payload-size failures are reported as WRONG_PAYLOAD_SIZE. Any other
                    // exception during decoding is reported as RAISED_EX.
                    Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
                    OnErrorResponse(msg, Msg.ParseError.WRONG_PAYLOAD_SIZE, ex);
                }
                catch (Exception ex)
                {
                    Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
                    OnErrorResponse(msg, Msg.ParseError.RAISED_EX, ex);
                }
            }
            else if (msg.Header.Group == (byte)NETv21Msg.Group.Bootloader && _upgrader.Running)
            {
                _upgrader.RxMsg(msg);
            }
            else
            {
                Exception ex = null;
                // A negative data-list reply with at least 4 payload bytes identifies a parameter.
                // When the data list knows it, the error carries its domain, group and name;
                // otherwise ex stays null.
                if (msg.Header.Group == (byte)NETv21Msg.Group.DataList && msg.PayloadSize >= 4)
                {
                    Parameter parameter = DataList.GetParameterFromPayload(msg.Payload, 0);
                    if (parameter != null)
                        ex = new Exception("Parameter: " + parameter.DomainName + "." + parameter.GroupName + "." + parameter.Name);
                }
                OnErrorResponse(msg, Msg.ParseError.UNHANDLED_CMD, ex);
            }
            return isHandled;
        }

        /// <summary>
        /// Returns false for any group or command not listed here, so HandleRxMsg can try the base
        /// processor. raiseEvt is cleared only when the channel memory manager takes a reply.
        /// </summary>
        private bool DecodeRxMsg(NETv21Msg msg, out bool raiseEvt)
        {
            bool isHandled = true;
            raiseEvt = true;

            switch ((NETv21Msg.Group)msg.Header.Group)
            {
                case NETv21Msg.Group.System:
                    switch ((NETv21Msg.Command)msg.Header.Command)
                    {
                        case NETv21Msg.Command.System_Status:
                        case NETv21Msg.Command.System_Status_Ext:
                            Status.SetFromPayload(msg.Payload, 0);
                            // The status reply flags pending errors and events, and each flag
                            // queues its own follow-up read.
                            if (Status.ErrorsPending)
                                SendCmd_ReadErrors();
                            if (Status.EventsPending)
                                SendCmd_ReadEvents();
                            // The extended status carries the transmitter status after the main one.
                            if (msg.Header.Command == (byte)NETv21Msg.Command.System_Status_Ext)
                                Transmitter.SetStatus(msg.Payload, MainStatus.PAYLOAD_SIZE, StreamingNotify);
                            break;

                        case NETv21Msg.Command.System_AppVer:
                            // The version layout is chosen from the payload size.
                            _verMain = Version.CreateFromPayload(false, msg.Payload, 0, WDevice.Device.MTP61, true, Version.GetFormatFromSize(msg.PayloadSize, 1));
                            Presets.SetDeviceVersion(_verMain);
                            break;

                        case NETv21Msg.Command.System_Error:
                            // Errors are decoded only when the Who data shows the bootloader is
                            // not running and the payload holds at least one byte.
                            if (!_node.Who.IsBLRunning && msg.PayloadSize >= 1)
                                Errors.SetFromPayload(msg.Payload, 0);
                            break;

                        case NETv21Msg.Command.System_Event:
                            if (msg.PayloadSize >= 1)
                                Events.SetFromPayload(msg.Payload, 0);
                            break;

                        case NETv21Msg.Command.System_Config:
                            Config.SetFromPayload(msg.Payload, 0);
                            // The loop finds the overall frequency span of the ranges. With no
                            // ranges, the bounds stay at int.MaxValue and int.MinValue.
                            int freqMin = int.MaxValue, freqMax = int.MinValue;
                            foreach (FreqRange r in Config.Ranges)
                            {
                                freqMin = Math.Min(freqMin, r.Min);
                                freqMax = Math.Max(freqMax, r.Max);
                            }
                            if (_chMemWrManager == null)
                                _chMemWrManager = new ChMemMgr(this, Config.GrNum, Config.ChNum, 250, _endianness, SyncGroup);
                            // Validation data is rebuilt on every config reply, so channel writes
                            // are checked against the latest ranges and PLL step.
                            _chMemWrManager.ValidationData = new ChMem.ValidationData(freqMin, freqMax, Config.PllStep, Config.Ranges);
                            break;

                        default:
                            isHandled = false;
                            break;
                    }
                    break;

                case NETv21Msg.Group.Control:
                    switch ((NETv21Msg.Command)msg.Header.Command)
                    {
                        case NETv21Msg.Command.Control_Autostatus:
                            if (msg.PayloadSize >= AutoStatus.PAYLOAD_SIZE)
                                AutoStatus.SetFromPayload(msg.Payload, 0);
                            break;
                        case NETv21Msg.Command.Control_TunedCh:
                            // The Transmitter decodes the tuned channel and raises its own events.
                            // Its return value decides whether the base processor is tried.
                            isHandled = Transmitter.HandleRxMsg(msg);
                            break;
                        case NETv21Msg.Command.Control_Save:
                            // The save acknowledgement carries nothing to decode but still counts
                            // as handled.
                            break;
                        default:
                            isHandled = false;
                            break;
                    }
                    break;

                case NETv21Msg.Group.DataList:
                    switch ((NETv21Msg.Command)msg.Header.Command)
                    {
                        case NETv21Msg.Command.DataList_Ver:
                            DataList.Ver_SetFromPayload(msg.Payload, 0);
                            break;
                        case NETv21Msg.Command.DataList_Data:
                            DataList.Data_SetFromPayload(msg.Payload, 0);
                            break;
                        default:
                            isHandled = false;
                            break;
                    }
                    break;

                case NETv21Msg.Group.Prs:
                    // Presets decides whether the reply is one of its own.
                    isHandled = Presets.SetMessageResponse(msg);
                    break;

                case NETv21Msg.Group.ChannelMemory:
                    // Replies the manager takes for a read or write raise no data-changed event.
                    raiseEvt = _chMemWrManager == null || !_chMemWrManager.RxMsg(msg);
                    break;

                case NETv21Msg.Group.Bootloader:
                    // A positive bootloader reply outside an upgrade falls through to the base
                    // processor.
                    if (_upgrader.Running)
                        _upgrader.RxMsg(msg);
                    else
                        isHandled = false;
                    break;

                default:
                    isHandled = false;
                    break;
            }

            return isHandled;
        }

        #endregion receive messages

        #region browse device

        /// <summary>
        /// Open with the password is queued first and the base browse runs next. The mode-specific
        /// reads follow, and Who is read last. Modes other than Full and Identify queue only the
        /// open, the base browse and the Who read.
        /// </summary>
        protected override void ExecBrowse()
        {
            SendCmd_Open(_browseData.Password);
            base.ExecBrowse();

            switch (_browseData.Mode)
            {
                case WDevice.BrowsingMode.Full:
                    SendCmd_ReadConfig();
                    SendCmd_ReadStatusExt();
                    // Reads every stored UserBasic parameter, which are only those with Index -1
                    // or 0.
                    foreach (Parameter p in Parameters.Values)
                        SendCmd_DataListReadData(p);
                    foreach (Parameter p in PowerTable.Values.Values.Concat(PowerTable.Labels.Values))
                        SendCmd_DataListReadData(p);
                    // Profile items are not kept in Parameters, so they are read straight from the
                    // domain. Their replies reach PwrProfileItem_PropertyChanged.
                    if (DataList.Domains.ContainsKey(DataId.UserBasic.DOMAIN_ID))
                        foreach (Parameter p in DataList.Domains[DataId.UserBasic.DOMAIN_ID].Parameters.Values.Where(x => x.ID == DataId.UserBasic.PWR_PROFILE_ITEM))
                            SendCmd_DataListReadData(p);
                    Transmitter.SendCmd_ReadTuneCh();
                    Presets.SendCmd_PresetEnumerate();
                    break;

                case WDevice.BrowsingMode.Identify:
                    SendCmd_ReadConfig();
                    Transmitter.BrowseIdentify();
                    break;
            }

            SendCmd_ReadWho();
        }

        /// <summary>
        /// Writes the stored show settings to the device once and saves them.
        /// </summary>
        private void RestoreSettingsFromShow()
        {
            // Runs only when settings exist and the browse succeeded. Otherwise ShowSettings is
            // kept for the next completed browse.
            XElement settings = ShowSettings;
            if (settings == null || !Browsed)
                return;
            // Cleared before writing, so a failure cannot cause a second restore on the next
            // browse.
            ShowSettings = null;
            try
            {
                foreach (var item in ShowSettingIds)
                {
                    XElement x = settings.Element(item.Key);
                    // Elements missing from the XML, or ids the data list lacks, are skipped.
                    if (x == null || !Parameters.ContainsKey((uint)item.Value))
                        continue;
                    if (item.Value == DataId.UserBasic.NAME)
                        SendCmd_DataListWriteData(Parameters[(uint)item.Value], x.Value);
                    else
                        SendCmd_DataListWriteData(Parameters[(uint)item.Value], double.Parse(x.Value, System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            catch (Exception ex)
            {
                // A value that fails to parse ends the loop. Writes already queued stay queued.
                Log.TraceException(ex, "Error occurred restoring MTP61[" + _device.Serial.Value + "] show settings.");
            }
            finally
            {
                // The save runs whenever writing was attempted, even after a parse failure.
                SaveAllParameters();
            }
        }

        #endregion browse device

        #region Cmd

        public void SendCmd_ReadWho()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadWho();
        }

        public void SendCmd_ReadStatusExt()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadStatusExt(CommMgr.TxPriorityLevel.High);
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

        /// <summary>
        /// Enabling requires a non-zero period. Disabling passes ms through unchecked.
        /// </summary>
        public void SendCmd_WriteAutoStatus(bool enabled, int ms = 0)
        {
            if (enabled && ms == 0)
            {
                throw new InvalidParamException("Can't enable autostatus with 0 ms period.");
            }
            ((NetV21CmdSender)_sender).SendCmd_WriteAutoStatus(enabled, ms);
        }

        public override void SaveAllParameters()
        {
            ((NetV21CmdSender)_sender).SendCmd_SaveAllParams();
        }

        /// <summary>
        /// Each data-list overload forwards unchanged to _sender, for either parameter type and for
        /// string, double or raw byte values.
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

        public void SendCmd_DataListWriteData(Parameter parameter, byte[] data)
        {
            _sender.SendCmd_DataListWriteData(parameter, data);
        }

        #endregion Cmd

        #region IChMemMgr

        /// <summary>
        /// These event accessors forward to the channel memory manager. They need a System_Config
        /// reply first, because the field is null until then and adding a handler would throw
        /// NullReferenceException.
        /// </summary>
        public event ActivityDoneEventHandler RdDone
        {
            add { _chMemWrManager.AllChMemRead += value; }
            remove { _chMemWrManager.AllChMemRead -= value; }
        }

        public event ActivityDoneEventHandler WrDone
        {
            add { _chMemWrManager.AllChMemWritten += value; }
            remove { _chMemWrManager.AllChMemWritten -= value; }
        }

        public event EventHandler Failed
        {
            add { _chMemWrManager.Failed += value; }
            remove { _chMemWrManager.Failed -= value; }
        }

        /// <summary>
        /// Like the events, these need the manager that the first config reply creates.
        /// </summary>
        public bool WriteChMem(ChMem chMem, bool All = true) => _chMemWrManager.WriteChMem(chMem, All);
        public bool WriteChMem(string file, bool All = true) => _chMemWrManager.WriteChMem(file, All);
        public bool ReadChMem(string file, bool All = true) => _chMemWrManager.ReadChMem(file, All);
        public bool ReadChMem(int firstGr, int nGroups, int firstCh, int nChannels, bool All = true) => _chMemWrManager.ReadChMem(firstGr, nGroups, firstCh, nChannels, All);
        public bool ReadChMem(bool All = true) => _chMemWrManager.ReadChMem(All);

        /// <summary>
        /// Extended channel names are not supported. All three of these methods throw.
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
        /// Unlike the events and the read and write methods, these properties return null or false
        /// while no config reply has arrived.
        /// </summary>
        public ChMem ChMem => _chMemWrManager?.ChMem;
        public bool Running => _chMemWrManager != null && _chMemWrManager.Running;
        public bool IsChNameExpSupported => _chMemWrManager != null && _chMemWrManager.IsChNameExpSupported;
        public bool IsChCompanderSupported => _chMemWrManager != null && _chMemWrManager.IsChCompanderSupported;
        public ChMem.ValidationData ChMemValidationData => _chMemWrManager?.ValidationData;
        /// <summary>
        /// Group number handed to ChMemMgr when it is created.
        /// </summary>
        public int SyncGroup => 100;

        #endregion IChMemMgr

        #region IChMemProcessor

        public List<ITunableChannel> TunableChannels => _transmitters.Cast<ITunableChannel>().ToList();

        public void SendCmd_WriteGrHeader(int gr, bool locked, bool hidden, string name, string descr)
        {
            ((NetV21CmdSender)_sender).SendCmd_WriteGrHeader(gr, locked, hidden, name, descr);
        }

        /// <summary>
        /// Group header reads are sent as a full-group read.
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

        public void SendCmd_ReadNCh(int gr, int ch)
        {
            // Channels can only be read one at a time, through SendCmd_ReadCh.
            throw new NotSupportedException("Mulpiple channels read not supported by MTP61.");
        }

        public void SendCmd_WriteChNameExp(int ch, string name, byte nr)
        {
            throw new Exception("Not supported by this device.");
        }

        public void SendCmd_ReadChNameExp(int ch)
        {
            throw new Exception("Not supported by this device.");
        }

        /// <summary>
        /// Re-exposes the base progress report as public for the channel memory interfaces.
        /// </summary>
        public new void OnActivity(int percentage, string msg)
        {
            base.OnActivity(percentage, msg);
        }

        #endregion IChMemProcessor

        public IFwUpdater FwUpdateManager => _upgrader;

        public override List<Channel> Channels => _transmitters.Cast<Channel>().ToList();

        /// <summary>
        /// Presets shares the processor's sender, while the Transmitter gets its own
        /// NetV21CmdSender on the same address. A null value clears all three.
        /// </summary>
        public override Sender Sender
        {
            set
            {
                _sender = value == null ? null : new NetV21CmdSender(value, _ad[0], _endianness);
                Presets.Sender = _sender;
                Transmitter.Sender = value == null ? null : new NetV21CmdSender(value, _ad[0], _endianness);
            }
        }
    }
}
