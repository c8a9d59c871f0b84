/*
 * Drives a NETv1 wireless device and keeps a local copy of its settings. The browse routine sends
 * batches of read requests, and each reply comes back through HandleRxMsg. HandleRxMsg offers the
 * reply in turn to the firmware upgrader, the single Transmitter, the local decoder and then the
 * base processor. The local decoder copies reply payloads into data objects created once in the
 * constructor, and answers most write acknowledgements by sending the matching read, so the local
 * copy follows what the device stored. The channel memory manager only exists after a channel
 * memory info reply, so the channel memory members check for it first. Each SendCmd_ method casts
 * the shared sender to NetV1CmdSender, which the Sender setter installs and also hands to the
 * Transmitter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norberio.Common;
using Norberio.Protocol;
using Norberio.Physical;
using Norberio.Transport;
using Norberio.Common.Data;
using Norberio.Common.Exceptions;
using SeldeVo.MtpMth.Data;
using Version = SeldeVo.Version;
using static SeldeVo.WDevice;

namespace SeldeVo.MtpMth
{
    using Log = Norberio.Common.Log;
    using BatteryType = SeldeVo.MtpMth.Data.BatteryType;
    using LedMode = SeldeVo.MtpMth.Data.LedMode;

    /// <summary>
    /// Implements the channel memory interfaces by forwarding to _chMemWrManager and the firmware
    /// update interface through _upgrader; the device feature flags near the end are virtual, so
    /// subclasses can override them.
    /// </summary>
    public class Proc : Processor, IChMemMgr, IChMemProcessor, IFwUpdateDevice
    {
        /// <summary>
        /// The one transmitter of this device, built on the first base address; HandleRxMsg gives
        /// it every ACK the upgrader did not take, and the Sender setter keeps it on the same
        /// sender as this class.
        /// </summary>
        public Transmitter Transmitter;
        /// <summary>
        /// Holds just Transmitter; TunableChannels exposes it through ITunableChannel.
        /// </summary>
        private List<Transmitter> _transmitters;
        /// <summary>
        /// Built by the first CH_MEM_INFO_RD reply and not replaced afterwards; until then it is
        /// null, and the members that forward to it return false or null, or attach nothing.
        /// </summary>
        protected ChMemMgr _chMemWrManager;
        /// <summary>
        /// While Running, it receives AUDIO_EXT_RD, ERASE and AUDIO_EXT_WR replies before any other
        /// handler can see them.
        /// </summary>
        private Netv1FwUpgrader _upgrader;
        /// <summary>
        /// Preset index queues, each filled in send order by its SendCmd_ preset method right after
        /// the command is sent.
        /// </summary>
        protected ThreadSafeQueue<int> _presetReadNameQueue;
        protected ThreadSafeQueue<int> _presetWriteNameQueue;
        protected ThreadSafeQueue<int> _presetReadDataQueue;
        protected ThreadSafeQueue<int> _presetWriteDataQueue;
        /// <summary>
        /// Copy of the first 10 payload bytes of the last ID_RD reply the base accepted;
        /// UpdateHwRevision patches bytes 8 and 9 and writes the whole buffer back to the device.
        /// </summary>
        private byte[] _idPayload;

        public int GAIN_MIN { get; protected set; }
        public int GAIN_MAX { get; protected set; }

        /// <summary>
        /// Set from FLASH_RD replies; its value also picks the bootloader password used the next
        /// time ExecBrowse opens a session.
        /// </summary>
        public Version BootloaderVersion { get; private set; }
        /// <summary>
        /// This and the data objects below are created once in the constructor and then refilled in
        /// place by SetFromPayload, so references taken from these properties keep showing current
        /// values.
        /// </summary>
        public Name ReceiverName { get; private set; }
        public Range Range { get; private set; }
        public PllStep PllStep { get; private set; }
        /// <summary>
        /// Besides its own size and entries, it receives the Range object and the FrequencyStep
        /// derived from the step reply.
        /// </summary>
        public PowerProfileTable PowerProfileTable { get; private set; }
        public PowerTableIndex PowerTableIndex { get; private set; }
        /// <summary>
        /// Refilled by each STATUS_RD reply; IsModBandwidthEditable reads from it.
        /// </summary>
        public Status Status { get; private set; }
        /// <summary>
        /// Its BatteryDataMode is copied from BatteryData each time a BATTERY_MODE_RD reply is
        /// decoded.
        /// </summary>
        public Battery Battery { get; private set; }
        public BatteryData BatteryData { get; private set; }
        public LedSettings LedSettings { get; private set; }
        public MicSettings MicSettings { get; private set; }
        public AudioSettings AudioSettings { get; private set; }
       
        /// <summary>
        /// Refilled from every DEBUG reply, whatever its subcommand.
        /// </summary>
        public DebugData DebugData { get; private set; }

        public int[] HP_FILTER_TAB { get; protected set; }

        /// <summary>
        /// Constructor. Browsing opens the session first, with the user and bootloader passwords.
        /// </summary>
        /// <param name="device">MTP/MTH device.</param>
        /// <param name="model">device model.</param>
        public Proc(WDevice device, WDevice.Device model)
            : base(device, ConnectionData.ApplicationProtocol.NETv1, new byte[] { 0 }, new List<DeviceMemory>(), WDevice.Endianness.Little, model, null, InquireFirstCommand.Open)
        {
            // _ad and _endianness are inherited from the base; the transmitter uses the first
            // address and shares the same endianness as every data object built below.
            Transmitter = new Transmitter(this, _ad[0], _endianness);
            _transmitters = new List<Transmitter>() { Transmitter };
            _upgrader = new Netv1FwUpgrader(this);
            _presetReadNameQueue = new ThreadSafeQueue<int>();
            _presetWriteNameQueue = new ThreadSafeQueue<int>();
            _presetReadDataQueue = new ThreadSafeQueue<int>();
            _presetWriteDataQueue = new ThreadSafeQueue<int>();
            // Ten bytes, the same length HandleRxMsg copies from ID_RD replies.
            _idPayload = new byte[10];
            ReceiverName = new Name(8);
            Range = new Range(_endianness);
            PllStep = new PllStep(_endianness);
            PowerProfileTable = new PowerProfileTable(_endianness);
            PowerTableIndex = new PowerTableIndex(_endianness);
            Status = new Status(_endianness);
            Battery = new Battery(_endianness);
            BatteryData = new BatteryData(_endianness);
            LedSettings = new LedSettings(_endianness);
            MicSettings = new MicSettings(_endianness);
            AudioSettings = new AudioSettings(_endianness);
            DebugData = new DebugData(_endianness);
        }

        /// <summary>
        /// Returns true when one handler accepted the reply; handlers are tried in a fixed order
        /// and the first to accept ends the chain. The upgrader goes first because its reply
        /// commands are the same audio and erase commands DecodeRxMsg would otherwise read as
        /// settings. An accepted reply raises DataChanged unless the channel memory manager
        /// consumed it; an unaccepted ACK is reported as UNHANDLED_CMD.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            bool valid = false;
            bool raiseDataChanged = true;

            NETv1Msg nmsg = msg as NETv1Msg;

            try
            {
                if (nmsg.Status == NETv1Msg.MsgStatus.ACK)
                {
                    valid = DecodeBootloadeRxMsg(nmsg);

                    if (!valid)
                    {
                        // The Transmitter gets the second turn, so any command it accepts never
                        // reaches DecodeRxMsg or the base.
                        valid = Transmitter.HandleRxMsg(nmsg);

                        if (!valid)
                        {
                            raiseDataChanged = true;
                            // DecodeRxMsg clears the flag only for channel memory replies the
                            // manager consumed; whenever it returns false the flag is still true,
                            // so a reply the base accepts raises DataChanged.
                            valid = DecodeRxMsg(nmsg, out raiseDataChanged);

                            if (!valid)
                            {
                                // The base processor is the last resort; when it accepts an ID_RD
                                // reply, the first 10 payload bytes are kept for UpdateHwRevision.
                                valid = base.HandleRxMsg(nmsg);

                                if (valid && nmsg.Header.Command == NETv1Msg.Cmd.ID_RD)
                                {
                                    // A payload shorter than 10 bytes makes Array.Copy throw; the
                                    // general catch below then reports RAISED_EX and valid stays
                                    // as the base returned it.
                                    Array.Copy(nmsg.Payload, 0, _idPayload, 0, _idPayload.Length);
                                }
                            }
                        }
                    }

                    // Reached after the chain ends, whether a handler accepted the reply or not.
                    if (!valid)
                    {
                        OnErrorResponse(nmsg, Msg.ParseError.UNHANDLED_CMD, null);
                    }
                    else if (raiseDataChanged)
                    {
                        // Command and subcommand are narrowed to bytes for the event arguments.
                        OnDataChanged((byte)nmsg.Header.Command, (byte)nmsg.SubCommand);
                    }
                }
                else
                {
                    // Replies with any status other than ACK are not decoded at all; valid stays
                    // false and the error carries ParseError.NONE.
                    OnErrorResponse(msg, Msg.ParseError.NONE, null);
                }
            }
            catch (MsgPayloadSizeException ex)
            {
                // Payload size errors get their own parse error code; this catch must stay ahead
                // of the general one, as C# requires the more specific type first.
                Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
                OnErrorResponse(nmsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, ex);
            }
            catch (Exception ex)
            {
                // Any other exception, from any handler in the chain, is logged under the device's
                // commercial name and reported as RAISED_EX.
                Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
                OnErrorResponse(nmsg, Msg.ParseError.RAISED_EX, ex);
            }

            return valid;
        }

        /// <summary>
        /// Returns false for commands it does not own, and for owned commands whose header or
        /// payload fails its test, so HandleRxMsg passes them on to the base. Read replies refill
        /// the data objects; write acknowledgements mostly send the matching read. raiseEvt becomes
        /// false only when the channel memory manager reports it consumed the reply.
        /// </summary>
        private bool DecodeRxMsg(NETv1Msg msg, out bool raiseEvt)
        {
            bool valid = true;
            raiseEvt = true;

            NETv1Msg.Cmd cmd = msg.Header.Command;

            switch (cmd)
            {
                #region READ
                case NETv1Msg.Cmd.RANGE_RD:
                    // Accepted only when the header Start field is 77; other values go on to the
                    // base handler. RF_POWER_WR, AUDIO_EXT_RD and AUDIO_EXT_WR use the same test.
                    if (msg.Header.Start == 77)
                    {
                        Range.SetFromPayload(msg.Payload, 0);
                        // The profile table holds the same Range object, so later range replies
                        // reach it in place.
                        PowerProfileTable.Range = Range;
                    }
                    else
                    {
                        valid = false;
                    }
                    break;
                case NETv1Msg.Cmd.ID_WR:
                    // An ID write acknowledgement is followed by a fresh ID read, whose reply
                    // refreshes _idPayload through the base handler.
                    SendCmd_ReadID();
                    break;
                case NETv1Msg.Cmd.STATUS_RD:
                    Status.SetFromPayload(msg.Payload, 0);
                    break;
                case NETv1Msg.Cmd.STEP_RD:
                    PllStep.SetFromPayload(msg.Payload, 0);
                    // Divides the step by one million and keeps six decimals, e.g. a step value of
                    // 25000 gives 0.025 and 12500 gives 0.0125.
                    PowerProfileTable.FrequencyStep = Math.Round(PllStep.Value / 1000000.0, 6);
                    break;
                case NETv1Msg.Cmd.FLASH_RD:
                    // The version is read from payload offset 3; every FLASH_RD reply is parsed
                    // this way, including the one SendCmd_ReadBootloaderVersion requests.
                    BootloaderVersion = Version.CreateFromPayload(true, msg.Payload, 3, _device.DeviceModel);

                    // One of three bootloader passwords is chosen by comparing the version with
                    // two thresholds, lowest first; a version equal to a threshold takes that
                    // threshold's password.
                    if (BootloaderVersion <= Version.CreateFromString("1.0.1.A"))
                    {
                        _blPassword = "BOOTLOAD";
                    }
                    else if (BootloaderVersion <= Version.CreateFromString("1.0.1.D"))
                    {
                        _blPassword = "BOTMTP40";
                    }
                    else
                    {
                        _blPassword = "BOTMTPUS";
                    }
                    break;
                case NETv1Msg.Cmd.FLASH_WRITE:
                    // A first payload byte of 0xAA is taken as a finished flash write; any other
                    // value leaves the reply to the base handler.
                    if (msg.Payload[0] == 0xAA)
                    {
                        if (_device.IsSettingWriteRunning)
                        {
                            // The running flag is cleared before the completion event fires, so
                            // handlers see the settings write as finished; without a running write
                            // the reply is accepted and nothing fires.
                            _device.IsSettingWriteRunning = false;
                            ((MtpMthDevice)_device).FireSettingsWriteCompletedEvent();
                        }
                    }
                    else
                    {
                        valid = false;
                    }
                    break;
                case NETv1Msg.Cmd.RX_NAME_RD:
                    // The Name object was built with 8 in the constructor and is refilled from
                    // payload offset 0.
                    ReceiverName.SetFromPayload(msg.Payload, 0);
                    break;
                case NETv1Msg.Cmd.RX_NAME_WR:
                    // Name write acknowledgements, here and for the transmitter name below, are
                    // answered with a read of the same name.
                    SendCmd_ReadReceiverName();
                    break;
                case NETv1Msg.Cmd.TX_NAME_WR:
                    SendCmd_ReadTransmitterName();
                    break;
                case NETv1Msg.Cmd.RF_POWER_RD:
                    PowerTableIndex.SetFromPayload(msg.Payload, 0);
                    break;
                case NETv1Msg.Cmd.RF_POWER_WR:
                    // The RF power index is read back only when the acknowledgement's header Start
                    // is 77.
                    if (msg.Header.Start == 77)
                    {
                        SendCmd_ReadRfPowerIndex();
                    }
                    else
                    {
                        valid = false;
                    }
                    break;
                case NETv1Msg.Cmd.RF_POWER_PROFILE_TAB_SIZE:
                    {
                        PowerProfileTable.SetSizeFromPayload(msg.Payload, 0);

                        // Sends one entry read per table entry, e.g. a size of 4 sends reads for
                        // indexes 0 to 3; those come back as RF_POWER_PROFILE_TAB replies.
                        for (int i = 0; i < PowerProfileTable.Size; i++)
                        {
                            SendCmd_ReadRfPowerProfileTable(i);
                        }
                    }
                    break;
                case NETv1Msg.Cmd.RF_POWER_PROFILE_TAB:
                    PowerProfileTable.SetFromPayload(msg.Payload, 0);
                    break;
                case NETv1Msg.Cmd.CH_MEM_INFO_RD:
                    // Only the first info reply builds the manager; later ones are accepted and
                    // ignored, so the group and channel counts stay as first received.
                    if (_chMemWrManager == null)
                    {
                        // Payload byte 0 is passed to the manager as the group count and byte 1 as
                        // the channel count.
                        int groups = msg.Payload[0];
                        int channels = msg.Payload[1];

                        // Validation limits take Range and PllStep as they stand at this moment,
                        // range values times one million, e.g. 470 becomes 470000000; FullInquire
                        // requests range and step before channel memory info for this reason.
                        _chMemWrManager = new ChMemMgr(this, channels, groups, 1000, _endianness, SyncGroup);
                        _chMemWrManager.ChMemReadMode = ChMemReadMode.MultipleCh;
                        // Reads use the multiple channel mode, six channels per command, the same
                        // count SendCmd_ReadNCh asks for.
                        _chMemWrManager.ChannelsReadOnSingleCommand = 6;                        
                        _chMemWrManager.RequiredStoreSentData = true;
                        _chMemWrManager.ChMem.HasSyncGroup = true;


                        /* set Validation limits */
                        _chMemWrManager.ValidationData = new ChMem.ValidationData(
                            Range.FreqMinMHz * 1000000,
                            Range.FreqMaxMHz * 1000000,
                            PllStep.Value);
                    }
                    break;
                case NETv1Msg.Cmd.CH_MEM_CH_FREQ_6_RD:
                case NETv1Msg.Cmd.CH_MEM_GR_NAME_EXT_RD:
                case NETv1Msg.Cmd.CH_MEM_CH_FREQ_EXT_RD:
                case NETv1Msg.Cmd.CH_MEM_CH_FREQ_EXT_WR:
                case NETv1Msg.Cmd.CH_MEM_GR_NAME_EXT_WR:
                    // These replies need the manager built by an earlier CH_MEM_INFO_RD reply;
                    // DataChanged is raised only when the manager's RxMsg returns false.
                    raiseEvt = !_chMemWrManager.RxMsg(msg);
                    break;
                case NETv1Msg.Cmd.AUDIO_EXT_RD:
                    if (msg.Header.Start == 77)
                    {
                        // Audio settings are refilled only under the same Start test as the range
                        // reply.
                        AudioSettings.SetFromPayload(msg.Payload, 0);
                    }
                    else
                    {
                        valid = false;
                    }
                    break;
                case NETv1Msg.Cmd.AUDIO_EXT_WR:
                    if (msg.Header.Start == 77)
                    {
                        // The audio write acknowledgement is answered with a read of the extended
                        // audio settings.
                        SendCmd_ReadAudioExtended();
                    }
                    else
                    {
                        valid = false;
                    }
                    break;
                case NETv1Msg.Cmd.MIC_RD:
                    MicSettings.SetFromPayload(msg.Payload, 0);
                    break;
                case NETv1Msg.Cmd.MIC_WR:
                    SendCmd_ReadMic();
                    break;
                case NETv1Msg.Cmd.BATTERY_RD:
                    Battery.SetFromPayload(msg.Payload, 0);
                    break;
                case NETv1Msg.Cmd.BATTERY_MODE_RD:
                    BatteryData.SetFromPayload(msg.Payload, 0);
                    // Mirrors the mode into Battery, so readers of Battery see it without
                    // consulting BatteryData.
                    Battery.BatteryDataMode = BatteryData.Value;
                    break;
                case NETv1Msg.Cmd.BATTERY_MODE_WR:
                    SendCmd_ReadBatteryMode();
                    break;
                case NETv1Msg.Cmd.BATTERY_WR:
                    SendCmd_ReadBattery();
                    break;
                case NETv1Msg.Cmd.LED_MODE_RD:
                    LedSettings.SetFromPayload(msg.Payload, 0);
                    break;
                case NETv1Msg.Cmd.LED_MODE_WR:
                    SendCmd_ReadLed();
                    break;
                case NETv1Msg.Cmd.DEBUG:
                    // DebugData is refilled first, then payload byte 0 is read as the subcommand;
                    // write subcommands are followed by their matching read, and the rest only
                    // refill DebugData.
                    DebugData.SetFromPayload(msg.Payload, 0);

                    switch ((NETv1Msg.SubCmd)msg.Payload[0])
                    {
                        case NETv1Msg.SubCmd.DEBUG_MOD_INDEX_WR:
                            SendCmd_ReadModulationIndex();
                            break;
                        case NETv1Msg.SubCmd.DEBUG_SUB_CARRIER_MOD_POT_WR:
                            SendCmd_ReadSubCarrierModulationPot();
                            break;
                        case NETv1Msg.SubCmd.DEBUG_SUB_CARRIER_MOD_CAL_TAB_WR:
                            SendCmd_ReadModulationCalTable();
                            break;
                        case NETv1Msg.SubCmd.DEBUG_TX_SUB_CARRIER_MODE_WR:
                            SendCmd_ReadTxSubCarrierMode();
                            break;
                        case NETv1Msg.SubCmd.DEBUG_TUNE_FREQ_HI_CURR_WR:
                            SendCmd_ReadTunedFrequency();
                            break;
                        case NETv1Msg.SubCmd.DEBUG_NB_WB_CAL_WR:
                            SendCmd_ReadNbWbCalibration();
                            break;
                        case NETv1Msg.SubCmd.DEBUG_SALES_OPT_WR:
                            // Sales options are read back only when this processor is an AdvProc;
                            // for a plain Proc the acknowledgement only refills DebugData.
                            AdvProc thr = this as AdvProc;

                            if (thr != null)
                            {
                                thr.ReadAllSalesOptions();
                            }
                            break;
                    }

                    break;
                case NETv1Msg.Cmd.ERASE:
                // Accepted without decoding, so HandleRxMsg still raises DataChanged for them.
                case NETv1Msg.Cmd.CRC_RD:
                    break;
                default:
                    // Unknown commands go on to the base handler.
                    valid = false;
                    break;
                    #endregion
            }

            return valid;
        }

        /// <summary>
        /// While an upgrade is running, hands AUDIO_EXT_RD, ERASE and AUDIO_EXT_WR replies to the
        /// upgrader and reports them handled; otherwise it returns false, and those replies are
        /// decoded as ordinary audio and erase replies.
        /// </summary>
        private bool DecodeBootloadeRxMsg(NETv1Msg msg)
        {
            bool valid = false;

            NETv1Msg.Cmd cmd = msg.Header.Command;

            switch (cmd)
            {
                case NETv1Msg.Cmd.AUDIO_EXT_RD:
                case NETv1Msg.Cmd.ERASE:
                case NETv1Msg.Cmd.AUDIO_EXT_WR:
                    if (_upgrader.Running)
                    {
                        _upgrader.RxMsg(msg);
                        valid = true;
                    }
                    break;
            }

            return valid;
        }

        /// <summary>
        /// Opens the session first when needed, then reads the serial number unless the bootloader
        /// is running. FULL sends the ID read and the full inquiry. LIGHT sends the ID read and,
        /// with the application running, bootloader version, names and tuning reads. Any mode other
        /// than FULL ends with a one-byte echo.
        /// </summary>
        protected override void ExecBrowse()
        {
            if (!IsCommunicationOpened)
            {
                // The bootloader password is whatever the last FLASH_RD reply selected, so it
                // depends on an earlier version read.
                SendCmd_Open(_browseData.Password, _blPassword);
            }

            if (!_node.Who.IsBLRunning)
            {
                SendCmd_ReadSerial();
            }

            switch (_browseData.Mode)
            {
                case BrowsingMode.FULL:
                    SendCmd_ReadID();
                    FullInquire();
                    break;
                case BrowsingMode.LIGHT:
                    SendCmd_ReadID();
                    if (!_node.Who.IsBLRunning)
                    {
                        SendCmd_ReadBootloaderVersion();
                        SendCmd_ReadReceiverName();
                        SendCmd_ReadTransmitterName();
                        SendCmd_ReadTunedChannel();
                        SendCmd_ReadTunedFrequency();
                    }
                    break;
            }

            if (_browseData.Mode != BrowsingMode.FULL)
            {
                SendCmd_Echo(new byte[] { 0x55 });
            }
        }

        /// <summary>
        /// Request order matters: range and step are requested before the power profile table size
        /// and channel memory info, whose replies use Range and PllStep. Virtual, so subclasses can
        /// add or reorder requests.
        /// </summary>
        protected virtual void FullInquire()
        {
            SendCmd_ReadReceiverName();
            SendCmd_ReadTransmitterName();
            SendCmd_ReadRange();
            SendCmd_ReadStep();
            SendCmd_ReadRfPowerProfileTableSize();
            SendCmd_ReadChMemInfo();
            SendCmd_ReadTunedChannel();
            SendCmd_ReadTunedFrequency();
            SendCmd_ReadRfPowerIndex();
            SendCmd_ReadStatus();
            SendCmd_ReadAudioExtended();
            SendCmd_ReadMic();
            SendCmd_ReadBattery();
            SendCmd_ReadBatteryMode();
            SendCmd_ReadLed();
            SendCmd_ReadLock();
            SendCmd_ReadHidden();
        }

        public void OnActivity(int percentage, string msg)
        {
            // Public entry point that forwards straight to the base implementation.
            base.OnActivity(percentage, msg);
        }

        protected override void OnNodeOpened(object sender, EventArgs e)
        {
            base.OnNodeOpened(sender, e);
        }

        #region NETv1 API

        /// <summary>
        /// Send cmd to read Range
        /// </summary>
        public void SendCmd_ReadRange()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadRange();
        }
        /// <summary>
        /// Send cmd to read Status
        /// </summary>
        public void SendCmd_ReadStatus()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadStatus();
        }
        /// <summary>
        /// Send cmd to read TuningStep
        /// </summary>
        public void SendCmd_ReadStep()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadStep();
        }

        /// <summary>
        /// Sends a cmd to read Sales Option with specified index
        /// </summary>
        /// <param name="index"></param>
        public void SendCmd_ReadSalesOptions(int index)
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadSalesOptions(index);
        }
        /// <summary>
        /// Send cmd to read Bootloader version
        /// </summary>
        public void SendCmd_ReadBootloaderVersion()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadReadFlash(0xF41C, 4);
        }
        /// <summary>
        /// Send cmd to read Num of presets
        /// </summary>
        public void SendCmd_ReadPresetNum()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadPresetNum();
        }
        /// <summary>
        /// Send cmd to read Preset Name 
        /// </summary>
        /// <param name="index"></param>
        public void SendCmd_ReadPresetName(int index)
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadPresetName(index);
            // The index is queued only after the send call returns, so a throwing send leaves the
            // queue unchanged; the other three preset methods keep the same order.
            _presetReadNameQueue.Put(index);
        }
        /// <summary>
        /// Send cmd to write Preset Name
        /// </summary>
        /// <param name="index"></param>
        /// <param name="name"></param>
        public void SendCmd_WritePresetName(int index, string name)
        {
            ((NetV1CmdSender)_sender).SendCmd_WritePresetName(index, name);
            // Same order as the read: send first, then queue the index.
            _presetWriteNameQueue.Put(index);
        }
        /// <summary>
        /// Send cmd to read Preset Data
        /// </summary>
        /// <param name="index"></param>
        public void SendCmd_ReadPresetData(int index)
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadPresetData(index);
            _presetReadDataQueue.Put(index);
        }
        /// <summary>
        /// Send cmd to write Preset Data
        /// </summary>
        /// <param name="index"></param>
        /// <param name="data"></param>
        public void SendCmd_WritePresetData(int index, PresetData data)
        {
            ((NetV1CmdSender)_sender).SendCmd_WritePresetData(index, data.Data);
            _presetWriteDataQueue.Put(index);
        }
        /// <summary>
        /// Send cmd to force the Preset load
        /// </summary>
        /// <param name="index"></param>
        public void SendCmd_WriteLoadPreset(int index)
        {
            ((NetV1CmdSender)_sender).SendCmd_WriteLoadPreset(index);
        }
        /// <summary>
        /// Send cmd to read CH memories info
        /// </summary>
        public void SendCmd_ReadChMemInfo()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadChMemInfo();
        }
        /// <summary>
        /// Send cmd to read Ch memory flags
        /// </summary>
        /// <param name="group"></param>
        /// <param name="channel"></param>
        public void SendCmd_ReadChMemFlags(int group, int channel)
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadChMemFlags(group, channel);
        }
        /// <summary>
        /// WRITE Ch Mem flags
        /// </summary>
        /// <param name="group"></param>
        /// <param name="channel"></param>
        /// <param name="locked"></param>
        /// <param name="hidden"></param>
        public void SendCmd_WriteChMemFlags(int group, int channel, bool locked, bool hidden)
        {
        }
        /// <summary>
        /// READ name of a group in CH mems 
        /// </summary>
        /// <param name="group"></param>
        public void SendCmd_ReadChMemGroupName(int group)
        {
        }
        /// <summary>
        /// WRITE name of a group in CH mems 
        /// </summary>
        /// <param name="group"></param>
        public void SendCmd_WriteChMemGroupName(int group, string name)
        {
        }
        /// <summary>
        /// READ CH memory frequency
        /// </summary>
        /// <param name="group"></param>
        /// <param name="channel"></param>
        public void SendCmd_ReadChMemFreq(int group, int channel)
        {
        }
        /// <summary>
        /// WRITE CH memory frequency
        /// </summary>
        /// <param name="group"></param>
        /// <param name="channel"></param>
        /// <param name="freqHz"></param>
        public void SendCmd_WriteChMemFreq(int group, int channel, int freqHz)
        {
        }
        /// <summary>
        /// READ gain level
        /// </summary>
        public void SendCmd_ReadAudioExtended()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadAudioExtended();
        }
        /// <summary>
        /// WRITE gain level
        /// </summary>
        public void SendCmd_WriteAudioExtended(int gain, int filter, bool gainInLevel, bool compEnc)
        {
            ((NetV1CmdSender)_sender).SendCmd_WriteAudioExtended(gain, filter, gainInLevel, compEnc);
        }
        /// <summary>
        /// WRITE gain level
        /// </summary>
        public void SendCmd_WriteAudioExtended(int gain, int filter, bool gainInLevel, bool compEnc, bool limiter)
        {
            ((NetV1CmdSender)_sender).SendCmd_WriteAudioExtended(gain, filter, gainInLevel, compEnc, limiter);
        }
        /// <summary>
        /// WRITE audio extended
        /// </summary>
        public void SendCmd_WriteAudioExtended(int gain, int filter, bool gainInLevel, bool compEnc, bool limiter, ModulationBandwidth modBandWidthNarrow)
        {
            ((NetV1CmdSender)_sender).SendCmd_WriteAudioExtended(gain, filter, gainInLevel, compEnc, limiter, modBandWidthNarrow == (ModulationBandwidth.Narrow));
        }
        /// <summary>
        /// WRITE audio extended
        /// </summary>
        public void SendCmd_WriteAudioExtended(int gain, int filter, bool gainInLevel, bool compEnc, bool limiter, 
            ModulationBandwidth modBandWidthNarrow, LowPassFilter lpFilter)
        {
            ((NetV1CmdSender)_sender).SendCmd_WriteAudioExtended(gain, filter, gainInLevel, compEnc, limiter, modBandWidthNarrow == (ModulationBandwidth.Narrow), (int)lpFilter);
        }
        /// <summary>
        /// READ MIC setup
        /// </summary>
        public void SendCmd_ReadMic()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadMic();
        }
        /// <summary>
        /// WRITE MIC setup
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="phaseInverted"></param>
        /// <param name="ptt"></param>
        public void SendCmd_WriteMic(MicMode mode, bool phaseInverted, PttMode ptt)
        {
            ((NetV1CmdSender)_sender).SendCmd_WriteMic((int)mode, phaseInverted, (int)ptt);
        }
        /// <summary>
        /// READ tuned channel
        /// </summary>
        public void SendCmd_ReadTunedChannel()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadTunedChannel();
        }
        /// <summary>
        /// WRITE tuned channel
        /// </summary>
        /// <param name="group"></param>
        /// <param name="channel"></param>
        public void SendCmd_WriteTunedChannel(int group, int channel)
        {
            ((NetV1CmdSender)_sender).SendCmd_WriteTunedChannel(group, channel);
        }
        /// <summary>
        /// READ tuned frequency
        /// </summary>
        public void SendCmd_ReadTunedFrequency()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadTunedFrequency();
        }        
        /// <summary>
        /// WRITE tuned frequency
        /// </summary>
        /// <param name="freqMHz"></param>
        public void SendCmd_WriteTunedFrequencyMHz(int freqMHz)
        {
            // Multiplies the whole MHz value by 1000 before sending, e.g. 550 becomes 550000; an
            // int input has no fraction, so the rounding changes nothing.
            SendCmd_WriteTunedFrequency((int)Math.Round(freqMHz * 1000.0));
        }
        /// <summary>
        /// WRITE tuned frequency
        /// </summary>
        /// <param name="frequency"></param>
        public void SendCmd_WriteTunedFrequency(int frequency)
        {
            ((NetV1CmdSender)_sender).SendCmd_WriteTunedFrequency(frequency);
        }
        /// <summary>
        /// READ receiver name
        /// </summary>
        public void SendCmd_ReadReceiverName()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadReceiverName();
        }
        /// <summary>
        /// WRITE receiver name
        /// </summary>
        /// <param name="name"></param>
        public void SendCmd_WriteReceiverName(string name)
        {
            ((NetV1CmdSender)_sender).SendCmd_WriteReceiverName(name);
        }
        /// <summary>
        /// READ transmitter name
        /// </summary>
        public void SendCmd_ReadTransmitterName()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadTransmitterName();
        }
        /// <summary>
        /// WRITE transmitter name
        /// </summary>
        /// <param name="name"></param>
        public void SendCmd_WriteTransmitterName(string name)
        {
            ((NetV1CmdSender)_sender).SendCmd_WriteTransmitterName(name);
        }

        #region NETv1

        public void SendCmd_ReadRfPowerIndex()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadRfPowerIndex();
        }

        /// <summary>
        /// Its RF_POWER_WR acknowledgement triggers SendCmd_ReadRfPowerIndex, but only when the
        /// header Start is 77.
        /// </summary>
        public void SendCmd_WriteRfPowerIndex(int index)
        {
            ((NetV1CmdSender)_sender).SendCmd_WriteRfPowerIndex(index);
        }

        public void SendCmd_ReadRfPowerTableSize()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadRfPowerTableSize();
        }

        public void SendCmd_ReadRfPowerTable(int index)
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadRfPowerTable(index);
        }

        /// <summary>
        /// Its reply sets the profile table size, and DecodeRxMsg then requests each entry by
        /// index.
        /// </summary>
        public void SendCmd_ReadRfPowerProfileTableSize()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadRfPowerProfileTableSize();
        }

        public void SendCmd_ReadRfPowerProfileTable(int index)
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadRfPowerProfileTable(index);
        }

        /// <summary>
        /// BATTERY_WR acknowledgements call this read again, so Battery follows what the device
        /// stored.
        /// </summary>
        public void SendCmd_ReadBattery()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadBattery();
        }

        /// <summary>
        /// The battery type enum is sent as its integer value.
        /// </summary>
        public void SendCmd_WriteBattery(BatteryType type)
        {
            ((NetV1CmdSender)_sender).SendCmd_WriteBattery((int)type);
        }

        public void SendCmd_ReadBatteryMode()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadBatteryMode();
        }

        /// <summary>
        /// The mode enum is sent as an integer; the BATTERY_MODE_WR acknowledgement is answered
        /// with SendCmd_ReadBatteryMode.
        /// </summary>
        public void SendCmd_WriteBatteryMode(BatteryDataMode value)
        {
            ((NetV1CmdSender)_sender).SendCmd_WriteBatteryMode((int)value);
        }

        public void SendCmd_ReadLed()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadLed();
        }

        /// <summary>
        /// The LED mode enum is sent as its integer value; the LED_MODE_WR acknowledgement is
        /// answered with SendCmd_ReadLed.
        /// </summary>
        public void SendCmd_WriteLed(int intensity, LedMode mode)
        {
            ((NetV1CmdSender)_sender).SendCmd_WriteLed(intensity, (int)mode);
        }

        public void SendCmd_ReadLock()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadLock();
        }

        public void SendCmd_ReadHidden()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadHidden();
        }

        public void SendCmd_WriteHidden(int baseHidden, int extendedHidden)
        {
            ((NetV1CmdSender)_sender).SendCmd_WriteHidden(baseHidden, extendedHidden);
        }

        public void SendCmd_ReadRfCalibrationLimit()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadRfCalibrationLimit();
        }

        /// <summary>
        /// The DEBUG_MOD_INDEX_WR acknowledgement calls this parameterless read.
        /// </summary>
        public void SendCmd_ReadModulationIndex()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadModulationIndex();
        }

        public void SendCmd_ReadModulationIndex(byte value)
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadModulationIndex(value);
        }

        /// <summary>
        /// Called again when a DEBUG_SUB_CARRIER_MOD_CAL_TAB_WR acknowledgement arrives.
        /// </summary>
        public void SendCmd_ReadModulationCalTable()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadModulationCalTable();
        }

        public void SendCmd_WriteModulationCalTable(byte[] values)
        {
            ((NetV1CmdSender)_sender).SendCmd_WriteModulationCalTable(values);
        }

        /// <summary>
        /// Called again when a DEBUG_SUB_CARRIER_MOD_POT_WR acknowledgement arrives.
        /// </summary>
        public void SendCmd_ReadSubCarrierModulationPot()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadSubCarrierModulationPot();
        }

        public void SendCmd_WriteSubCarrierModulationPot(byte value)
        {
            ((NetV1CmdSender)_sender).SendCmd_WriteSubCarrierModulationPot(value);
        }

        public void SendCmd_ReadTxSubCarrierMode()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadTxSubCarrierMode();
        }
        /// <summary>
        /// The enum is narrowed to a byte, so only its low 8 bits reach the device;
        /// DEBUG_TX_SUB_CARRIER_MODE_WR acknowledgements trigger SendCmd_ReadTxSubCarrierMode.
        /// </summary>
        public void SendCmd_WriteTxSubCarrierMode(BatteryTxMode value)
        {
            ((NetV1CmdSender)_sender).SendCmd_WriteTxSubCarrierMode((byte)value);
        }

        /// <summary>
        /// Passes the kHz value on unchanged; the MHz overload below converts to it, and
        /// DEBUG_TUNE_FREQ_HI_CURR_WR acknowledgements trigger a tuned frequency read.
        /// </summary>
        public void SendCmd_WriteTunedFreqHiCurrentKHz(int freqKHz)
        {
            ((NetV1CmdSender)_sender).SendCmd_WriteTunedFreqHiCurrent(freqKHz);
        }

        public void SendCmd_WriteTunedFreqHiCurrentMHz(double freqMHz)
        {
            // Rounds to the nearest whole kHz, e.g. 518.3 MHz gives 518300; Math.Round without a
            // mode rounds halves to even.
            SendCmd_WriteTunedFreqHiCurrentKHz((int)Math.Round(freqMHz * 1000.0, 0));
        }

        public void SendCmd_ReadNbWbCalibration()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadNbWbCalibration();
        }

        /// <summary>
        /// The DEBUG_NB_WB_CAL_WR acknowledgement is followed by SendCmd_ReadNbWbCalibration.
        /// </summary>
        public void SendCmd_WriteNbWbCalibration(bool narrow)
        {
            ((NetV1CmdSender)_sender).SendCmd_WriteNbWbCalibration(narrow);
        }

        public void SendCmd_WriteSelesOption(int index, string option)
        {
            // Options longer than three characters are cut to their first three, e.g. ABCD is sent
            // as ABC; shorter ones are sent as given.
            if (option.Length > 3)
            {
                option = option.Substring(0, 3);
            }

            ((NetV1CmdSender)_sender).SendCmd_WriteSelesOption(index, option);
        }

        #endregion

        #region TOBE_UNIFY

        /// <summary>
        /// Send cmd to write group name, header
        /// </summary>
        /// <param name="gr"></param>
        /// <param name="locked"></param>
        /// <param name="hidden"></param>
        /// <param name="name"></param>
        /// <param name="descr"></param>
        public void SendCmd_WriteGrHeader(int gr, bool locked, bool hidden, string name, string descr)
        {
            ((NetV1CmdSender)_sender).SendCmd_WriteChMemGroupHeader(gr, locked, hidden, name);
        }
        /// <summary>
        /// Send cmd to read group name and header
        /// </summary>
        /// <param name="gr"></param>
        public void SendCmd_ReadGrHeader(int gr)
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadChMemGroupHeader(gr);
        }
        /// <summary>
        /// Send Cmd to read channel freq and flags
        /// </summary>
        /// <param name="gr"></param>
        /// <param name="ch"></param>
        public void SendCmd_ReadCh(int gr, int ch)
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadChMemFreq(gr, ch);
        }
        /// <summary>
        /// Send cmd to write channel freq and flags
        /// </summary>
        /// <param name="gr"></param>
        /// <param name="ch"></param>
        /// <param name="flags"></param>
        /// <param name="freq"></param>
        public void SendCmd_WriteCh(int gr, int ch, byte flags, double freq)
        {
            ((NetV1CmdSender)_sender).SendCmd_WriteChMemFreq(gr, ch, flags, (int)Math.Round(freq * 1000));
        }
        /// <summary>
        /// Send cmd to read channel freq and flags
        /// </summary>
        /// <param name="gr"></param>
        /// <param name="ch"></param>
        public void SendCmd_ReadNCh(int gr, int ch)
        {
            ((NetV1CmdSender)_sender).SendCmd_Read6ChMemFreq(gr, ch);
        }
        /// <summary>
        /// Writing channel expanded names is not supported by this device
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="name"></param>
        /// <param name="nr"></param>
        public void SendCmd_WriteChNameExp(int ch, string name, byte nr)
        {
            // Throws on every call; IsChNameExpSupported returns false, so callers can test it
            // before calling.
            throw new Exception("Not supported by this device.");
        }
        /// <summary>
        /// Reading channel expanded names is not supported by this device
        /// </summary>
        /// <param name="ch"></param>
        public void SendCmd_ReadChNameExp(int ch)
        {
            // Throws on every call, like the write above.
            throw new Exception("Not supported by this device.");
        }
        /// <summary>
        /// Returns tunable channels accessing to ch memories
        /// </summary>
        public List<ITunableChannel> TunableChannels => _transmitters.Cast<ITunableChannel>().ToList();

        #endregion


        /// <summary>
        /// Stores a revision of 0 to 99 as two ASCII characters in bytes 8 and 9 of the cached ID
        /// and writes the ID back, e.g. 23 gives '2' and '3'. Bytes 0 to 7 come from the last ID_RD
        /// reply, so the ID should be read first; the ID_WR acknowledgement then triggers a fresh
        /// ID read.
        /// </summary>
        public void UpdateHwRevision(int hwRev)
        {
            byte high;

            // Single digit revisions get a space in place of a leading zero, e.g. 7 gives a space
            // and '7'.
            if (hwRev < 10)
            {
                high = (byte)' ';
            }
            else
            {
                // For 100 and above the tens value passes 9 and the byte is no longer a digit,
                // e.g. 123 gives 12 plus '0', byte 60.
                high = (byte)((hwRev / 10) + '0');
            }

            // The ones digit is the remainder by ten, e.g. 23 gives 3 and the byte '3'.
            byte low = (byte)((hwRev % 10) + '0');

            _idPayload[8] = high;
            _idPayload[9] = low;

            ((NetV1CmdSender)_sender).SendCmd_WriteID(_idPayload);
        }

        #endregion

        #region ChMemManager

        /// <summary>
        /// Event signalled when read process of all channels in the ch mem completes
        /// </summary>
        public event ActivityDoneEventHandler RdDone
        {
            // Handlers go straight onto the manager's event, so subscribing before CH_MEM_INFO_RD
            // built the manager stores nothing and the handler is never called.
            add
            {
                if (_chMemWrManager != null)
                {
                    _chMemWrManager.AllChMemRead += value;
                }
            }
            // Removal also goes to the manager and does nothing without one.
            remove
            {
                if (_chMemWrManager != null)
                {
                    _chMemWrManager.AllChMemRead -= value;
                }
            }
        }
        /// <summary>
        /// Event signalled when write procedure of all channels is completed
        /// </summary>
        public event ActivityDoneEventHandler WrDone
        {
            // Same rule as RdDone: without the manager the handler is dropped.
            add
            {
                if (_chMemWrManager != null)
                {
                    _chMemWrManager.AllChMemWritten += value;
                }
            }
            remove
            {
                if (_chMemWrManager != null)
                {
                    _chMemWrManager.AllChMemWritten -= value;
                }
            }
        }
        /// <summary>
        /// Event signalled when read or write procedure of ch memory is failed
        /// </summary>
        public event EventHandler Failed
        {
            // Same rule again; a handler attached early does not reach the manager's Failed event.
            add
            {
                if (_chMemWrManager != null)
                {
                    _chMemWrManager.Failed += value;
                }
            }
            remove
            {
                if (_chMemWrManager != null)
                {
                    _chMemWrManager.Failed -= value;
                }
            }
        }

        /// <summary>
        /// Performs ch memory write functionality in async mode. 
        /// Results are signalled by 'WrDone' or 'Failed' events.     
        /// </summary>
        /// <param name="chMem"></param>
        public bool WriteChMem(ChMem chMem, bool All = true)
        {
            // False with no manager; otherwise the manager's immediate result, with the outcome
            // reported later through WrDone or Failed.
            return (_chMemWrManager == null) ? false : _chMemWrManager.WriteChMem(chMem, All);
        }
        /// <summary>
        /// Performs ch memory write functionality in async mode. 
        /// Results are signalled by 'WrDone' or 'Failed' events. 
        /// </summary>
        /// <param name="file">file name that contains ch mem</param>
        public bool WriteChMem(string file, bool All = true)
        {
            // Same null rule as the ChMem overload; the file is handed to the manager as given.
            return (_chMemWrManager == null) ? false : _chMemWrManager.WriteChMem(file, All);
        }
        /// <summary>
        /// Performs ch memory read functionality in async mode. 
        /// Results are signalled by 'RdDone' or 'Failed' events.        
        /// </summary>
        /// <param name="file">File name that contains ch mem. Can be null.</param>
        public bool ReadChMem(string file, bool All = true)
        {
            // False with no manager; otherwise the manager starts the read and reports through
            // RdDone or Failed.
            return (_chMemWrManager == null) ? false : _chMemWrManager.ReadChMem(file, All);

        }
        /// <summary>
        /// Performs ch memory read functionality in async mode. 
        /// Results are signalled by 'RdDone' or 'Failed' events.        
        /// </summary>        
        /// <param name="firstGr">The first group to read</param>
        /// <param name="nGroups">The total number of groups to read, including first </param>
        /// <param name="firstCh">The channel in the first group from which to start the read</param>
        /// <param name="nChannels">The total number of channels in all the read groups</param>
        public bool ReadChMem(int firstGr, int nGroups, int firstCh, int nChannels, bool All = true)
        {
            // The four range values are passed to the manager unchanged; any range check is the
            // manager's.
            return (_chMemWrManager == null) ? false : _chMemWrManager.ReadChMem(firstGr, nGroups, firstCh, nChannels, All);
        }
        /// <summary>
        /// Performs ch memory read functionality in async mode. 
        /// Results are signalled by 'RdDone' or 'Failed' events.
        /// </summary>
        public bool ReadChMem(bool All = true)
        {
            // Same null rule as the other ReadChMem overloads.
            return (_chMemWrManager == null) ? false : _chMemWrManager.ReadChMem(All);
        }

        /// <summary>
        /// Reading ch names expanded is not supported by this device.
        /// </summary>
        public bool ReadChNamesExp()
        {
            // Throws on every call rather than returning false like the ReadChMem overloads.
            throw new Exception("Not supported by this device.");
        }

        /// <summary>
        /// Reading ch names expanded is not supported by this device.
        /// </summary>
        public bool ReadChNamesExp(int firstCh, int nChannels)
        {
            // Throws whatever the range arguments are.
            throw new Exception("Not supported by this device.");
        }

        /// <summary>
        /// Writing ch names expanded is not supported by this device.
        /// </summary>
        public bool WriteChChNamesExp(Dictionary<int, ChMem.ChNameExp> chNamesExp)
        {
            // Throws whatever the dictionary holds.
            throw new Exception("Not supported by this device.");
        }

        /// <summary>
        /// Returns object that handle ch memory
        /// </summary>
        public ChMem ChMem
        {
            get
            {
                // Null until the channel memory manager exists.
                return _chMemWrManager == null ? null : _chMemWrManager.ChMem;
            }
        }
        /// <summary>
        /// Returns True if an access to ch memory is running
        /// </summary>
        public bool Running
        {
            get
            {
                // False with no manager, so it reports nothing running before CH_MEM_INFO_RD.
                return _chMemWrManager == null ? false : _chMemWrManager.Running;
            }
        }
        /// <summary>
        /// Returns True if ch names expanded is supported.
        /// Read/Write supported only for supported device
        /// </summary>
        public bool IsChNameExpSupported { get { return false; } }

        public bool IsChCompanderSupported
        {
            // False when no manager exists, otherwise the manager's value.
            get { return _chMemWrManager != null && _chMemWrManager.IsChCompanderSupported; }
        }

        public ChMem.ValidationData ChMemValidationData
        {
            get 
            {
                // Null until CH_MEM_INFO_RD; afterwards the limits set when the manager was
                // created.
                return _chMemWrManager == null ? null : _chMemWrManager.ValidationData;
            }
        }

        /// <summary>
        /// Fixed value handed to the ChMemMgr constructor when the manager is built.
        /// </summary>
        public int SyncGroup { get { return 40; } }

        #endregion

        #region FwUpgrade

        /// <summary>
        /// The same upgrader whose Running state DecodeBootloadeRxMsg checks before routing replies
        /// to it.
        /// </summary>
        public IFwUpdater FwUpdateManager { get { return _upgrader; } }

        #endregion

        public override Sender Sender
        {
            set 
            { 
                // Set-only: the given Sender is wrapped in a NetV1CmdSender, and every SendCmd_
                // method casts _sender back to that type, so they rely on this setter having run.
                _sender = new NetV1CmdSender(value, _endianness);
                // The transmitter gets the same wrapped object, so replacing the sender reaches
                // both.
                Transmitter.Sender = _sender;
            }
        }

        #region NEW

        /// <summary>
        /// Feature flags for this device; all are virtual and most are constants here.
        /// </summary>
        public virtual bool IsLowPassFilterSupported
        {
            get { return true; }
        }

        public virtual bool IsModBandwidthSupported
        {
            get { return true; }
        }

        public virtual bool IsLowPassFilterEditable
        {
            get { return false; }
        }

        public virtual bool IsModBandwidthEditable
        {
            // Follows the last STATUS_RD reply, since Status is refilled in place.
            get { return Status.IsModEditable; }
        }

        public virtual bool IsCompanderEditable
        {
            get { return false; }
        }

        public virtual bool IsMicModeSupported
        {
            get { return true; }
        }

        public virtual bool IsLimiterSupported
        {
            get { return true; }
        }

        public virtual bool IsJapanModel
        {
            get { return false; }
        }

        public virtual List<LowPassFilterItem> LowPassFilterItems
        {
            get
            {
                // Builds a new list on each read, so a caller may change its copy without
                // affecting others.
                return new List<LowPassFilterItem>()
                    { 
                        new LowPassFilterItem() { Value = 12, Tag = LowPassFilter.LP_12K }, 
                        new LowPassFilterItem() { Value = 17, Tag = LowPassFilter.LP_15K }, 
                        new LowPassFilterItem() { Value = 20, Tag = LowPassFilter.LP_20K } 
                    };
            }
        }

        /// <summary>
        /// Display text for each microphone mode; static, so one dictionary is shared by every
        /// instance.
        /// </summary>
        public static Dictionary<MicMode, string> MIC_MODES = new Dictionary<MicMode, string>()
        { 
            { MicMode.Wires2, "2 wires" }, 
            { MicMode.Wires2_Bias, "2 wires + bias" }, 
            { MicMode.Wires3, "3 wires" },
            { MicMode.Wires2_Phase, "2 wires + phantom" }, 
            { MicMode.Wires2_Phase_Bias, "2 wires + phantom + bias" }
        };

        #endregion

    }
}
