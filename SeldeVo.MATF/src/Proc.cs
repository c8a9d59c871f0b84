/*
 * Drives a matrix unit over NETv21 as a power-line net master. It builds board objects (input
 * slots, output slots, an interconnection board and a spectrum analyzer) from the configuration
 * the unit reports. Each board gets its own command sender on one shared transport. Incoming
 * replies enter HandleRxMsg and go first to the board whose bus address matches the message
 * source, then to DecodeRxMsg for main-board groups, then to the power-line base class. Slots
 * exist only after a System_Config reply, because InitializeSlots runs from it. Parameters are
 * held twice, by ParameterId and by wire address, and are saved and loaded as XML.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using ReactiveUI;
using Norberio.Common;
using Norberio.Common.Data;
using Norberio.Common.Exceptions;
using SeldeVo.Alarms;
using SeldeVo.MATF.Data;
using Norberio.Protocol;
using Norberio.RemoteControl;
using Norberio.Transport;
using Brarolio.Core.Data;

namespace SeldeVo.MATF
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// Main-board processor of the unit. Each board has a fixed bus address from NetAd, and slot
    /// boards add their slot id to a base address, so a reply can be routed by its source byte
    /// alone.
    /// </summary>
    public class Proc : PwrLineMasterProc, IFwUpdateDevice, ILiveControl, IPlmMasterBeginEndCommunication, IPowerLineDevMaster, ISaScanDeviceMultiChannels, ISaScanDevice, IRemoteScanDevice, IDeviceNewAlarmManager, IDeviceSaveConfig
    {
        /// <summary>
        /// Filled on the first System_Config reply and kept afterwards; later configs only attach
        /// fresh senders. A position whose declared type is not one of the three known input board
        /// types holds a placeholder InputSlot.
        /// </summary>
        public List<InputSlot> InputSlots;
        /// <summary>
        /// Filled once in the same way, with a placeholder OutputSlot for positions whose declared
        /// type is neither OB4XX nor OB7XX.
        /// </summary>
        public List<OutputSlot> OutputSlots;
        /// <summary>
        /// Bus addresses of the boards. Input slot n sits at InputBoardBase + n and output slot n
        /// at OutBoardBase + n. HandleRxMsg treats sources 0x02 to 0x09 as input boards and 0x0A to
        /// 0x0B as output boards, so the ranges must not overlap.
        /// </summary>
        private enum NetAd : byte
        {
            Main = 0x00,
            ControlBoard = 0x01,
            InputBoardBase = 0x02,
            OutBoardBase = 0x0A,
            SpectrumAnalizer = 0x0c,
        }

        #region data
        /// <summary>
        /// Source of the parameter table; the public Parameters property exposes the same
        /// dictionary, keyed by ParameterId.
        /// </summary>
        private readonly Data.Data Data;
        /// <summary>
        /// The same parameters keyed by their wire address, built once in the constructor with null
        /// entries left out. DataList payloads are decoded through it, and DataList error replies
        /// are named through it.
        /// </summary>
        private Dictionary<uint, IParameter> _parameters;
        #endregion data
        /// <summary>
        /// Holds only the SpectrumAnalyzer, so Channels[0] in the Sender setter is that analyzer.
        /// </summary>
        private List<Channel> _channels;

        /// <summary>
        /// Set from a System_BootVer reply only when its payload is 6 to 10 bytes long; otherwise
        /// it keeps its previous value.
        /// </summary>
        public Version Boot0_Version { get; private set; }

        /// <summary>
        /// Name, Name_14 and Name_58 are re-read together with matrixConfig in the label-only
        /// browse modes.
        /// </summary>
        public StringParameter Name { get; private set; }
        public StringParameter Name_14 { get; private set; }
        public StringParameter Name_58 { get; private set; }
        /// <summary>
        /// Matrix configuration. Its value decides which output entries
        /// InitializeScanInputSelection adds to the analyzer input list.
        /// </summary>
        public EnumParameter<DL_Config> matrixConfig { get; private set; }
        /// <summary>
        /// Firmware upgrader. Bootloader replies reach it only while its Running flag is true, both
        /// on positive and on negative replies.
        /// </summary>
        Netv21FwUpgrader _upgrader;

        /// <summary>
        /// Filled from Control_Autostatus replies in DecodeRxMsg.
        /// </summary>
        public AutoStatus AutoStatus { get; private set; }

        public int AntennaInputNum => 8;

        #region New Alarm Generic Definition
        //Needed by SaveConfig
        public DeviceAlarmManager AlarmManager { get; private set; }                //The object that manages all the alarms
        #endregion New Alarm Generic Definition Definition

        /// <summary>
        /// Filled from System_Event payloads; a PAR_MODIFIED code among them triggers a re-read of
        /// the main parameters.
        /// </summary>
        public Events Events { get; private set; }
        /// <summary>
        /// Created once in the constructor at the SpectrumAnalizer address and assigned nowhere
        /// else in this class; InitializeSlots only changes its detection state and sender.
        /// </summary>
        public SpectrumAnalyzer SpectrumAnalyzer { get; private set; }


        /// <summary>
        /// Raised from InitializeSlots only on a call that filled an input or output slot list,
        /// before the scan input selections are built.
        /// </summary>
        public event EventHandler SlotsCreated;
        /// <summary>
        /// Created in the constructor and created again on each config that reports a COB5XX
        /// connection board. Otherwise the existing object is kept and marked NotPresent.
        /// </summary>
        public InterconnectionBoard InterConnection { get; private set; }


        /// <summary>
        /// Status decoded from System_Status replies; its pending flags drive follow-up event and
        /// alarm reads.
        /// </summary>
        public Status Status { get; private set; }

        public Dictionary<ParameterId, IParameter> Parameters { get; private set; }
        #region Norberio
        /// <summary>
        /// Parsed from System_Config. Detected and declared board types, scan and power-line
        /// support and the allowed scan ranges all come from it, so they hold only their defaults
        /// until that reply arrives.
        /// </summary>
        public Config Config { get; private set; }

        public string MacAddress { get; private set; }


        public bool IsLoraSupported { get; private set; }

        /// <summary>
        /// Receives only slots whose declared board type is IB1XX.
        /// </summary>
        public BoosterManager BoosterManager { get; private set; }

        //Scan
        public RemoteScanRanges RemoteScanRanges { get; private set; }

        /// <summary>
        /// _saMode and _saSweepTime come from the spectrum-analyzer parameter table, not from
        /// Parameters.
        /// </summary>
        private EnumParameter<SaMode> _saMode;
        private UInt16Parameter _saSweepTime;
        private EnumParameter<DL_5xxSaInSel> _saInputSelection;

        /// <summary>
        /// Backing values for SweepTime and Attenuation; this class only stores them through Set.
        /// </summary>
        private int _sweepTime;
        private int _attenuation;

        /// <summary>
        /// Code of the current analyzer input, matching SpectrumAnalyzerInput.Code: slot id + 1 for
        /// inputs, 9 or 10 for the output entries, and 0 when no input can be selected.
        /// </summary>
        private int _selectedScanInputChannel;              
                                                                                           
        /// <summary>
        /// Candidate bands, kept only when they fit RemoteScanRanges (see
        /// CreatePredefinedScanBands).
        /// </summary>
        private List<RemoteScanRange> _predefinedScanRanges;
        #endregion

        /// <summary> Antenna devices are reached only once the unit reports its power line initialised </summary>
        public bool IsPowerLineSupported => Config.PlmInitialized;

        /// <summary> The antenna devices found on the power line are the devices of this net master </summary>
        internal List<WDevice> NetDeviceList => PowerLineDevices.SelectMany(list => list).Cast<WDevice>().ToList();

        /// <summary>
        /// Board addresses run from the main board (0) to the spectrum analyzer (0x0C), one address
        /// array entry each.
        /// </summary>
        public Proc(WDevice device, WDevice.Device model)
            : base(device, Norberio.Physical.ConnectionData.ApplicationProtocol.NETv21, Enumerable.Range(0, (int)NetAd.SpectrumAnalizer + 1).Select(i => (byte)i).ToArray(),
                   new List<DeviceMemory>(), WDevice.Endianness.Little, model)
        {
            // The slot lists start empty; InitializeSlots fills them when the first config is
            // decoded.
            InputSlots = new List<InputSlot>();
            OutputSlots = new List<OutputSlot>();
            Data = new Data.Data();
            Parameters = Data.Parameters;
            // Nulls are skipped because ToDictionary would throw on a null value when reading
            // p.Address.
            _parameters = Parameters.Values.Where(p => p != null).ToDictionary(p => p.Address, p => p);
            // These casts throw if the table holds another parameter type under the id, so each id
            // must map to the stated type.
            Name = (StringParameter)Parameters[ParameterId.CONFIG_NAME_8TO4];
            Name_14 = (StringParameter)Parameters[ParameterId.CONFIG_NAME_4TO2_1ST];
            Name_58 = (StringParameter)Parameters[ParameterId.CONFIG_NAME_4TO2_2ND];
            matrixConfig = (EnumParameter<DL_Config>)Parameters[ParameterId.CONFIG_CONFIG];
            // The input selection is the first parameter of the SA_IN group;
            // SendCmd_WriteInputSelection writes a byte code to it.
            _saInputSelection = (EnumParameter<DL_5xxSaInSel>)Parameters[ParameterId.SA_IN__GROUP_FIRST];
            _saMode = (EnumParameter<SaMode>)SeldeVo.MATF.Data.SaParameters.Parameters[SeldeVo.MATF.Data.SaParameters.SA_MODE_AD];
            _saSweepTime = (UInt16Parameter)SeldeVo.MATF.Data.SaParameters.Parameters[SeldeVo.MATF.Data.SaParameters.SA_MEASURE_TIME];

            _upgrader = new Netv21FwUpgrader(this);
            AutoStatus = new AutoStatus(_endianness);
            // AlarmManager must exist before DeSerializesJsonAlarm loads the descriptor into it.
            AlarmManager = new DeviceAlarmManager(this);
            DeSerializesJsonAlarm();
            Events = new Events();
            Status = new Status(_endianness);
            Config = new Config(_endianness);
            BoosterManager = new BoosterManager();
            // The address array given to the base constructor holds 0 to 0x0C in order, so
            // indexing it by a NetAd value gives that board's address.
            SpectrumAnalyzer = new SpectrumAnalyzer(this, _ad[(int)NetAd.SpectrumAnalizer], _endianness);
            InterConnection = new InterconnectionBoard(this, _ad[(int)NetAd.ControlBoard], _endianness);
            _channels = new List<Channel> { SpectrumAnalyzer };

            RemoteScanRanges = new RemoteScanRanges();
            _predefinedScanRanges = new List<RemoteScanRange>();
            // The analyzer scans with a fixed 50 kHz step (see SpectrumAnalyzer.SendCmd_StartRemoteScan).
            ScanSteps = new List<int> { 50000 };
            // No sweep times are added to this list anywhere in this class.
            SweepTimeList = new List<int>();
            // Attenuation choices are the integer values of SaMode; SendCmd_WriteAttenuation casts
            // a chosen value back to SaMode.
            AttenuationList = Enum.GetValues(typeof(SaMode)).Cast<int>().ToList();
            // Filled by InitializeScanInputSelection once slots exist.
            InputSelections = new List<SpectrumAnalyzerInput>();
        }

        //Matrix
        private void InitializeSlots()
        {
            // Records whether either list was filled on this call. Only then are SlotsCreated, the
            // scan input selections and the scan index list refreshed.
            bool anySlotCreated = false;

            // The first config builds all input positions from IN_1 to IN_8. Later configs keep
            // the existing slots even if the reported board types changed.
            if (InputSlots.Count == 0)                             //On a fund device_Pair without power line
            {
                // The slot id doubles as index into both Config arrays, so each array needs an
                // entry for every id up to IN_8.
                for (InputSlotId slotId = InputSlotId.IN_1; slotId <= InputSlotId.IN_8; slotId++)
                {
                    //Create the slot with no input module
                    InitializeInputSlot(slotId,
                                        Config.DetectedInputs[(int)slotId],
                                        Config.ConfigurationInputs[(int)slotId]);
                }

                anySlotCreated |= InputSlots.Count > 0;
            }
            else if (Sender != null)                            //Already connected
            {
                // Each slot gets a new sender bound to its own bus address on the shared
                // transport.
                foreach (Slot slot in InputSlots)
                {
                    slot.Sender = new NetV21CmdSender(Sender, slot.Address, _endianness);
                }
            }

            if (OutputSlots.Count == 0)                         //On a fund device_Pair without power line
            {
                // Builds two output positions, OUT_A and OUT_B. Here the declared type is passed
                // before the detected one, which matches InitializeOutputSlot's parameter order.
                for (OutputSlotId slotId = OutputSlotId.OUT_A; slotId <= OutputSlotId.OUT_B; slotId++)
                {
                    //Create the slot with no input module
                    InitializeOutputSlot(slotId,
                                         Config.ConfigurationOutput[(int)slotId],
                                         Config.DetectedOutput[(int)slotId]);
                }

                anySlotCreated |= OutputSlots.Count > 0;
            }
            else
            {
                // Senders are replaced in the same way as for the input slots.
                foreach (Slot slot in OutputSlots)
                {
                    slot.Sender = new NetV21CmdSender(Sender, slot.Address, _endianness);
                }
            }

            if (anySlotCreated)
            {
                SlotsCreated?.Invoke(this, EventArgs.Empty);

                // Built from matrixConfig's last read value, so the offered outputs follow the
                // matrix configuration known at this moment.
                InitializeScanInputSelection(matrixConfig.Value);

                // Cleared before refilling so a second creation pass does not duplicate indexes.
                ScanInputIndexesList.Clear();
                foreach (InputSlot slot in InputSlots)
                {
                    // Only detected RF input slots are offered for power-line scanning, and the
                    // list holds their zero-based slot ids.
                    if (slot.SlotDetectionState == SlotDetectionState.Detected && slot.InputSlotType == InputSlotType.Rf)
                        ScanInputIndexesList.Add((int)(slot.InputSlotId));
                }
            }

            //Create Interconnection Board
            if (Config.DetectedConnectionBoard == ConnectionBoardType.COB5XX)
            {
                // A new InterconnectionBoard replaces the previous one on every config that
                // reports COB5XX, so anything held by the old instance stays with the old object.
                InterConnection = new InterconnectionBoard(this, _ad[(int)NetAd.ControlBoard], _endianness);

                if (Sender != null)
                {
                    // Without a transport yet, the Sender setter attaches this sender later.
                    InterConnection.Sender = new NetV21CmdSender(Sender, InterConnection.Address, _endianness);
                }

                InterConnection.SlotDetectionState = SlotDetectionState.Detected;
            }
            else if (InterConnection != null)
            {
                // The board object is kept so that HandleRxMsg and GetNameFromNetAd can still find
                // it.
                InterConnection.SlotDetectionState = SlotDetectionState.NotPresent;
            }

            //Create Spectrum Analyzer
            if (IsScanSupported)
            {
                // Scan support comes from Config, so the analyzer's detection state follows each
                // config reply.
                if (Sender != null)
                {
                    SpectrumAnalyzer.Sender = new NetV21CmdSender(Sender, SpectrumAnalyzer.Address, _endianness);
                }

                SpectrumAnalyzer.SlotDetectionState = SlotDetectionState.Detected;

            }
            else
            {
                // The analyzer object remains; only its state shows it is absent.
                SpectrumAnalyzer.SlotDetectionState = SlotDetectionState.NotPresent;
            }
        }

        /// <summary>
        /// Maps an input board type to the prefix of its parameter group names. IB2XX_M shares the
        /// IB2XX group, and any other type gives an empty prefix.
        /// </summary>
        static internal string GetDataListInputSlotGroupName(InputBoardType type)
        {
            switch (type)
            {
                case InputBoardType.IB1XX: return "IB1XX";
                case InputBoardType.IB2XX:
                case InputBoardType.IB2XX_M: return "IB2XX";
                default: return "";
            }
        }

        /// <summary>
        /// Maps an output board type to its parameter group prefix; other types give an empty
        /// prefix.
        /// </summary>
        static internal string GetDataListOutputSlotGroupName(OutputBoardType type)
        {
            switch (type)
            {
                case OutputBoardType.OB4XX: return "OB4XX";
                case OutputBoardType.OB7XX: return "OB7XX";
                default: return "";
            }
        }

        /// <summary>
        /// Update the parameters of the input slot.
        /// </summary>
        /// <param name="id">Slot id</param>
        /// <param name="declared">Type of declared module</param>
        /// <param name="detected">Type of detected module</param>
        private void InitializeInputSlot(InputSlotId id, InputBoardType detected, InputBoardType declared)
        {
            // Any exception while building the slot is caught below and discarded, and the slot is
            // then left out of InputSlots.
            try
            {
                // Only these three declared types get a real slot with parameters; any other
                // declared type gets the placeholder in the else branch.
                if (declared == InputBoardType.IB1XX || declared == InputBoardType.IB2XX || declared == InputBoardType.IB2XX_M)
                {
                    string groupName = GetDataListInputSlotGroupName(declared);

                    //retrieve the "first" id and the "last" id of the group to retrieve all parameters of the slot
                    if (Enum.TryParse($"{groupName}_{(int)id}__GROUP_FIRST", out ParameterId idFirst) &&
                        Enum.TryParse($"{groupName}_{(int)id}__GROUP_LAST", out ParameterId idLast))
                    {
                        // Example: declared IB2XX in slot id 3 looks up IB2XX_3__GROUP_FIRST and
                        // IB2XX_3__GROUP_LAST. If either name is not a ParameterId, no slot is
                        // added for that position.
                        InputSlot slot;

                        SlotDetectionState state;
                        // Example: declared IB1XX gives Detected when IB1XX is detected,
                        // NotPresent for NotPresent, Error for Error, and Unknown when IB2XX is
                        // detected.
                        if (declared == detected)
                            state = SlotDetectionState.Detected;
                        else if (detected == InputBoardType.NotPresent)
                            state = SlotDetectionState.NotPresent;
                        else if (detected == InputBoardType.Error)
                            state = SlotDetectionState.Error;
                        else
                            state = SlotDetectionState.Unknown;

                        switch (declared)
                        {
                            case InputBoardType.IB1XX:
                                // The address is InputBoardBase plus the slot id; slot id 3 gives
                                // 0x05.
                                slot = new InputSlot100(this, (byte)((int)NetAd.InputBoardBase + (byte)id), _endianness, declared, id, state);
                                // Only IB1XX slots are registered with the BoosterManager.
                                BoosterManager.RegisterSlot(id);
                                break;
                            case InputBoardType.IB2XX:
                            case InputBoardType.IB2XX_M:
                                slot = new InputSlot200(this, (byte)((int)NetAd.InputBoardBase + (byte)id), _endianness, declared, id, state);
                                break;
                            default:
                                return;
                        }

                        // Takes every parameter whose ParameterId lies between the group's first
                        // and last ids. The group's members must therefore be declared together in
                        // ParameterId, with no other group's ids in between.
                        var slotParam = Parameters.Where(x => x.Key >= idFirst && x.Key <= idLast).ToList();

                        slot.SetParameters(slotParam);

                        // Without a transport yet, the Sender setter attaches a sender later.
                        if (Sender != null)
                        {
                            slot.Sender = new NetV21CmdSender(Sender, slot.Address, _endianness);
                        }

                        InputSlots.Add(slot);

                        //Create InputStatus
                        Status.CreateInputStatus((int)id);

                        // WhenAnyValue also delivers the current IsOn value on subscribe. On each
                        // value the matching analyzer input (code = slot id + 1) can be selected
                        // only while the slot is off, gets a new label, and may move the analyzer
                        // to another input through SelectSpectrumAnalizerDefaultInput.
                        slot.WhenAnyValue(x => x.IsOn.Value).Subscribe(x =>
                        {
                            SpectrumAnalyzerInput inputSel = InputSelections.FirstOrDefault(p => p.Code == (int)slot.InputSlotId + 1);
                            // Before InitializeScanInputSelection has run, no entry matches and
                            // the value is ignored.
                            if (inputSel != null)
                            {
                                inputSel.CanBeSelected = !x;
                                inputSel.Name = SelectSpectrumAnalizerInputName(slot);
                                SelectSpectrumAnalizerDefaultInput();
                            }
                        });
                    }
                }
                else
                {
                    // Placeholder with Unknown type and NotPresent state; it gets no parameters
                    // here.
                    InputSlots.Add(new InputSlot(this, (byte)((int)NetAd.InputBoardBase + (byte)id), _endianness,
                                                 declared, id, InputSlotType.Unknown, SlotDetectionState.NotPresent));
                }
            }
            catch (Exception _ex)
            {

            }
        }

        /// <summary>
        /// Update the parameters of the output slot.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="declared">Type of declared module</param>
        /// <param name="detected">Type of detected module</param>
        private void InitializeOutputSlot(OutputSlotId id, OutputBoardType declared, OutputBoardType detected)
        {
            // As with inputs, an exception while building leaves that output slot out of
            // OutputSlots.
            try
            {
                // Only OB4XX and OB7XX get a real slot with parameters.
                if (declared == OutputBoardType.OB4XX || declared == OutputBoardType.OB7XX)
                {
                    string groupName = GetDataListOutputSlotGroupName(declared);

                    //retrieve the "first" id and the "last" id of the group to retrieve all parameters of the slot
                    if (Enum.TryParse($"{groupName}_{(int)id}__GROUP_FIRST", out ParameterId idFirst) &&
                        Enum.TryParse($"{groupName}_{(int)id}__GROUP_LAST", out ParameterId idLast))
                    {
                        SlotDetectionState state;
                        // Same mapping as for inputs: equal types give Detected, NotPresent and
                        // Error pass through, and any other mismatch gives Unknown.
                        if (declared == detected)
                            state = SlotDetectionState.Detected;
                        else if (detected == OutputBoardType.NotPresent)
                            state = SlotDetectionState.NotPresent;
                        else if (detected == OutputBoardType.Error)
                            state = SlotDetectionState.Error;
                        else
                            state = SlotDetectionState.Unknown;

                        // The address is OutBoardBase plus the slot id.
                        OutputSlot slot = new OutputSlot(this, (byte)((int)NetAd.OutBoardBase + (byte)id), _endianness, declared, id, state);

                        // As for inputs, the group's parameters must form one contiguous run of
                        // ParameterId values.
                        var slotParam = Parameters.Where(x => x.Key >= idFirst && x.Key <= idLast).ToList();

                        slot.SetParameters(slotParam);

                        if (Sender != null)
                        {
                            slot.Sender = new NetV21CmdSender(Sender, slot.Address, _endianness);
                        }

                        OutputSlots.Add(slot);
                    }
                }
                else
                {
                    // Placeholder with NotPresent state and no parameters.
                    OutputSlots.Add(new OutputSlot(this, (byte)((int)NetAd.OutBoardBase + (byte)id), _endianness,
                                                   declared, id, SlotDetectionState.NotPresent));
                }
            }
            catch (Exception _ex)
            {

            }
        }

        /// <summary>
        /// Rebuilds InputSelections for the two matrix configurations handled here. Detected input
        /// slots become entries with code slot id + 1, selectable only while the slot is off. The
        /// outputs add code 10 for _8to4, or codes 9 and 10 for _2x4to2. Any other configuration
        /// returns without touching the list or the selected input.
        /// </summary>
        private void InitializeScanInputSelection(DL_Config confg)
        {
            switch (confg)
            {
                case DL_Config._8to4:
                    InputSelections.Clear();
                    foreach (InputSlot slot in InputSlots)
                    {
                        // Placeholders and slots with mismatched boards are not offered.
                        if (slot.SlotDetectionState == SlotDetectionState.Detected)
                            InputSelections.Add(new SpectrumAnalyzerInput(((int)slot.InputSlotId) + 1)
                            {
                                Name = SelectSpectrumAnalizerInputName(slot),
                                CanBeSelected = slot.IsOn.Value == false
                            });
                    }
                    // A single output entry covers all eight outputs in this configuration.
                    InputSelections.Add(new SpectrumAnalyzerInput(10) { Name = "OUT [1..8]", CanBeSelected = true });
                    break;

                case DL_Config._2x4to2:
                    InputSelections.Clear();
                    foreach (InputSlot slot in InputSlots)
                    {
                        if (slot.SlotDetectionState == SlotDetectionState.Detected)
                            InputSelections.Add(new SpectrumAnalyzerInput(((int)slot.InputSlotId) + 1)
                            {
                                Name = SelectSpectrumAnalizerInputName(slot),
                                CanBeSelected = slot.IsOn.Value == false
                            });
                    }
                    // The two output halves get separate codes in this configuration.
                    InputSelections.Add(new SpectrumAnalyzerInput(9) { Name = "OUT [1..4]", CanBeSelected = true });
                    InputSelections.Add(new SpectrumAnalyzerInput(10) { Name = "OUT [5..8]", CanBeSelected = true });
                    break;

                default:
                    return;
            }

            // After a rebuild the current selection may be gone or blocked, so a default is
            // chosen.
            SelectSpectrumAnalizerDefaultInput();

        }

        /// <summary>
        /// Entries are named by the slot label.
        /// </summary>
        static string SelectSpectrumAnalizerInputName(InputSlot slot)
        {
            return slot.Label;
        }

        /// <summary>
        /// Keeps the current analyzer input if it is present and selectable; otherwise writes the
        /// first selectable code to the device. Example: the selected code 3 belongs to a slot
        /// switched on, and codes 1 and 2 are selectable, so code 1 is sent. If nothing is
        /// selectable, the local value drops to 0 and nothing is written.
        /// </summary>
        void SelectSpectrumAnalizerDefaultInput()
        {
            SpectrumAnalyzerInput inputSel = InputSelections.FirstOrDefault(x => x.Code == SelectedScanInputChannel);
            if (inputSel != null && inputSel.CanBeSelected) return;

            foreach (SpectrumAnalyzerInput inp in InputSelections)
            {
                if (inp.CanBeSelected)
                {
                    // Only the write is sent on this path; SelectedScanInputChannel is not changed
                    // here.
                    SendCmd_WriteInputSelection(inp.Code);
                    return;
                }
            }
            SelectedScanInputChannel = 0;
        }

        /// <summary>
        /// Gives every main and spectrum-analyzer parameter, and the alarm manager, the device's
        /// log name. It runs at the end of the Sender setter.
        /// </summary>
        private void AssignParametersDeviceId()
        {
            // Must run first, since the loops below copy Parent.LogId.
            Parent.AssignLogId();

            foreach (KeyValuePair<ParameterId, IParameter> keyValuePair in Data.Parameters)
            {
                if (keyValuePair.Value != null)
                {
                    keyValuePair.Value.DeviceName = Parent.LogId;
                }
            }

            foreach (KeyValuePair<uint, IParameter> keyValuePair in SeldeVo.MATF.Data.SaParameters.Parameters)
            {
                if (keyValuePair.Value != null)
                {
                    keyValuePair.Value.DeviceName = Parent.LogId;
                }
            }

            // The alarm manager takes its id from _device rather than Parent.
            AlarmManager.LogDeviceId = _device.LogId;
        }

        /// <summary>
        /// Routes a reply. A positive reply goes to the board at its source address, then
        /// DecodeRxMsg, then the base class; the first one that handles it wins, and one that none
        /// handles is reported through OnErrorResponse. A negative reply is dispatched by group.
        /// Except on the power-line forwarding path, the message is also passed to RemoteServer
        /// when the parent is remotable.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            bool done = false;
            // Stays true unless DecodeRxMsg clears it, so a reply handled by a board still raises
            // OnDataChanged.
            bool updateClient = true;
            // Expects a NETv21Msg; the code below reads its header directly.
            NETv21Msg netMsg = msg as NETv21Msg;

            if (NetMsg.IsPositiveResponse(netMsg.ResponseCode))
            {
                #region Hierarchical branching
                try
                {
                    // The source byte is read as a board address; 0x05, for example, falls in the
                    // input range and goes to the input slot with address 0x05.
                    NetAd netAd = (NetAd)netMsg.Header.Source;

                    if (netAd == NetAd.SpectrumAnalizer)
                    {
                        done = SpectrumAnalyzer.HandleRxMsg(msg);
                    }
                    else if (netAd >= NetAd.InputBoardBase && netAd < NetAd.OutBoardBase)
                    {
                        // If no slot has that address, for example before the first config, done
                        // stays false and the reply falls through to DecodeRxMsg.
                        InputSlot slot = InputSlots.Find(x => x.Address == (byte)netAd);
                        if (slot != null)
                        {
                            done = slot.HandleRxMsg(msg);
                        }
                    }
                    else if (netAd >= NetAd.OutBoardBase && netAd < NetAd.SpectrumAnalizer)
                    {
                        OutputSlot slot = OutputSlots.Find(x => x.Address == (byte)netAd);
                        if (slot != null)
                        {
                            done = slot.HandleRxMsg(msg);
                        }
                    }
                    else if (netAd == NetAd.ControlBoard && InterConnection != null)
                    {
                        done = InterConnection.HandleRxMsg(msg);
                    }

                    // DecodeRxMsg covers main-board groups; the base class gets what is left.
                    if (!done)
                    {
                        done = DecodeRxMsg(netMsg, out updateClient);
                        if (!done)
                        {
                            done = base.HandleRxMsg(netMsg);
                        }
                    }

                    if (!done)
                    {
                        OnErrorResponse(netMsg, Msg.ParseError.UNHANDLED_CMD, null);
                    }
                    else if (updateClient)
                    {
                        // Listeners get the group and command of the handled reply.
                        OnDataChanged((NETv21Msg.Group)(int)netMsg.Header.Group, (NETv21Msg.Command)(int)netMsg.Header.Command);
                    }
                }
                catch (MsgPayloadSizeException exc)
                {
                    // Payload size errors and all other exceptions are both logged with the
                    // device's commercial name and reported as error replies, so they do not leave
                    // this method.
                    Log.TraceException(exc, WDevice.GetCommercialName(_device.DeviceModel));
                    OnErrorResponse(netMsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, exc);
                }
                catch (Exception exc)
                {
                    Log.TraceException(exc, WDevice.GetCommercialName(_device.DeviceModel));
                    OnErrorResponse(netMsg, Msg.ParseError.RAISED_EX, exc);
                }
                #endregion Hierarchical branching
            }
            else
            {   //Response NOT POSITIVE
                switch ((NETv21Msg.Group)(int)netMsg.Header.Group)
                {
                    case NETv21Msg.Group.Bootloader:

                        switch ((NETv21Msg.Command)netMsg.Header.Command)
                        {
                            case NETv21Msg.Command.Bootloader_Read:
                            case NETv21Msg.Command.Bootloader_Erase:
                            case NETv21Msg.Command.Bootloader_Write:
                            case NETv21Msg.Command.Bootloader_Exec:
                                // For these four commands a negative reply is dropped with no
                                // error report when no upgrade is running.
                                if (_upgrader.Running)
                                    _upgrader.RxMsg(netMsg);
                                break;

                            default:
                                {
                                    OnErrorResponse(netMsg, Msg.ParseError.NONE, null);
                                }
                                break;
                        }

                        break;
                    case NETv21Msg.Group.Plm:
                        {
                            //#
                            //#       ATTENTION !!!!!!!!!!!!!!!
                            //#       The response not positive coming here MUST be referred to a PL Device (ANTENNAS) messages !!!!
                            //#
                            switch ((NETv21Msg.Command)netMsg.Header.Command)
                            {
                                case NETv21Msg.Command.Plm_Communication:
                                    // Only INVALID_PARAM is forwarded to the antenna; other codes
                                    // are logged and reported.
                                    if (netMsg.ResponseCode == NetMsg.RespCode.INVALID_PARAM)
                                    {
                                        // The power-line channel and device index come out of the
                                        // reply itself.
                                        PLMsg plmsg = PLMsg.CreateFromNetv2(netMsg, out byte channel, out byte deviceIndex);
                                        // Both indexes are checked against the device lists; a
                                        // reply for an unknown device falls through and the method
                                        // returns false.
                                        if (channel < PowerLineDevices.Count && deviceIndex < PowerLineDevices[channel].Count)
                                        {
                                            // The antenna processor's result is returned at once,
                                            // so RemoteServer is not told about this reply.
                                            return ((WDevice)PowerLineDevices[channel][deviceIndex]).MainProcessor.HandleRxMsg(plmsg);
                                        }
                                    }
                                    else
                                    {
                                        Log.Trace($"NOT HANDLED PLM ERROR: {netMsg.ResponseCode}");
                                        OnErrorResponse(netMsg, Msg.ParseError.NONE, null);
                                    }
                                    break;
                                default:
                                    OnErrorResponse(netMsg, Msg.ParseError.NONE, null);
                                    break;
                            }
                        }
                        break;
                    case NETv21Msg.Group.DataList:
                        // Negative replies to other DataList commands are ignored here.
                        if (netMsg.Header.Command == (byte)NETv21Msg.Command.DataList_Data)
                        {
                            var reason = "DataList Rd/Wr error.";

                            // The first four bytes hold the parameter address, read by
                            // BitConverter in host byte order; a shorter payload keeps the generic
                            // reason.
                            if (netMsg.PayloadSize >= 4)
                            {
                                var parId = BitConverter.ToUInt32(netMsg.Payload, 0);
                                // Looked up by address in _parameters; an unknown address leaves
                                // the reason without a parameter name.
                                var parameter = Parameter.GetParameterFromAddress(_parameters, parId);

                                if (parameter != null)
                                {
                                    reason += $" Parameter: {parameter.QualifiedName}";
                                }
                            }

                            // Raised as a warning against the source board, named by
                            // GetNameFromNetAd ("Main" for address 0, "?" if no board matches).
                            AlarmManager.SetCommunicationAlarm(netMsg.Source, GetNameFromNetAd(netMsg.Source),
                                                               Alarms.Severity.Warning,
                                                               netMsg.Header.Group,
                                                               netMsg.Header.Command,
                                                               reason);
                        }
                        break;
                    default:
                        OnErrorResponse(netMsg, Msg.ParseError.NONE, null);
                        break;
                }
            }

            // Positive and negative replies both reach this point; only the power-line forward
            // returns earlier.
            if (this.Parent is IRemotableDevice)
            {
                RemoteServer.Instance.DeviceReceivedData(this.Parent, msg);
            }

            return done;
        }
        /// <summary>
        /// Handles main-board groups. It returns false for anything it does not know so that
        /// HandleRxMsg can try the base class; raiseEvt is set to true on every path.
        /// </summary>
        private bool DecodeRxMsg(NETv21Msg msg, out bool raiseEvt)
        {
            bool done = true;
            raiseEvt = true;
            switch ((NETv21Msg.Group)(int)msg.Header.Group)
            {
                case NETv21Msg.Group.System:
                    switch ((NETv21Msg.Command)msg.Header.Command)
                    {
                        case NETv21Msg.Command.System_Status:
                        case NETv21Msg.Command.System_Status_Ext:
                            // The status payload also starts follow-up reads. LED colours are
                            // copied to slots, and pending events or errors on the main board, the
                            // connection board or any input slot trigger the matching read
                            // commands.
                            Status.SetFromPayload(msg.Payload, 0);
                            {
                                foreach (InputSlot slot in InputSlots)
                                {
                                    // InputLed is indexed by slot id, so it needs an entry for
                                    // each slot present.
                                    slot.LedColor = Status.MainStatus.InputLed[(int)slot.InputSlotId];
                                }

                                if (Status.MainStatus.EventsPending)
                                {
                                    SendCmd_ReadEvents();
                                }

                                if (Status.MainStatus.ErrorsPending)
                                {
                                    SendCmd_ReadAlarmQueue();
                                }

                                if (Status.ConnectionStatus.ErrorsPending)
                                {
                                    // InterConnection is created in the constructor, so it exists
                                    // here even before the first config.
                                    InterConnection.SendCmd_ReadAlarmQueue();
                                }

                                // Entries come from Status.CreateInputStatus, one per built slot;
                                // positions without one are null and skipped.
                                for (int i = 0; i < Status.InputStatuses.Length; i++)
                                {
                                    InputStatus inpSts = Status.InputStatuses[i];
                                    if (inpSts != null)
                                    {
                                        // The slot is looked up at most once per entry and reused
                                        // when both errors and events are pending.
                                        InputSlot slot = null;
                                        if (inpSts.ErrorsPending)
                                        {
                                            slot = InputSlots.Find(x => (int)x.InputSlotId == i);
                                            slot?.SendCmd_ReadAlarmQueue();
                                        }

                                        if (inpSts.EventsPending)
                                        {
                                            if (slot is null)
                                            {
                                                slot = InputSlots.Find(x => (int)x.InputSlotId == i);
                                            }
                                            slot?.SendCmd_ReadEvents();
                                        }
                                    }
                                }
                            }
                            break;
                        case NETv21Msg.Command.System_AppVer:
                            // The version format is chosen from the payload size.
                            _verMain = Version.CreateFromPayload(false, msg.Payload, 0,
                                                  WDevice.Device.MATF_23A, true,
                                                  Version.GetFormatFromSize(msg.PayloadSize));
                            break;
                        case NETv21Msg.Command.System_BootVer:
                            base.HandleRxMsg(msg);   //Per leggere Version
                            // Boot0 version bytes start at offset 5 and are read only for payloads
                            // of 6 to 10 bytes.
                            if (msg.PayloadSize > 5 && msg.PayloadSize <= 10)
                            {
                                Boot0_Version = Version.CreateFromPayload(true, msg.Payload, 5,
                                                          WDevice.Device.MATF_23A, false,
                                                          1);
                            }
                            break;
                        case NETv21Msg.Command.System_Event:
                            if (msg.PayloadSize >= 1)
                            {
                                Events.SetFromPayload(msg.Payload, 0);
                                // A parameter-changed event triggers a re-read of the main
                                // parameters. Antenna devices are not re-listed in that case.
                                if (Events.Codes.Contains(Events.Code.PAR_MODIFIED))
                                {
                                    BrowseMain(false);
                                }
                            }
                            break;

                        case NETv21Msg.Command.System_Config:

                            // Config must be parsed before InitializeSlots, which reads the board
                            // types from it.
                            Config.SetFromPayload(msg.Payload, 0);

                            InitializeSlots();

                            // The old collection is cleared and a new one assigned, so code
                            // holding the old instance sees it empty. RemoteScanRanges then holds
                            // exactly the ranges of this config.
                            RemoteScanRanges.Clear();
                            RemoteScanRanges scanRanges = new RemoteScanRanges();
                            foreach (RemoteScanRange scanRange in Config.RemoteScanRanges)
                            {
                                scanRanges.Add(scanRange);
                            }
                            RemoteScanRanges = scanRanges;

                            break;
                        default:
                            done = false;
                            break;
                    }

                    break;
                case NETv21Msg.Group.DataList:
                    switch ((NETv21Msg.Command)msg.Header.Command)
                    {
                        case NETv21Msg.Command.DataList_Ver:
                            break;

                        case NETv21Msg.Command.DataList_Data:
                            {
                                int indx = 0;
                                // Values in the payload are matched by address through
                                // _parameters; indx tracks the read position.
                                Parameter.SetFromPayload(_parameters, msg.Payload, ref indx);
                            }
                            break;

                        default:
                            done = false;
                            break;
                    }

                    break;
                case NETv21Msg.Group.Control:
                    switch ((NETv21Msg.Command)msg.Header.Command)
                    {
                        case NETv21Msg.Command.Control_Save:
                            break;

                        case NETv21Msg.Command.Control_Autostatus:
                            this.AutoStatus.SetFromPayload(msg.Payload, 0);
                            break;

                        case NETv21Msg.Command.Control_SaData:
                            // Raw scan data is handed to the analyzer to decode.
                            this.SpectrumAnalyzer.SetScanData(msg.Payload);
                            break;

                        default:
                            done = false;
                            break;
                    }
                    break;
                case NETv21Msg.Group.Plm:
                    // Power-line replies are decoded by the base class, and its result decides
                    // done.
                    done = base.HandlePlmRxMsg(msg);
                    break;
                #region New Alarm Generic Definition
                case NETv21Msg.Group.Alarm:
                    switch ((NETv21Msg.Command)msg.Header.Command)
                    {
                        case NETv21Msg.Command.Alarms_Reset:
                            break;
                        case NETv21Msg.Command.Alarms_Ver:
                            // A version reply clears every alarm held by the manager.
                            // ReadAlarmsState sends the version read before the state reads.
                            AlarmManager.Clear();
                            break;
                        case NETv21Msg.Command.Alarms_State:
                            if (msg.PayloadSize > 0)
                            {
                                int indx = 0;
                                // State and queue replies share one parser; the last argument
                                // tells them apart, true for the queue. Empty payloads are
                                // skipped.
                                AlarmManager.SetState(msg.Header.Source, "Main", msg.Payload, ref indx, false);
                            }
                            break;
                        case NETv21Msg.Command.Alarms_Queue:
                            if (msg.PayloadSize > 0)
                            {
                                int indx = 0;
                                AlarmManager.SetState(msg.Header.Source, "Main", msg.Payload, ref indx, true);
                            }
                            break;
                        default:
                            done = false;
                            break;
                    }
                    break;
                #endregion New Alarm Generic Definition
                case NETv21Msg.Group.Bootloader:
                    switch ((NETv21Msg.Command)msg.Header.Command)
                    {
                        case NETv21Msg.Command.Bootloader_Read:
                        case NETv21Msg.Command.Bootloader_Erase:
                        case NETv21Msg.Command.Bootloader_Write:
                        case NETv21Msg.Command.Bootloader_Exec:
                            // With no upgrade running, done is false and HandleRxMsg offers the
                            // reply to the base class.
                            if (_upgrader.Running)
                            {
                                _upgrader.RxMsg(msg);
                            }
                            else
                            {
                                done = false;
                            }
                            break;

                        default:
                            done = false;
                            break;
                    }

                    break;

                default:
                    done = false;
                    break;
            }

            return done;
        }
        protected override void ExecBrowse()
        {
            // An open command is sent before any browse step.
            SendCmd_Open("WISDBG", "");
            base.ExecBrowse();
            switch (_browseData.Mode)
            {
                case WDevice.BrowsingMode.Start:
                    // Without a product version only the config is read, and the mode moves on to
                    // FinishMinimalBrowse.
                    if (_device.ProductVer == null)
                    {
                        _browseData.Mode = WDevice.BrowsingMode.FinishMinimalBrowse;
                        SendCmd_ReadConfig();
                    }
                    else
                    {
                        // Full browse order: device log off, main parameters and power-line state,
                        // alarms, diagnostics, then each board and, with scan support, the
                        // analyzer and its parameters.
                        SendCmd_EnableLog(false);

                        BrowseMain();

                        ReadAlarmsState();

                        ReadDiagnosticCommon();

                        // Slots are browsed only if a config has already filled the lists.
                        InterConnection?.Browse();

                        foreach (InputSlot slot in InputSlots)
                        {
                            slot.Browse();
                        }

                        foreach (OutputSlot slot in OutputSlots)
                        {
                            slot.Browse();
                        }

                        if (IsScanSupported)
                        {
                            SpectrumAnalyzer.Browse();

                            ReadSaParameters();
                        }
                    }
                    break;
                case WDevice.BrowsingMode.UserNameRead1:
                case WDevice.BrowsingMode.LabelOnlyRead:
                    // Label-only modes read the config, the three names and the matrix
                    // configuration.
                    SendCmd_ReadConfig();
                    ((IParameterCommandSender)_sender).SendCmd_ReadParameter(Name);
                    ((IParameterCommandSender)_sender).SendCmd_ReadParameter(Name_14);
                    ((IParameterCommandSender)_sender).SendCmd_ReadParameter(Name_58);
                    ((IParameterCommandSender)_sender).SendCmd_ReadParameter(matrixConfig);
                    break;
            }
            // Sent in every mode, including modes the switch does not handle.
            SendCmd_ReadWho();
        }
        private void BrowseMain(bool updateAntennaDevices = true)
        {
            // Extended status comes first. Then one read is sent per parameter whose address is
            // below 0x1900000 or between 0x92E0000 and 0xBC20000; NodeSaveSettings uses the same
            // address filter.
            SendCmd_ReadStatusExt();
            int i = 0;
            foreach (IParameter parameter in Parameters.Values)
            {
                if (parameter != null)
                {
                    if (parameter.Address < 0x1900000 ||
                        (0x92E0000 <= parameter.Address && parameter.Address <= 0xBC20000))
                    {
                        // Writes a running two-digit index with each parameter's name, address and
                        // access to the console.
                        Console.WriteLine($"{(i++):D02}: {parameter.Name}, 0x{parameter.Address:X08}, Access = {parameter.Descriptor.Access}");
                        ((IParameterCommandSender)_sender).SendCmd_ReadParameter(parameter);
                    }
                }
            }
            // Power-line discovery state is always read. The device list is read only when
            // updateAntennaDevices is true, and System_Event handling passes false.
            base.SendCmd_ReadPlmDiscovery();
            base.SendCmd_ReadPlmDiscoveryMode();
            if (updateAntennaDevices)
            {
                base.SendCmd_ReadPlmGetDevices();
            }
        }

        private void ReadAlarmsState()
        {
            // Version first, then one state read per alarm type in the descriptor; with no
            // descriptor loaded, only the version is read.
            SendCmd_ReadAlarmVer();

            if (AlarmManager.Descriptor != null)
            {
                foreach (Alarms.AlarmType type in AlarmManager.Descriptor.AlarmTypes)
                {
                    SendCmd_ReadAlarmState((byte)type.Code);
                }
            }
        }

        //Command to target
        public void SendCmd_ReadWho()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadWho();
        }

        /// <summary>
        /// Status and alarm commands go through the main-board sender, so the Sender setter must
        /// have run first.
        /// </summary>
        public void SendCmd_ReadStatusExt()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadStatusExt(Norberio.Physical.CommMgr.TxPriorityLevel.Medium);
        }

        public void SendCmd_ReadStatus()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadStatus();
        }

        public void SendCmd_ReadEvents()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadEvents();
        }

        internal void SendCmd_ReadAlarmVer()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadAlarmVer();
        }

        internal void SendCmd_ReadAlarmQueue()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadAlarmQueue();
        }

        public void SendCmd_ReadAlarmState(byte type)
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadAlarmState(type);
        }

        public void SendCmd_ReadConfig()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadConfig();
        }

        public void SendCmd_EnableLog(bool enable)
        {
            ((NetV21CmdSender)_sender).SendCmd_EnableLog(enable);
        }

        public void SendCmd_ReadAutoStatus()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadAutoStatus();
        }

        /// <summary>
        /// Disabling is skipped silently when the device is reached through a slave manager.
        /// Enabling needs a non-zero period, so (true, 0) throws InvalidParamException.
        /// </summary>
        public void SendCmd_WriteAutoStatus(bool enabled, int ms = 0)
        {
            if (!enabled && _device.IsConnectedThroughSlaveManager)
            {
                return;
            }

            if (enabled && ms == 0)
            {
                throw new InvalidParamException("Can't enable autostatus with 0 ms period.");
            }
            ((NetV2CmdSender)_sender).SendCmd_WriteAutoStatus(enabled, ms);
        }

        /// <summary>
        /// Asks the unit to store all parameters; SaveAllParameters and NodeLoadSettings lead here.
        /// </summary>
        public void SendCmd_SaveAllParam()
        {
            ((NetV21CmdSender)_sender).SendCmd_SaveAllParams();
        }

        public void SendCmd_WriteActCodeSet(byte[] code)
        {
            ((NetV21CmdSender)_sender).SendCmd_WriteActCodeSet(code);
        }

        #region Parameters methods
        /// <summary>
        /// The DataList overloads forward to the main-board sender for both parameter families.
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
            SendCmd_SaveAllParam();
        }
        #endregion Parameters methods

        /// <summary>
        /// Begin and end are sent only once the unit reports its power line initialised; otherwise
        /// the call does nothing.
        /// </summary>
        public void SendCmd_PlmCommBegin(int channel, int deviceIndex)
        {
            if (IsPowerLineSupported)
            {
                ((NetV21CmdSender)_sender).SendCmd_PlmCommBegin(channel, deviceIndex);
            }
        }

        public void SendCmd_PlmCommEnd(int channel, int deviceIndex)
        {
            if (IsPowerLineSupported)
            {
                ((NetV21CmdSender)_sender).SendCmd_PlmCommEnd(channel, deviceIndex);
            }
        }

        public IFwUpdater FwUpdateManager => _upgrader;

        /// <summary>
        /// Turns a zero-based input index into its one-based label; 0 gives "1".
        /// </summary>
        public string GetInputName(int input)
        {
            return string.Format("{0}", input + 1);
        }

        /// <summary>
        /// Setting the transport builds one NetV21CmdSender per board, each addressed to that
        /// board, so the main processor, analyzer, every slot and the interconnection board share
        /// the transport. Slots created later get their sender in InitializeSlots or
        /// InitializeInputSlot.
        /// </summary>
        public override Sender Sender
        {
            set
            {
                _sender = new NetV21CmdSender(value, _ad[(int)NetAd.Main], _endianness);

                // Channels[0] is the analyzer and gets the SpectrumAnalizer address.
                Channels[0].Sender = new NetV21CmdSender(value, _ad[(int)NetAd.SpectrumAnalizer], _endianness);

                foreach (Slot slot in InputSlots)
                {
                    slot.Sender = new NetV21CmdSender(value, slot.Address, _endianness);
                }

                foreach (Slot slot in OutputSlots)
                {
                    slot.Sender = new NetV21CmdSender(value, slot.Address, _endianness);
                }

                if (InterConnection != null)
                {
                    InterConnection.Sender = new NetV21CmdSender(value, _ad[(int)NetAd.ControlBoard], _endianness);
                }
                // Log ids are set again on every transport change.
                AssignParametersDeviceId();
            }
        }

        #region Uppper level method for diagnostics. To optimize memory occupation.
        public void ReadDiagnosticCommon()
        {
            // Reads the main parameters in the DIAGNOSTICS group.
            ReadParamtersGroup("DIAGNOSTICS");
        }

        /// <summary>
        /// Each input and output slot reads its own diagnostics.
        /// </summary>
        public void ReadSlotsDiagnostic()
        {
            foreach (InputSlot slot in InputSlots)
            {
                slot.ReadDiagnostic();
            }

            foreach (OutputSlot slot in OutputSlots)
            {
                slot.ReadDiagnostic();
            }
        }

        #endregion

        private void ReadParamtersGroup(string groupName)
        {
            // Reads are queued from a background task, so the method returns before any command is
            // sent.
            Task.Run(() =>
            {
                var paramsSelection = Parameters.Where(x => x.Value.Descriptor.GroupName == groupName);
                foreach (var param in paramsSelection)
                {
                    // Parameters that are not readable are skipped.
                    if (param.Value.IsReadable)
                    {
                        ((IParameterCommandSender)_sender).SendCmd_ReadParameter(param.Value);
                    }
                }
            });
        }

        #region Parametri Scan
        /// <summary>
        /// Reads every readable spectrum-analyzer parameter; ExecBrowse calls it only when scan is
        /// supported.
        /// </summary>
        public void ReadSaParameters()
        {
            foreach (KeyValuePair<uint, IParameter> kvp in SeldeVo.MATF.Data.SaParameters.Parameters)
            {
                if (kvp.Value.IsReadable)
                {
                    ((IParameterCommandSender)_sender).SendCmd_ReadParameter(kvp.Value);
                }
            }
        }


        /// <summary>
        /// Three power-line device types map to an xFA device placed on the given channel,
        /// diversity, bus id and index; any other type throws MsgPayloadDataException.
        /// </summary>
        protected override PLDevice CreatePlmDevice(PLDevice.Type type, byte ch, byte diversity, uint busId, byte index)
        {
            switch (type)
            {
                case PLDevice.Type.PD2x24_Vega_SlotCAM:
                case PLDevice.Type.PD_Vega_SlotCAM:
                case PLDevice.Type.PD2x24_Pairing:
                    {
                        SeldeVo.xFA.xFA plDev = new SeldeVo.xFA.xFA(Parent);
                        plDev.Channel = ch;
                        plDev.Diversity = diversity;
                        plDev.BusID = busId;
                        plDev.Index = index;
                        return plDev;
                    }
                default:
                    throw new MsgPayloadDataException("Unknown power line device.");
            }
        }

        public override List<Channel> Channels => _channels;

        public bool IsFreqInRange(int freqHz)
        {
            return RemoteScanRanges.IsFreqInRange(freqHz);
        }

        public int MinScanEvalTime => 250;

        public bool IsAutoStatusRequired => false;

        public int ScanChannelsNum => 1;

        /// <summary>
        /// Filled only by CreatePredefinedScanBands.
        /// </summary>
        public List<RemoteScanRange> PredefinedSanRanges => _predefinedScanRanges;

        public List<int> ScanSteps { get; private set; }

        public bool IsScanSupported => Config.IsSASupported;

        public List<int> SweepTimeList { get; }

        public List<int> AttenuationList { get; }

        public int SweepTime
        {
            get => _sweepTime;
            set => Set(ref _sweepTime, value);
        }

        public int Attenuation
        {
            get => _attenuation;
            set => Set(ref _attenuation, value);
        }

        public int SelectedScanInputChannel
        {
            get => _selectedScanInputChannel;
            set => Set(ref _selectedScanInputChannel, value);
        }

        public List<SpectrumAnalyzerInput> InputSelections { get; }

        public void SendCmd_WriteSweepTime(int value)
        {
            // Sent only when the config reports analyzer support; the value is written as a 16-bit
            // unsigned number.
            if (IsScanSupported)
                ((IParameterCommandSender)_sender).SendCmd_WriteParameter(_saSweepTime, (ushort)value);
        }

        public void SendCmd_WriteAttenuation(int value)
        {
            // The attenuation value is written as an SaMode.
            if (IsScanSupported)
                ((IParameterCommandSender)_sender).SendCmd_WriteParameter(_saMode, (SaMode)value);
        }

        public void SendCmd_WriteInputSelection(int value)
        {
            // Skipped before the config reports scan support or when no transport is set.
            if (IsScanSupported && _sender != null)
                ((IParameterCommandSender)_sender).SendCmd_WriteParameter(Parameters[ParameterId.SA_IN__GROUP_FIRST], (byte)value);
        }

        /// <summary>
        /// Blocks switching an input while the analyzer scans it. With a scan running on code 4,
        /// slot id 3 returns false and every other slot returns true.
        /// </summary>
        public bool CanInputOnStateBeChanged(InputSlotId slotId)
        {
            if (SpectrumAnalyzer.IsScanRunning && SelectedScanInputChannel == ((int)slotId) + 1)
                return false;
            return true;
        }

        /// <summary>
        /// Rebuilds the six candidate bands and keeps those whose lower and upper frequency each
        /// fall inside some allowed range; the two ends may lie in different ranges. Example:
        /// allowed 470–600 MHz and 650–700 MHz keep 470–663 MHz (470 in the first, 663 in the
        /// second) and drop 510–800 MHz, whose 800 MHz end lies in neither.
        /// </summary>
        private void CreatePredefinedScanBands()
        {
            _predefinedScanRanges.Clear();
            _predefinedScanRanges.Add(new RemoteScanRange { MinFreqHz = 470000000, MaxFreqHz = 663000000 });
            _predefinedScanRanges.Add(new RemoteScanRange { MinFreqHz = 470000000, MaxFreqHz = 700000000 });
            _predefinedScanRanges.Add(new RemoteScanRange { MinFreqHz = 510000000, MaxFreqHz = 700000000 });
            _predefinedScanRanges.Add(new RemoteScanRange { MinFreqHz = 510000000, MaxFreqHz = 800000000 });
            _predefinedScanRanges.Add(new RemoteScanRange { MinFreqHz = 940000000, MaxFreqHz = 960000000 });
            _predefinedScanRanges.Add(new RemoteScanRange { MinFreqHz = 960000000, MaxFreqHz = 1160000000 });

            // Removal waits for a second pass because a List cannot be changed while foreach walks
            // it.
            List<RemoteScanRange> removeList = new List<RemoteScanRange>();
            foreach (RemoteScanRange predefRange in _predefinedScanRanges)
            {
                bool maxbound = false;
                bool minbound = false;
                foreach (RemoteScanRange allowedRange in RemoteScanRanges)
                {
                    // Sets maxbound when the band's lower end lies in an allowed range.
                    if (allowedRange.IsFreqInRange(predefRange.MinFreqHz))
                    {
                        maxbound = true;
                        break;
                    }
                }

                foreach (RemoteScanRange allowedRange in RemoteScanRanges)
                {
                    // Sets minbound when the band's upper end lies in an allowed range.
                    if (allowedRange.IsFreqInRange(predefRange.MaxFreqHz))
                    {
                        minbound = true;
                        break;
                    }
                }

                if (minbound == false || maxbound == false)
                {
                    removeList.Add(predefRange);
                }
            }

            foreach (RemoteScanRange remRange in removeList)
            {
                _predefinedScanRanges.Remove(remRange);
            }
        }

        #endregion
        #region Alarms
        /// <summary>
        /// Loads the alarm descriptor from an embedded JSON resource. Any failure is written to the
        /// console, and while the descriptor is null ReadAlarmsState reads only the alarm version.
        /// </summary>
        public void DeSerializesJsonAlarm()
        {
            try
            {
                var resourceName = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("SeldeVo.MATF.Data.23A_alarms.json");
                AlarmManager.LoadDescriptorFromJsonResource(resourceName);
            }
            catch (Exception _ex)
            {
                Console.WriteLine(_ex);
            }

        }

        /// <summary>
        /// Forwards an alarm reset to the unit for the given board address, type, code and index.
        /// </summary>
        public void ResetAlarmOnTarget(byte ad, byte type, byte code, byte index)
        {
            ((NetV21CmdSender)_sender).SendCmd_ResetAlarm(ad, type, code, index);
        }

        /// <summary>
        /// Names a board by bus address: 0 is "Main". It then tries input and output slot labels,
        /// the interconnection board, and the analyzer when scan is supported. Any other address
        /// gives "?".
        /// </summary>
        public string GetNameFromNetAd(byte ad)
        {
            if (ad == (byte)NetAd.Main)
            {
                return "Main";
            }
            else
            {
                Board board = InputSlots.FirstOrDefault(x => x.Address == ad);
                if (board != null)
                {
                    return board.Label;
                }

                board = OutputSlots.FirstOrDefault(x => x.Address == ad);
                if (board != null)
                {
                    return board.Label;
                }

                if (InterConnection != null && ad == (byte)NetAd.ControlBoard)
                {
                    return InterConnection.Label;
                }

                if (IsScanSupported && ad == (byte)NetAd.SpectrumAnalizer)
                {
                    return SpectrumAnalyzer.Label;
                }
            }

            return "?";
        }
        #endregion

        #region save setting/config
        /// <summary>
        /// Adds the device element from SaveConfig and tags it with the configuration string that
        /// NodeLoadConfig later compares. It then appends each board's node and three fixed board
        /// description nodes.
        /// </summary>
        public void NodeSaveConfig(XElement root)
        {
            var device = SaveConfig(root);
            device.Add(new XAttribute("Config", ((StringParameter)Parameters[ParameterId.CONFIG_CONFIG_STR]).Value));

            foreach (InputSlot slot in InputSlots)
            {
                ((IDeviceSaveConfig)slot).NodeSaveConfig(device);
            }

            foreach (OutputSlot slot in OutputSlots)
            {
                ((IDeviceSaveConfig)slot).NodeSaveConfig(device);
            }

            InterConnection?.NodeSaveConfig(device);

            SpectrumAnalyzer.NodeSaveConfig(device);

            //Boards
            {
                var node = new XElement("Config");
                node.Add(new XAttribute("Board", "A2B"));
                node.Add(new XAttribute("Name", "A2B"));
                node.Add(new XAttribute("Model", ""));
                node.Add(new XAttribute("Serial", ""));
                node.Add(new XAttribute("OLBoard", ((StringParameter)Parameters[ParameterId.A2B_SN]).Value));
                // HW_Rev is written as two uppercase hex digits; 10 becomes "0A".
                node.Add(new XAttribute("HW_Rev", $"{((UInt8Parameter)Parameters[ParameterId.A2B__GROUP_FIRST]).Value:X02}"));
                device.Add(node);
            }
            {
                var node = new XElement("Config");
                node.Add(new XAttribute("Board", "Matrix"));
                node.Add(new XAttribute("Name", ""));
                node.Add(new XAttribute("Model", ""));
                node.Add(new XAttribute("Serial", ""));
                node.Add(new XAttribute("OLBoard", ((StringParameter)Parameters[ParameterId.MAT3XX_SN]).Value));
                node.Add(new XAttribute("HW_Rev", $"{((UInt8Parameter)Parameters[ParameterId.MAT3XX__GROUP_FIRST]).Value:X02}"));
                device.Add(node);
            }
            {
                var node = new XElement("Config");
                node.Add(new XAttribute("Board", "Panel"));
                node.Add(new XAttribute("Name", ""));
                node.Add(new XAttribute("Model", Parent.DeviceID.Model));
                node.Add(new XAttribute("Serial", ""));
                node.Add(new XAttribute("OLBoard", ((StringParameter)Parameters[ParameterId.MB__GROUP_FIRST]).Value));
                node.Add(new XAttribute("HW_Rev", $"{((UInt8Parameter)Parameters[ParameterId.MB_HW_REV_BOARD]).Value:X02}"));
                device.Add(node);
            }
        }

        /// <summary>
        /// Writes the main DataList settings, using the same address filter as BrowseMain minus one
        /// excluded block, and then the input slots' settings under Slots. Output slots are not
        /// written here.
        /// </summary>
        internal void NodeSaveSettings(XElement root)
        {
            XElement elMain = new XElement("Main");
            {
                XElement node = new XElement("DataList");

                foreach (IParameter param in Parameters.Values)

                {
                    if (param != null)
                    {
                        if (param.Address < 0x1900000 ||
                            (0x92E0000 <= param.Address && param.Address <= 0xBC20000)
                        )
                        {
                            //Exclude specific parameters from being part of the SaveSetting/LoadSetting feature
                            if (!(param.Address >= 0xC80000 &&
                                  param.Address <= 0xCB0000))
                            {
                                param.SaveToSettings(node);
                            }
                        }
                    }
                }

                elMain.Add(node);
            }
            root.Add(elMain);

            XElement elSlots = new XElement("Slots");
            foreach (InputSlot slot in InputSlots)
            {
                slot.SaveSettings(elSlots);
            }
            root.Add(elSlots);
        }

        /// <summary>
        /// Checks that a loaded file matches the connected device's configuration string. The
        /// mismatch exception is raised inside the try, so it reaches the caller as the inner
        /// exception of "Error occurred reading configuration string.".
        /// </summary>
        internal void NodeLoadConfig(XElement root)
        {
            XElement el;
            try
            {
                el = root.GetElement("Configuration");
            }
            catch (Exception _ex)
            {
                throw new Exception("Can't find root configuration node.");
            }

            try
            {
                string config = "";
                el.GetAttribute("Config", ref config);

                string config2 = ((StringParameter)Parameters[ParameterId.CONFIG_CONFIG_STR]).Value;
                if (config != config2)
                {
                    throw new Exception($"Loaded file configuration \"{config}\" not compatible with connected device configuration \"{config2}\".");
                }
            }
            catch (Exception _ex)
            {
                throw new Exception("Error occurred reading configuration string.", _ex);
            }
        }

        /// <summary>
        /// Loads main settings, then slot settings, wrapping each failure with the part that
        /// failed. The save-all command is sent only when both succeed.
        /// </summary>
        internal void NodeLoadSettings(XElement root)
        {
            try
            {
                LoadMainUserSettings(root);
            }
            catch (Exception _ex)
            {
                throw new Exception("Error occurred loading Main user settings.", _ex);
            }

            try
            {
                LoadSlotsUserSettings(root);
            }
            catch (Exception _ex)
            {
                throw new Exception("Error occurred loading Slots user settings.", _ex);
            }

            SaveAllParameters();
        }

        private void LoadMainUserSettings(XElement root)
        {
            XElement elMain = root.GetElement("Main");
            XElement elInput = elMain.GetElement("DataList");
            if (elInput != null)
            {
                // Parameters are keyed here by their numeric ParameterId, not by wire address as
                // in _parameters.
                Dictionary<IParameter, SettingsData> list = LoadDataListUserSettings(elInput, Parameters.ToDictionary(kvp => (uint)kvp.Key, kvp => kvp.Value));
                // Writes go through AppMsgSender used as an IParameterCommandSender.
                WriteUserSettings(list, AppMsgSender as IParameterCommandSender);
            }
        }

        private void LoadSlotsUserSettings(XElement root)
        {
            XElement elSlots = root.GetElement("Slots");
            // Each slot element needs Model and ID attributes. ID goes through Enum.TryParse, so a
            // name or a numeric value is accepted. The first failing element throws and stops the
            // loop, after earlier slots have already been written.
            foreach (XElement el in elSlots.Elements("InpputSlot"))
            {
                string model = "";
                string sInputSlotId = "";

                try
                {
                    el.GetAttribute("Model", ref model);
                }
                catch (Exception _ex)
                {
                    throw new Exception("Missing \"Model\" attribute on input slot data.", _ex);
                }

                try
                {
                    el.GetAttribute("ID", ref sInputSlotId);
                }
                catch (Exception _ex)
                {
                    throw new Exception("Missing \"ID\" attribute on input slot data.", _ex);
                }

                if (Enum.TryParse(sInputSlotId, out InputSlotId inputSlotId))
                {
                    InputSlot inputSlot = InputSlots.FirstOrDefault(x => x.InputSlotId == inputSlotId);

                    if (inputSlot != null)
                    {
                        // The saved model must equal the connected slot's model, or the element is
                        // refused.
                        if (inputSlot.Model == model)
                        {
                            XElement elUserSet = el.GetElement("DataList");
                            Dictionary<IParameter, SettingsData> list = LoadDataListUserSettings(elUserSet, inputSlot.Parameters.ToDictionary(kvp => (uint)kvp.Key, kvp => kvp.Value));
                            WriteUserSettings(list, AppMsgSender as IParameterCommandSender);
                        }
                        else
                        {
                            throw new Exception($"Input slot ID={sInputSlotId} model={model} does not match with target device input slot model={inputSlot.Model}.");
                        }
                    }
                    else
                    {
                        throw new Exception($"Can not find input slot ID = {sInputSlotId}.");
                    }
                }
                else
                {
                    throw new Exception($"Invalid input slot ID = {sInputSlotId}.");
                }
            }
        }
        #endregion

        #region Power Line (Explicit interface implementation)
        /// <summary>
        /// The explicit interface members forward to the base power-line implementation.
        /// </summary>
        event ScanRunInfoEventHandler IPowerLineDevMaster.ScanRunInfo
        {
            add => ScanRunInfo += value;
            remove => ScanRunInfo -= value;
        }

        event ActivityEventHandler IPowerLineDevMaster.Activity
        {
            add => base.Activity += value;
            remove => base.Activity -= value;
        }

        U16Data IPowerLineDevMaster.PlmTimeout => PlmTimeout;

        BoolData IPowerLineDevMaster.IsPwrLineDeviceScaRunning => IsPwrLineDeviceScaRunning;

        PowerLineDevices IPowerLineDevMaster.PowerLineDevices => base.PowerLineDevices;
        List<int> IPowerLineDevMaster.ScanInputIndexesList => ScanInputIndexesList;

        void IPowerLineDevMaster.SendCmd_ReadPlmDiscoveryMode()
        {
            SendCmd_ReadPlmDiscoveryMode();
        }

        void IPowerLineDevMaster.SendCmd_WritePlmDiscoveryMode(AntennaScanMode.Mode mode)
        {
            SendCmd_WritePlmDiscoveryMode(mode);
        }

        void IPowerLineDevMaster.SendCmd_ReadPlmCommunicationTimeout()
        {
            SendCmd_ReadPlmCommunicationTimeout();
        }

        void IPowerLineDevMaster.SendCmd_WritePlmCommunicationTimeout(ushort value)
        {
            SendCmd_WritePlmCommunicationTimeout(value);
        }

        void IPowerLineDevMaster.SendCmd_ReadPlmGetDevices()
        {
            SendCmd_ReadPlmGetDevices();
        }

        void IPowerLineDevMaster.SendCmd_ReadPlmDiscovery()
        {
            SendCmd_ReadPlmDiscovery();
        }

        void IPowerLineDevMaster.SendCmd_WriteAntennaScanStart(byte channel = 255)
        {
            SendCmd_WriteAntennaScanStart(channel);
        }

        void IPowerLineDevMaster.SendCmd_WriteAntennaScanStop()
        {
            SendCmd_WriteAntennaScanStop();
        }

        void IPowerLineDevMaster.SendCmd_ReadPlmDiscoveryInfo()
        {
            SendCmd_ReadPlmDiscoveryInfo();
        }

        void IPowerLineDevMaster.SendCmd_ReadPlmDeviceInfo(int channel, int deviceIndex)
        {
            SendCmd_ReadPlmDeviceInfo(channel, deviceIndex);
        }

        void IPowerLineDevMaster.SendCmd_WritePlmClearMemory(byte input)
        {
            SendCmd_WritePlmClearMemory(input);
        }
        #endregion
    }
}
