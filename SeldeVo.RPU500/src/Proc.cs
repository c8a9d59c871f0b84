/*
 * Drives one RPU500 unit over NETv2.1. The transmitter and receiver answer from separate
 * addresses. The constructor builds the status, config, options and power-profile models, then
 * loads the embedded data list that supplies the parameters shared with Transmitter and Receiver.
 * Browsing queues read commands, and their answers come back through HandleRxMsg. HandleRxMsg
 * sends transmitter-address replies first to Transmitter, then to DecodeRxMsg, then to the base
 * processor. Receiver-address replies go only to Receiver. Binary data-list payloads reach the
 * models through the handler given to LoadFromXml. Channel-memory work is delegated to ChMemMgr
 * and firmware upgrade to Netv21FwUpgrader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Norberio.Common;
using Norberio.Common.Exceptions;
using SeldeVo.DataList;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;

namespace SeldeVo.RPU500
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// The channel-memory interface members mostly forward to _chMemWrManager. Alarm lookups use
    /// the static AlarmsCollection shared by every instance.
    /// </summary>
    public class Proc : Processor, IChMemMgr, IChMemProcessor, IFwUpdateDevice, ILiveControl, IDataListSupported, IAlarmGetter, IMultipleChMem
    {
        /**
        *   NETv2.1 device processor class
        */

        // SubClasses
        public Transmitter Transmitter { get; private set; }
        /// <summary>
        /// Owns the receiver side at RX_AD. It decodes every positive reply whose source is that
        /// address, and it backs the secondary channel-memory entry added when the config reports
        /// an RX board.
        /// </summary>
        public Receiver Receiver { get; private set; }
        /// <summary>
        /// Receives bootloader-group replies, both positive and error, but only while its Running
        /// flag is set. It is also exposed as FwUpdateManager.
        /// </summary>
        private Netv21FwUpgrader _upgrader;
        /// <summary>
        /// Handles every ChannelMemory-group positive reply. Its ValidationData is rebuilt from
        /// Config each time a System_Config reply is decoded.
        /// </summary>
        private ChMemMgr _chMemWrManager;

        // DataList
        public SeldeVo.DataList.DataList DataList;

        // Channels
        private List<Transmitter> _transmitters;

        // Alarms
        private static readonly AlarmsCollection AlarmsCollection;

        /// <summary>
        /// The UserBasic domain's parameter set, or an empty set when that domain was not loaded.
        /// The same object is handed to Transmitter and Receiver, so all three see one set of
        /// values.
        /// </summary>
        public Parameters Parameters { get; internal set; }
        public Parameter[] PwrProfileParameters { get; internal set; }

        /// <summary>
        /// Overwritten by each Control_Autostatus reply, decoded from offset 0.
        /// </summary>
        public AutoStatus AutoStatus { get; private set; }
        /// <summary>
        /// Filled from System_Error replies. Those replies are skipped while the bootloader is
        /// running or when the payload is empty.
        /// </summary>
        public Errors Errors { get; private set; }
        /// <summary>
        /// Filled from System_Event replies. Its codes trigger the temperature, voltage and current
        /// read-backs.
        /// </summary>
        public Events Events { get; private set; }
        /// <summary>
        /// Decoded from the binary parameter 0xC06 of domain 0 by the data-list callback.
        /// </summary>
        public EnabledNR EnabledNR { get; private set; }

        /// <summary>
        /// Always exactly PWR_PROFILES_NUM entries. The callback picks the entry by the Index of
        /// the domain 10 parameter 0x003, so index 2 fills the third profile.
        /// </summary>
        public List<PwrProfile> PwrProfiles { get; private set; }
        /// <summary>
        /// Decoded from the domain 10 parameter 0x002.
        /// </summary>
        public PowerTable PowerTable { get; private set; }

        /// <summary>
        /// False until a System_AppVer reply arrives. It is then true when the main application
        /// version is v1.3-rc3 or newer.
        /// </summary>
        public bool IsNewStartTxModeSupported { get; private set; }

        /// <summary>
        /// Sizes PwrProfiles and bounds the profile read loop and the callback's index check.
        /// BrowseOptions reads one index more than this.
        /// </summary>
        public const Int32 PWR_PROFILES_NUM = 4;
        /// <summary>
        /// Decoded from the first bytes of System_Status and System_Status_Ext replies. Its
        /// ErrorsPending and EventsPending flags trigger follow-up reads.
        /// </summary>
        public MainStatus Status;
        /// <summary>
        /// Filled by System_Config replies. Its RX-board flag, frequency ranges and PLL step feed
        /// channel-memory validation, power profiles, browsing and the tuning limits below.
        /// </summary>
        public Config Config;
        /// <summary>
        /// Cleared and rebuilt on each config reply. It is empty when no RX board is reported,
        /// otherwise it holds one manager bound to Receiver.
        /// </summary>
        public List<ISecondaryChMem> SecondaryChMem { get; private set;}
        /// <summary>
        /// Decoded from the domain 0 binary parameter 0x413.
        /// </summary>
        public Options TxOptions { get; private set; }
        /// <summary>
        /// Decoded from the domain 0 binary parameter 0xD04.
        /// </summary>
        public Options RxOptions { get; private set; }

        // Transmitter and receiver answer from their own NETv2.1 addresses.
        private const byte TX_AD = 0;
        /// <summary>
        /// Passed to the base constructor after TX_AD, so the base address array holds TX at [0]
        /// and RX at [1]. The Sender setter relies on that order.
        /// </summary>
        private const byte RX_AD = 1;

        /// <summary>
        /// Data list IDs of the transmitter parameters the Transmitter reads directly.
        /// </summary>
        public enum TxPgn
        {
            /// <summary>
            /// The constructor uses the presence of this ID to decide whether Transmitter hooks
            /// parameter change events.
            /// </summary>
            TxHeader_Name = DataId.UserBasic.NAME,
            TxManageTuningParameters_Frequency_Hz = DataId.UserBasic.TUNED_FREQ,
            TxManageTuningParameters_GroupIndex = DataId.UserBasic.GROUP,
            TxManageTuningParameters_ChIndex = DataId.UserBasic.CHANNEL,
        }

        /// <summary>
        /// Data list IDs of the receiver parameters the Receiver reads directly.
        /// </summary>
        public enum RxPgn
        {
            /// <summary>
            /// The constructor uses the presence of this ID to decide whether Receiver hooks
            /// parameter change events.
            /// </summary>
            RxRx_Power = DataId.UserBasic.RX_PWR_ON,
            RxManageTuningParameters_Name = DataId.UserBasic.RX_NAME,
            RxManageTuningParameters_Frequency_Hz = DataId.UserBasic.RX_TUNED_FREQ,
            RxManageTuningParameters_GroupIndex = DataId.UserBasic.RX_GROUP,
            RxManageTuningParameters_ChIndex = DataId.UserBasic.RX_CHANNEL,
        }

        /// <summary>
        /// The order matters. The models, upgrader, channel-memory manager, Transmitter and
        /// Receiver are created before LoadDataList. The parameters those two need only exist after
        /// the data list is parsed.
        /// </summary>
        public Proc(WDevice device)
            : base(device, ConnectionData.ApplicationProtocol.NETv21, new byte[] { TX_AD, RX_AD }, new List<DeviceMemory>(), WDevice.Endianness.Little, WDevice.Device.RPU500)
        {
            Status = new MainStatus(_endianness);
            Config = new Config(_endianness);
            AutoStatus = new AutoStatus(_endianness);
            Errors = new Errors();
            Events = new Events();
            EnabledNR = new EnabledNR();
            // Range/Select creates a separate PwrProfile per index, so the four profiles never
            // share one instance.
            PwrProfiles = Enumerable.Range(0, PWR_PROFILES_NUM).Select(i => new PwrProfile(_endianness)).ToList();
            PowerTable = new PowerTable(_endianness);
            TxOptions = new Options(_endianness);
            RxOptions = new Options(_endianness);
            SecondaryChMem = new List<ISecondaryChMem>();
            _upgrader = new Netv21FwUpgrader(this);
            // Receives the constant SyncGroup value of 100 together with the processor's
            // endianness.
            _chMemWrManager = new ChMemMgr(this, 40, 60, 250, _endianness, SyncGroup);
            Transmitter = new Transmitter(this, TX_AD, _endianness);
            // Holds only the transmitter. Channels and TunableChannels are built from this list,
            // so the receiver never appears in them.
            _transmitters = new List<Transmitter> { Transmitter };
            Receiver = new Receiver(this, RX_AD, _endianness);

            // All parameters, transmitter and receiver ones too, are in the UserBasic domain.
            LoadDataList();
            // When the resource is missing or fails to parse, the UserBasic domain is absent.
            // Parameters then becomes an empty set, and both ContainsKey checks below skip
            // attaching the change events.
            Parameters = DataList.Domains.ContainsKey(DataId.UserBasic.DOMAIN_ID) ? DataList.Domains[DataId.UserBasic.DOMAIN_ID].Parameters : new Parameters();
            Transmitter.SetParameters(Parameters);
            Receiver.SetParameters(Parameters);
            if (Parameters.ContainsKey((int)TxPgn.TxHeader_Name))
                Transmitter.AttachParametersPropertyChangedEvent();
            if (Parameters.ContainsKey((int)RxPgn.RxRx_Power))
                Receiver.AttachParametersPropertyChangedEvent();
        }

        /// <summary>
        /// Runs once per type. It builds the code-to-description table that GetAlarmDescription
        /// reads. Codes between 0xE0 and 0xEF have no entry here, so they resolve to an empty
        /// description.
        /// </summary>
        static Proc()
        {
            //Alarms
            AlarmsCollection tmpAlarmsCollection = new AlarmsCollection
            {
                {0xC0, new Alarm {Code = 0xC0, Description = "MB unsupported hardware revision"}},
                {0xC1, new Alarm {Code = 0xC1, Description = "PCA9534 I/O error"}},
                {0xC2, new Alarm {Code = 0xC2, Description = "TUSB320 I/O error"}},
                {0xC3, new Alarm {Code = 0xC3, Description = "PE4312 I/O error"}},
                {0xC4, new Alarm {Code = 0xC4, Description = "PE64102 #1 I/O error"}},
                {0xC5, new Alarm {Code = 0xC5, Description = "PE64102 #2 I/O error"}},
                {0xC6, new Alarm {Code = 0xC6, Description = "PE64102 #3 I/O error"}},
                {0xC7, new Alarm {Code = 0xC7, Description = "AD5243 digital potentiometer I/O error"}},
                {0xC8, new Alarm {Code = 0xC8, Description = "AD5245 digital potentiometer I/O error"}},
                {0xC9, new Alarm {Code = 0xC9, Description = "AD5282 digital potentiometer I/O error"}},
                {0xCA, new Alarm {Code = 0xCA, Description = "MAX5410 digital potentiometer I/O error"}},
                {0xCB, new Alarm {Code = 0xCB, Description = "ADAU1372 CODEC I/O error"}},
                {0xCC, new Alarm {Code = 0xCC, Description = "DA7217 DAC I/O error"}},
                {0xCD, new Alarm {Code = 0xCD, Description = "UHF PLL I/O error"}},
                {0xCE, new Alarm {Code = 0xCE, Description = "VHF PLL I/O error"}},
                {0xCF, new Alarm {Code = 0xCF, Description = "Motherboard temperature sensor I/O error"}},
                {0xD0, new Alarm {Code = 0xD0, Description = "Battery failure"}},
                {0xD1, new Alarm {Code = 0xD1, Description = "VHF PLL unlock"}},
                {0xD2, new Alarm {Code = 0xD2, Description = "UHF PLL unlock"}},
                {0xD3, new Alarm {Code = 0xD3, Description = "Final RF stage current out of range"}},
                {0xD4, new Alarm {Code = 0xD4, Description = "RF power target not reached"}},
                {0xD5, new Alarm {Code = 0xD5, Description = "BT not functional"}},
                {0xD6, new Alarm {Code = 0xD6, Description = "BT boot timeout" }},
                {0xD7, new Alarm {Code = 0xD7, Description = "BT boot failed" }},
                {0xD8, new Alarm {Code = 0xD8, Description = "BT bad BL version" }},
                {0xD9, new Alarm {Code = 0xD9, Description = "BT bad APP version" }},
                {0xDA, new Alarm {Code = 0xDA, Description = "BT upgrade DFU error" }},
                {0xDB, new Alarm {Code = 0xDB, Description = "BT upgrade BL error" }},
                {0xDC, new Alarm {Code = 0xDC, Description = "BT upgrade APP error" }},
                {0xDD, new Alarm {Code = 0xDD, Description = "BT EEPROM error" }},
                {0xDE, new Alarm {Code = 0xDE, Description = "RX board PCA9534 failure" }},
                {0xDF, new Alarm {Code = 0xDF, Description = "RX board DSP boot failure" }},
                {0xF0, new Alarm {Code = 0xF0, Description = "TX on-air not allowed due to RX tuned frequency" }},
                {0xF1, new Alarm {Code = 0xF1, Description = "RX board init failure" }},
                {0xF2, new Alarm {Code = 0xF2, Description = "RX ON not allowed due to TX tuned frequency" }}
            };
            // Assigned only after the initializer has added every entry, so the readonly field
            // never holds a partly built table.
            AlarmsCollection = tmpAlarmsCollection;
        }

        #region message handling
        /// <summary>
        /// Returns whether the reply was consumed. Positive replies are dispatched by source
        /// address. Error replies are dispatched by group and reported through OnErrorResponse. The
        /// one exception is bootloader errors, which go to a running upgrader instead. On the error
        /// path processed is never set, so the method always returns false there.
        /// </summary>
        public override bool HandleRxMsg(Msg mgs)
        {
            bool processed = false;

            NETv21Msg msg = mgs as NETv21Msg;

            // Shortcuts
            if (NetMsg.IsPositiveResponse(msg.ResponseCode))
            {
                try
                {
                    // Only DecodeRxMsg can clear this flag. Replies consumed by Transmitter,
                    // Receiver or the base processor always raise OnDataChanged.
                    bool raiseEvt = true;

                    // A source that is neither TX_AD nor RX_AD matches no case, leaves processed
                    // false and ends up reported as UNHANDLED_CMD.
                    switch (msg.Header.Source)
                    {
                        case TX_AD:
                            processed = Transmitter.HandleRxMsg(msg);
                            if (!processed)
                            {
                                raiseEvt = true;
                                // DecodeRxMsg overwrites raiseEvt through its out parameter. For a
                                // ChannelMemory reply the channel-memory manager consumed, it
                                // comes back false.
                                processed = DecodeRxMsg(msg, out raiseEvt);
                                if (!processed)
                                {
                                    // The base processor is the last fallback, and only for
                                    // transmitter-address replies that neither Transmitter nor
                                    // DecodeRxMsg took.
                                    processed = base.HandleRxMsg(msg);
                                }
                            }
                            break;

                        case RX_AD:
                            // Receiver replies get no fallback. If Receiver.HandleRxMsg returns
                            // false, the reply is reported as unhandled.
                            processed = Receiver.HandleRxMsg(msg);
                            break;
                    }

                    // For example, a positive TX reply in a group DecodeRxMsg does not know, also
                    // refused by the base, lands here as UNHANDLED_CMD, and no data-changed event
                    // fires.
                    if (!processed)
                    {
                        // Unprocessed message -> error
                        OnErrorResponse(msg, Msg.ParseError.UNHANDLED_CMD, null);
                    }
                    else if (raiseEvt)
                    {
                        // Subscribers learn which group and command changed. The models have
                        // already been updated by then.
                        OnDataChanged((NETv21Msg.Group)msg.Header.Group, (NETv21Msg.Command)msg.Header.Command);
                    }

                }
                catch (MsgPayloadSizeException ex)
                {
                    // Payload-size faults are reported with their own parse error. processed keeps
                    // whatever value it had before the throw.
                    Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
                    OnErrorResponse(msg, Msg.ParseError.WRONG_PAYLOAD_SIZE, ex);
                }
                catch (Exception ex)
                {
                    // Any other exception from decoding, including from OnDataChanged subscribers,
                    // is logged and reported as RAISED_EX instead of propagating.
                    Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
                    OnErrorResponse(msg, Msg.ParseError.RAISED_EX, ex);
                }
            }
            else
            {
                // Error message
                switch ((NETv21Msg.Group)msg.Header.Group)
                {
                    /******************************************************************
                     * GROUP 0	─ Generic
                     *****************************************************************/
                    case NETv21Msg.Group.System:
                        // Fill with main group commands...
                        switch ((NETv21Msg.Command)msg.Header.Command)
                        {
                            default:
                                OnErrorResponse(msg, Msg.ParseError.UNHANDLED_CMD, null);
                                break;
                        }

                        break;

                    /******************************************************************
                     * GROUP 1	─ FW upgrade
                     *****************************************************************/
                    case NETv21Msg.Group.Bootloader:
                        switch ((NETv21Msg.Command)msg.Header.Command)
                        {
                            case NETv21Msg.Command.Bootloader_Exec:
                            case NETv21Msg.Command.Bootloader_Read:
                            case NETv21Msg.Command.Bootloader_Erase:
                            case NETv21Msg.Command.Bootloader_Write:
                                // While no upgrade is running, a bootloader error reply is dropped
                                // without calling OnErrorResponse.
                                if (_upgrader.Running)
                                {
                                    _upgrader.RxMsg(msg);
                                }
                                break;
                            default:
                                OnErrorResponse(msg, Msg.ParseError.UNHANDLED_CMD, null);
                                break;
                        }

                        break;

                    /******************************************************************
                     * GROUP 0x40	─ DataList Parameters
                     *****************************************************************/
                    case NETv21Msg.Group.DataList:
                        // Fill with dlp group commands...
                        switch ((NETv21Msg.Command)msg.Header.Command)
                        {
                            case NETv21Msg.Command.DataList_Data:
                                Exception ex = null;

                                // Four payload bytes are needed before the parameter can be
                                // identified. If found, its display name travels with the error as
                                // context.
                                if (msg.PayloadSize >= 4)
                                {
                                    Parameter param = DataList.GetParameterFromPayload(msg.Payload, 0);
                                    if (param != null)
                                    {
                                        ex = new Exception("Parameter: " + param.DisplayName);
                                    }
                                }
                                OnErrorResponse(msg, Msg.ParseError.UNHANDLED_CMD, ex);
                                break;

                            default:
                                OnErrorResponse(msg, Msg.ParseError.UNHANDLED_CMD, null);
                                break;
                        }

                        break;

                    /******************************************************************
                     * GROUP 0x41	─ ChMem
                     *****************************************************************/
                    case NETv21Msg.Group.ChannelMemory:
                        // Channel-memory error replies are not forwarded to _chMemWrManager. They
                        // are only reported.
                        OnErrorResponse(msg, Msg.ParseError.UNHANDLED_CMD, null);
                        break;

                    /******************************************************************
                     * DEFAULT
                     *****************************************************************/
                    default:
                        OnErrorResponse(msg, Msg.ParseError.UNHANDLED_CMD, null);
                        break;
                }
            }

            return processed;
        }

        /// <summary>
        /// Decodes transmitter-address replies that Transmitter did not take, writing into the
        /// processor's models. It returns false for groups or commands it does not handle, so
        /// HandleRxMsg can fall back to the base processor.
        /// </summary>
        private bool DecodeRxMsg(NETv21Msg msg, out bool raiseEvt)
        {
            bool processed = true;
            raiseEvt = true;

            switch ((NETv21Msg.Group)msg.Header.Group)
            {
                /******************************************************************
                 * GROUP 0 - Generic
                 *****************************************************************/
                case NETv21Msg.Group.System:
                    switch ((NETv21Msg.Command)msg.Header.Command)
                    {
                        /***** READ / AUTO STATUS ******/
                        case NETv21Msg.Command.System_Status:
                        case NETv21Msg.Command.System_Status_Ext:
                            // Rcvd Main StatusExt
                            Status.SetFromPayload(msg.Payload, 0);
                            int cursor = 4;

                            // These requests are only queued. Their answers come back later
                            // through HandleRxMsg as System_Error and System_Event replies.
                            if (Status.ErrorsPending)
                            {
                                SendCmd_ReadErrors();
                            }
                            if (Status.EventsPending)
                            {
                                SendCmd_ReadEvents();
                            }

                            if (msg.Header.Command == (Byte)NETv21Msg.Command.System_Status_Ext)
                            {
                                // Rcvd Status - Update TX, then RX
                                cursor += Transmitter.SetStatus(msg.Payload, cursor, this.StreamingNotify);

                                // Uses the RX-board flag from the last decoded config reply. A
                                // short payload leaves the receiver status untouched instead of
                                // reading past the end.
                                if (this.Config.IsRxBoardPresent && (msg.PayloadSize >= cursor + 4))
                                {
                                    Receiver.Status.SetFromPayload(msg.Payload, cursor);

                                    if (Receiver.Status.ErrorsPending)
                                    {
                                        Receiver.SendCmd_ReadErrors();
                                    }
                                    if (Receiver.Status.EventsPending)
                                    {
                                        Receiver.SendCmd_ReadEvents();
                                    }
                                }
                            }
                            break;

                        /***** READ VERSION ******/
                        case NETv21Msg.Command.System_AppVer:
                            // Stored in the base field _verMain and then compared against a fixed
                            // release threshold.
                            _verMain = Version.CreateFromPayload(false, msg.Payload, 0, WDevice.Device.RPU500, true, 0);
                            IsNewStartTxModeSupported = _verMain >= Version.CreateFromString("v1.3-rc3", false);
                            break;

                        /***** READ ERRORS ******/
                        case NETv21Msg.Command.System_Error:
                            // Error payloads are ignored while the node reports its bootloader
                            // running, or when the payload is empty.
                            if (!_node.Who.IsBLRunning && msg.PayloadSize >= 1)
                            {
                                Errors.SetFromPayload(msg.Payload, 0);
                            }
                            break;

                        /***** READ EVENTS ******/
                        case NETv21Msg.Command.System_Event:
                            if (msg.PayloadSize >= 1)
                            {
                                Events.SetFromPayload(msg.Payload, 0);

                                // Each changed-quantity code triggers a fresh read. The
                                // temperature read goes through the data-list path and returns as
                                // a DataList_Data reply.
                                if (Events.Codes.Contains(Events.Code.TEMP_CHANGED))
                                {
                                    ReadAllTemp();
                                }

                                if (Events.Codes.Contains(Events.Code.VOLT_CHANGED))
                                {
                                    ReadAllVolt();
                                }

                                if (Events.Codes.Contains(Events.Code.CURRENT_CHANGED))
                                {
                                    ReadAllCurrents();
                                }
                            }
                            break;

                        /***** READ HW CONFIG ******/
                        case NETv21Msg.Command.System_Config:
                            // The loop below folds every configured range into one overall span.
                            // For ranges 470–520 MHz and 600–650 MHz it yields 470 and 650. With
                            // no ranges, minf stays Int32.MaxValue and maxf stays Int32.MinValue.
                            Config.SetFromPayload(msg.Payload, 0);

                            // Set ChMem validation data
                            var prange = this.Config.Ranges;
                            var minf = Int32.MaxValue;
                            var maxf = Int32.MinValue;
                            for (int i = 0; i < this.Config.Ranges.Count; i++)
                            {
                                if (prange[i].Min < minf)
                                    minf = prange[i].Min;
                                if (prange[i].Max > maxf)
                                    maxf = prange[i].Max;
                            }

                            // Replaced on every config reply, so writes that run afterwards
                            // validate against the latest ranges and PLL step.
                            _chMemWrManager.ValidationData = new ChMem.ValidationData(minf, maxf, Config.PllStep, this.Config.Ranges);

                            //Update ChMem managers list
                            SecondaryChMem.Clear();
                            if (this.Config.IsRxBoardPresent)
                            {
                                SecondaryChMem.Add(new SecondaryChMemMgr("RPU500 - RX", Receiver));
                            }

                            break;

                        // Unsupported:
                        case NETv21Msg.Command.System_Reset:
                            // Marked unprocessed so HandleRxMsg hands the reply to the base
                            // processor.
                            processed = false;
                            break;

                        default:
                            processed = false;
                            break;
                    }

                    break;

                /******************************************************************
                 * GROUP 0x40	─ DataList Parameters
                 *****************************************************************/
                case NETv21Msg.Group.DataList:
                    // If DataList is null, no case runs and processed stays true, so the reply
                    // still counts as handled.
                    if (DataList != null)
                    {
                        switch ((NETv21Msg.Command)msg.Header.Command)
                        {
                            // Ver
                            case NETv21Msg.Command.DataList_Ver:
                                this.DataList.Ver_SetFromPayload(msg.Payload, 0);
                                break;

                            // Data command
                            case NETv21Msg.Command.DataList_Data:
                                // The parsed parameter's value is updated inside the data list.
                                // Binary parameters reach SetFormPayloadBinaryDataListParameter,
                                // the handler registered in LoadDataList.
                                this.DataList.Data_SetFromPayload(msg.Payload, 0);
                                break;

                            default:
                                processed = false;
                                break;
                        }
                    }

                    break;

                /******************************************************************
                 * GROUP 2 - Automatic Status Update
                 *****************************************************************/
                case NETv21Msg.Group.Control:
                    switch ((NETv21Msg.Command)msg.Header.Command)
                    {
                        case NETv21Msg.Command.Control_Autostatus:
                            // Autostatus update
                            AutoStatus.SetFromPayload(msg.Payload, 0);
                            break;

                        default:
                            processed = false;
                            break;
                    }

                    break;

                /******************************************************************
                * GROUP 0x41	─ ChMem
                *****************************************************************/
                case NETv21Msg.Group.ChannelMemory:
                    // The manager returns true when it consumed the reply. No OnDataChanged fires
                    // then, because the manager reports its own progress through RdDone, WrDone
                    // and Failed.
                    raiseEvt = !this._chMemWrManager.RxMsg(msg);
                    break;

                case NETv21Msg.Group.Bootloader:
                    switch ((NETv21Msg.Command)msg.Header.Command)
                    {
                        case NETv21Msg.Command.Bootloader_Exec:
                        case NETv21Msg.Command.Bootloader_Read:
                        case NETv21Msg.Command.Bootloader_Erase:
                        case NETv21Msg.Command.Bootloader_Write:
                            // While no upgrade is running, bootloader replies are returned
                            // unprocessed so the base processor can take them.
                            if (_upgrader.Running)
                            {
                                _upgrader.RxMsg(msg);
                            }
                            else
                                processed = false;
                            break;
                        default:
                            processed = false;
                            break;
                    }
                    break;

                default:
                    processed = false;
                    break;
            }

            return processed;
        }

        // Callbacks
        private void SetFormPayloadBinaryDataListParameter(Object sender, SetFromPayloadEventEventArgs e)
        {
            BinaryParameter p = sender as BinaryParameter;
            DebugAssert.Assert(p != null, "Invalid binary parameter sender");

            switch (p.DomainId)
            {
                // General
                case 0:
                    switch (p.ID)
                    {
                        // TX Pwr profile
                        case 0xD01:
                        // These two IDs are recognised but update no model.
                        case 0xD02:
                            break;

                        // TxOptions
                        case 0x413:
                            this.TxOptions.SetFromPayload(e.Data, e.Index);
                            break;

                        // RxOptions
                        case 0xD04:
                            this.RxOptions.SetFromPayload(e.Data, e.Index);
                            break;
                            
                        // EnabledNR 
                        case 0xC06:
                            EnabledNR.SetFromPayload(e.Data, e.Index);
                            break;

                        // RX modes enabled
                        case 0xD00:
                            this.Receiver.SetModesEnabledPayload(e.Data, e.Index);
                            break;

                        // RX board presence
                        case 0xD03:
                            this.Receiver.SetRxBoardIdFromPayload(e.Data, e.Index);
                            break;

                        default:
                            break;
                    }
                    break;

                // TX
                case 10:
                    switch (p.ID)
                    {
                        // Power tables enable (enabled_mask)
                        case 0x002:
                            this.PowerTable.SetFromPayload(e.Data, e.Index);
                            break;

                        // Power profiles config (PwrOutLvl, MaxRange)
                        case 0x003:
                            // Indexes from 4 upward are dropped. The profile list has only
                            // PWR_PROFILES_NUM entries.
                            if (p.Index >= PWR_PROFILES_NUM)
                                break;
                            // The limits are copied from Config before decoding, using the first
                            // range's Min and the last range's Max. A config reply must therefore
                            // already be decoded, and it must hold at least one range.
                            this.PwrProfiles[p.Index].FreqStep = this.Config.PllStep;
                            this.PwrProfiles[p.Index].MinimumRangeFreq = this.Config.Ranges[0].Min;
                            this.PwrProfiles[p.Index].MaximumRangeFreq = this.Config.Ranges[this.Config.Ranges.Count - 1].Max;
                            this.PwrProfiles[p.Index].SetFromPayload(e.Data, e.Index);
                            break;

                        default:
                            break;
                    }

                    break;
            }
        }

        #endregion

        #region user commands
        /// <summary>
        /// Opens the session with the browse password and runs the base browse. The mode then
        /// decides which reads are queued, and the browse always finishes with a Who read. Basic
        /// mode queues the full model read, and TxOnly and Identify queue only config and the
        /// transmitter identity.
        /// </summary>
        protected override void ExecBrowse()
        {
            SendCmd_Open(_browseData.Password, "");

            base.ExecBrowse();

            switch (_browseData.Mode)
            {
                case WDevice.BrowsingMode.All:
                    SendCmd_Open(_browseData.Password, "");         //Need to avoid a bug on USB firmwares versions
                    break;

                case WDevice.BrowsingMode.Basic:
                    BrowseMain();
                    Transmitter.Browse();

                    // Browse RX only if supported
                    if (Config.IsRxBoardPresent)
                    {
                        Receiver.Browse();
                    }
                    BrowsePwrProfiles();
                    BrowsePowerTable();
                    BrowseOptions();
                    break;

                case WDevice.BrowsingMode.TxOnly:
                case WDevice.BrowsingMode.Identify:
                    SendCmd_ReadConfig();
                    Transmitter.BrowseIdentify();
                    break;
            }

            //Basic Info
            SendCmd_ReadWho();
        }

        /// <summary>
        /// Queues config and extended status first, then one read per UserBasic parameter, except
        /// the excluded ID block below.
        /// </summary>
        private void BrowseMain()
        {
            SendCmd_ReadConfig();
            SendCmd_ReadStatusExt();

            foreach (Parameter p in Parameters.Values)
            {
                // Both bounds are excluded inclusively. 0x9FF and 0xD49 are read, while 0xA00 and
                // 0xD48 are skipped.
                if (p.ID < 0xA00 || p.ID > 0xD48) //Skip chmem names
                {
                    SendCmd_DataListReadData(p);
                }
            }
        }

        /// <summary>
        /// Reads parameter 0x003 of domain 10 for channels 0 to 3. Each reply is decoded into the
        /// matching PwrProfiles entry by the callback.
        /// </summary>
        private void BrowsePwrProfiles()
        {
            try
            {
                if (DataList.Domains.ContainsKey(10))// TX domain
                {
                    for (int i = 0; i < PWR_PROFILES_NUM; i++)
                    {
                        // A missing channel or ID throws. The catch logs it and stops the
                        // remaining reads.
                        SendCmd_DataListReadData(DataList.Domains[10].ChParameters[i][0x003]);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceException(ex);
            }
        }

        /// <summary>
        /// Reads the TX option parameter 0x413 for channel indexes 0 to 4, and the RX option
        /// parameter 0xD04 as well when an RX board is reported.
        /// </summary>
        private void BrowseOptions()
        {
            try
            {
                if (DataList.Domains.ContainsKey(10))// TX domain
                {
                    // Runs PWR_PROFILES_NUM + 1 = 5 times. A missing index throws, which is logged
                    // and ends the loop.
                    for (int i = 0; i < PWR_PROFILES_NUM + 1; i++)
                    {
                        SendCmd_DataListReadData(DataList.Domains[0].ChParameters[i][0x413]);

                        if (Config.IsRxBoardPresent)
                        {
                            SendCmd_DataListReadData(DataList.Domains[0].ChParameters[i][0xD04]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceException(ex);
            }
        }

        /// <summary>
        /// Queues the single read of the domain 10 parameter 0x002. Its reply fills PowerTable.
        /// </summary>
        private void BrowsePowerTable()
        {
            try
            {
                if (DataList.Domains.ContainsKey(10))// TX domain
                {
                    SendCmd_DataListReadData(DataList.Domains[10].Parameters[0x002]);
                }
            }
            catch (Exception ex)
            {
                Log.TraceException(ex);
            }
        }

        /// <summary>
        /// Always replaces DataList with a new instance, then parses the XML embedded in this
        /// assembly. A missing resource leaves the list empty. Parse exceptions are logged and not
        /// rethrown, so construction continues with whatever was loaded.
        /// </summary>
        private void LoadDataList()
        {
            Assembly asm = GetType().Assembly;

            DataList = new SeldeVo.DataList.DataList(_device.DeviceModel) {Sender = _sender};

            const string resDl = "SeldeVo.RPU500.DL.dl_rpu500.xml";

            Stream strDataList = asm.GetManifestResourceStream(resDl);

            // Parse it
            try
            {
                if (strDataList != null)
                {
                    // Registers SetFormPayloadBinaryDataListParameter as the decode hook for
                    // binary parameters.
                    DataList.LoadFromXml(strDataList, SetFormPayloadBinaryDataListParameter);
                }
            }
            catch (Exception ex)
            {
                Log.TraceException(ex);
            }


        }
        #endregion

        #region datalist user
        /// <summary>
        /// These wrappers cast _sender to NetV21CmdSender. The Sender setter always installs that
        /// type, so the casts depend on Sender having been set.
        /// </summary>
        public void SendCmd_ReadWho()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadWho();
        }

        /// <summary>
        /// Queued at high priority, unlike the other reads in this group.
        /// </summary>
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

        public void SendCmd_ReadAutoStatus()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadAutoStatus();
        }

        /// <summary>
        /// Enabling with a 0 ms period throws. Disabling passes any period through, so (false, 0)
        /// is sent as is.
        /// </summary>
        public void SendCmd_WriteAutoStatus(Boolean enabled, Int32 ms = 0)
        {
            if(enabled && ms == 0)
            {
                throw new InvalidParamException("Can't enable autostatus with 0 ms period.");
            }
            ((NetV21CmdSender)_sender).SendCmd_WriteAutoStatus(enabled, ms);
        }

        public void SendCmd_SaveAllParam()
        {
            ((NetV21CmdSender)_sender).SendCmd_SaveAllParams();
        }

        public void SendCmd_WriteActCodeSet(Byte[] code)
        {
            ((NetV21CmdSender)_sender).SendCmd_WriteActCodeSet(code);
        }
        #endregion

        #region datalist control
        /// <summary>
        /// Only this overload checks the parameter against the device's product version.
        /// Unsupported parameters are skipped silently, and all browse reads go through this check.
        /// </summary>
        public void SendCmd_DataListReadData(Parameter parameter)
        {
            if(parameter.IsSupportedByTarget(this._device.ProductVer))
            {
                _sender.SendCmd_DataListReadData(parameter);
            }
        }

        /// <summary>
        /// Sends without the product-version check.
        /// </summary>
        public void SendCmd_DataListReadData(Brarolio.Core.DataList.Parameter parameter)
        {
            _sender.SendCmd_DataListReadData(parameter);
        }

        /// <summary>
        /// The write overloads below send straight to _sender without any version check.
        /// </summary>
        public void SendCmd_DataListWriteData(Parameter parameter, String value)
        {
            _sender.SendCmd_DataListWriteData(parameter, value);
        }

        public void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, String value)
        {
            _sender.SendCmd_DataListWriteData(parameter, value);
        }

        public void SendCmd_DataListWriteData(Parameter parameter, Double value)
        {
            _sender.SendCmd_DataListWriteData(parameter, value);
        }

        public void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, Double value)
        {
            _sender.SendCmd_DataListWriteData(parameter, value);
        }

        public virtual void SendCmd_DataListWriteData(Parameter parameter, Byte[] data)
        {
            _sender.SendCmd_DataListWriteData(parameter, data);
        }

        public virtual void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, Byte[] data)
        {
            _sender.SendCmd_DataListWriteData(parameter, data);
        }
        #endregion

        #region IDevice
        public IFwUpdater FwUpdateManager { get { return _upgrader; } }
        #endregion

        #region Processor
        /// <summary>
        /// Wraps the transport sender three times. The processor and Transmitter each get their own
        /// NetV21CmdSender at _ad[0], the TX address, and Receiver gets one at _ad[1]. DataList
        /// shares the processor's instance, so data-list commands go to the TX address.
        /// </summary>
        public override Sender Sender
        {
            set
            {
                _sender = new NetV21CmdSender(value, _ad[0], _endianness, false);
                DataList.Sender = _sender;
                Transmitter.Sender = new NetV21CmdSender(value, _ad[0], _endianness, false);
                Receiver.Sender = new NetV21CmdSender(value, _ad[1], _endianness, false);
            }
        }
        #endregion

        #region IChannelsProvider
        /// <summary>
        /// A new list is built on each call. It holds only the transmitter.
        /// </summary>
        public override List<Channel> Channels { get { return _transmitters.Cast<Channel>().ToList(); } }
        #endregion

        // === IChMemMgr ===
        
        public void OnActivity(Int32 percentage, String msg)
        {
            base.OnActivity(percentage, msg);
        }

        
        /// <summary>
        /// Subscribers attach directly to the manager's AllChMemRead event. Nothing is stored on
        /// this class.
        /// </summary>
        public event ActivityDoneEventHandler RdDone
        {
            add { _chMemWrManager.AllChMemRead += value; }
            remove { _chMemWrManager.AllChMemRead -= value; }
        }

        /// <summary>
        /// Forwards to the manager's AllChMemWritten event.
        /// </summary>
        public event ActivityDoneEventHandler WrDone
        {
            add { _chMemWrManager.AllChMemWritten += value; }
            remove { _chMemWrManager.AllChMemWritten -= value; }
        }

        /// <summary>
        /// Forwards to the manager's Failed event.
        /// </summary>
        public event EventHandler Failed
        {
            add { _chMemWrManager.Failed += value; }
            remove { _chMemWrManager.Failed -= value; }
        }

        /// <summary>
        /// The channel-memory read and write entry points all delegate to _chMemWrManager. Their
        /// bool results are its results.
        /// </summary>
        public bool WriteChMem(ChMem chMem, Boolean All = true)
        {
            return _chMemWrManager.WriteChMem(chMem, All);
        }

        public bool WriteChMem(String file, Boolean All = true)
        {
            return _chMemWrManager.WriteChMem(file, All);
        }

        public bool ReadChMem(String file, Boolean All = true)
        {
            return _chMemWrManager.ReadChMem(file, All);
        }

        public bool ReadChMem(Int32 firstGr, Int32 nGroups, Int32 firstCh, Int32 nChannels, Boolean All = true)
        {
            return _chMemWrManager.ReadChMem(firstGr, nGroups, firstCh, nChannels, All);
        }

        public bool ReadChMem(Boolean All = true)
        {
            return _chMemWrManager.ReadChMem(All);
        }

        /// <summary>
        /// Extended channel names are not available on this device. The three name operations below
        /// always throw.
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

        public ChMem ChMem
        {
            get
            {
                return _chMemWrManager.ChMem;
            }
        }

        /// <summary>
        /// Reports the channel-memory manager's busy state, not the firmware upgrader's.
        /// </summary>
        public Boolean Running
        {
            get 
            {
                return _chMemWrManager.Running;
            }
        }

        public bool IsChNameExpSupported
        {
            get
            {
                return _chMemWrManager.IsChNameExpSupported;
            }
        }

        public bool IsChCompanderSupported
        {
            get
            {
                return _chMemWrManager.IsChCompanderSupported;
            }
        }

        public ChMem.ValidationData ChMemValidationData
        {
            get { return _chMemWrManager.ValidationData; }
        }

        /// <summary>
        /// Constant 100. The same value is handed to ChMemMgr in the constructor.
        /// </summary>
        public int SyncGroup
        {
            get 
            { 
                return 100; 
            }
        }

        public void SendCmd_WriteGrHeader(Int32 gr, Boolean locked, Boolean hidden, String name, String descr)
        {
            ((NetV21CmdSender)_sender).SendCmd_WriteGrHeader(gr, locked, hidden, name, descr);
        }

        /// <summary>
        /// A group-header read is sent as a full group read.
        /// </summary>
        public void SendCmd_ReadGrHeader(Int32 gr)
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadGrFull(gr);
        }

        public void SendCmd_ReadCh(Int32 gr, Int32 ch)
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadCh(gr, ch);
        }

        public void SendCmd_WriteCh(Int32 gr, Int32 ch, Byte flags, Double freq)
        {
            ((NetV21CmdSender)_sender).SendCmd_WriteCh(gr, ch, flags, freq);
        }


        /// <summary>
        /// Multi-channel reads always throw. Channels are read one at a time through
        /// SendCmd_ReadCh.
        /// </summary>
        public void SendCmd_ReadNCh(int gr, int ch)
        {
            throw new NotSupportedException("Mulpiple channels read not supported by RPU500.");
        }

        public void SendCmd_WriteChNameExp(Int32 ch, String name, Byte nr)
        {
            throw new Exception("Not supported by this device.");
        }

        public void SendCmd_ReadChNameExp(Int32 ch)
        {
            throw new Exception("Not supported by this device.");
        }

        #region ITunableChannelsProvider
        public List<ITunableChannel> TunableChannels
        {
            get { return _transmitters.Cast<ITunableChannel>().ToList(); }
        }
        #endregion
        #region IAlarmGetter
        /// <summary>
        /// Looks the code up in the static table. An unknown code is logged with the device's
        /// commercial name and serial, and an empty string is returned.
        /// </summary>
        public String GetAlarmDescription(int code)
        {
            if (AlarmsCollection.ContainsKey(code))
            {
                return AlarmsCollection[code].Description;
            }
            else
            {
                // Undefined alarm code
                Log.AddToLog(string.Format("{0} [{1}] can't find device alarm code {2}.", WDevice.GetCommercialName(_device.DeviceModel), _device.Serial, code));

                return "";
            }
        }
        #endregion

        /// <summary>
        /// Delegates to the SaveAllParams command sent at the TX address.
        /// </summary>
        public override void SaveAllParameters()
        {
            SendCmd_SaveAllParam();
        }

        /// <summary>
        /// Reads UserBasic parameter 0x400. If that ID is absent, the indexer throws inside
        /// HandleRxMsg's try block, and the event reply is reported as RAISED_EX.
        /// </summary>
        private void ReadAllTemp()
        {
            //Parameters
            SendCmd_DataListReadData(Parameters[0x400]);
        }

        private void ReadAllVolt()
        {
        }

        private void ReadAllCurrents()
        {
        }

        /// <summary>
        /// The default noise-reduction setting for this device is always A_NR.
        /// </summary>
        public NR DefaultCompander { get { return NR.A_NR; } }

        /// <summary>
        /// Returns the lowest TX frequency allowed for a given receiver tuning. The result is the
        /// top of the receiver's selected SAW filter plus the configured margin. A filter ending at
        /// 600,000,000 Hz with a 5,000,000 Hz margin gives 605,000,000 Hz. It returns 0 with no RX
        /// board or no matching filter.
        /// </summary>
        public int GetTransmitterLowerTunableFreq(int rxFreqHz)
        {
            // Frequency response lower limit. Tx frequencies are limited by the rx tuned saw filter.
            if (Config.IsRxBoardPresent)
            {
                FreqRange saw = Receiver.GetSelectedSawFilter(rxFreqHz);
                if (saw != null)
                {
                    // Upper lim + margin
                    return saw.Max + Receiver.Config.TxVsRxTuningMargingHz;
                }
            }
            // Should be 0, no tunable values
            return 0;
        }

        /// <summary>
        /// Returns the highest RX frequency allowed for a given transmitter tuning, taken as the
        /// top of the filter Receiver.GetUpperSawFilter picks. It returns 0 with no RX board or no
        /// matching filter.
        /// </summary>
        public int GetReceiverUpperTunableFreq(int txFreqHz)
        {
            // Frequency response upper limit. Rx frequencies are limited by the tx tuned saw filters.
            if (Config.IsRxBoardPresent)
            {
                FreqRange saw = Receiver.GetUpperSawFilter(txFreqHz);
                if (saw != null)
                {
                    // Upper lim
                    return saw.Max;
                }
            }
            // Should be 0, no tunable values
            return 0;
        }


    }
}
