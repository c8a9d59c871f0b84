/*
 * Runs one wireless receiver device over the NETv21 protocol. It sends read and write commands
 * through a sender built when Sender is assigned, and takes every reply in HandleRxMsg. A positive
 * reply goes first to the single Receiver, then to the device-level decoder, then to the base
 * processor, and the first one that claims it stops the chain. Channel memory, firmware update and
 * alarms are handed to their own manager objects. The alarm manager and the receiver share the
 * parameter set built in the constructor. Commands need Sender to be set first, because that
 * setter creates _sender, while browsing and unsolicited events start follow-up reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using System.Reflection;
using System.Xml.Linq;
using Norberio.Common;
using Norberio.Common.Data;
using Norberio.Common.Exceptions;
using SeldeVo.Alarms;
using SeldeVo.DataList;
using SeldeVo.MPR60Iem.Data;
using static Norberio.Physical.CommMgr;
using Norberio.Protocol;
using Norberio.Transport;
using Device = SeldeVo.WDevice.Device;
using Parameter = Norberio.Common.Data.Parameter;
using Unit = System.Reactive.Unit;

namespace SeldeVo.MPR60Iem
{
    using Log = Norberio.Common.Log;

    public class Proc : Processor, IChMemMgrEx, IChMemMgr, IChMemProcessor, IFwUpdateDevice, IRemoteScanDevice,
        ILiveControl, IDeviceNewAlarmManager, IDeviceSaveConfig
    {
        /// <summary>
        /// Firmware updater, exposed as FwUpdateManager. Bootloader replies reach it only while its
        /// Running flag is set.
        /// </summary>
        private Netv21FwUpgrader _upgrader;
        /// <summary>
        /// Channel memory manager. It receives every ChannelMemory group reply, and the RdDone,
        /// WrDone and Failed events as well as all ChMem members forward to it.
        /// </summary>
        private ChMemMgr _chMemWrManager;
        public Receiver Receiver;
        /// <summary>
        /// Holds only Receiver. Channels and TunableChannels each build a fresh list from it on
        /// every call.
        /// </summary>
        private List<Receiver> _receivers;
        /// <summary>
        /// Emits once for each Control_AvailableComp reply, after AvailableCompanders has been
        /// updated from the payload.
        /// </summary>
        private readonly Subject<Unit> _availableCompandersChanged = new Subject<Unit>();
        private readonly Data.Data Data = new Data.Data();
        /// <summary>
        /// The same parameters keyed by device address, used to decode DataList payloads and to
        /// name the parameter in a DataList error alarm.
        /// </summary>
        private Dictionary<uint, IParameter> _parameters;

        public Config Config { get; private set; }
        public AutoStatus AutoStatus { get; private set; }
        public Events Events { get; private set; }
        public DeviceAlarmManager AlarmManager { get; private set; }
        public EnabledNR AvailableCompanders { get; private set; }
        public IObservable<Unit> AvailableCompandersChanged => _availableCompandersChanged;
        /// <summary>
        /// Parameters keyed by id. Entries may be null, so every loop over the values skips nulls.
        /// </summary>
        public Dictionary<ParameterId, IParameter> Parameters { get; private set; }

        /// <summary>
        /// One receiver at the device's own NETv21 address 0. The channel memory is sized to the
        /// largest one the channel memory manager supports (40 groups of 60 channels), because a
        /// browse reads it before the configuration reply arrives.
        /// </summary>
        public Proc(WDevice device)
            : base(device, Norberio.Physical.ConnectionData.ApplicationProtocol.NETv21, new byte[] { 0 }, new List<DeviceMemory>(),
                   WDevice.Endianness.Little, Device.MPR60Iem)
        {
            Parameters = Data.Parameters;
            // Null entries are filtered first because the key selector reads p.Address. A
            // duplicate address would make ToDictionary throw, so the constructor would fail.
            _parameters = Parameters.Values.Where(p => p != null).ToDictionary(p => p.Address, p => p);
            Config = new Config(_endianness);
            AutoStatus = new AutoStatus(_endianness);
            Events = new Events();
            AlarmManager = new DeviceAlarmManager(this);
            // Must follow the AlarmManager creation, because the descriptor is loaded into it.
            // ReadAlarmsState depends on the descriptor this loads.
            DeserializesJsonAlarm();
            AvailableCompanders = new EnabledNR();
            RemoteScanRanges = new RemoteScanRanges();
            _upgrader = new Netv21FwUpgrader(this);
            // SyncGroup is an expression-bodied constant (100), so reading it here before the
            // constructor finishes is fine.
            _chMemWrManager = new ChMemMgr(this, 40, 60, 250, _endianness, SyncGroup);
            Receiver = new Receiver(this, _ad[0], _endianness);
            // The receiver gets the same parameter dictionary, so values it decodes and values
            // decoded here live in one set.
            Receiver.SetParameters(Parameters);
            _receivers = new List<Receiver> { Receiver };
        }

        /// <summary>
        /// Runs from the Sender setter. It gives every non-null parameter the parent's log id after
        /// asking the parent to assign one, then gives the alarm manager the device's log id.
        /// </summary>
        private void AssignParametersDeviceId()
        {
            Parent.AssignLogId();
            foreach (var item in Data.Parameters)
            {
                if (item.Value != null)
                {
                    item.Value.DeviceName = Parent.LogId;
                }
            }
            AlarmManager.LogDeviceId = _device.LogId;
        }

        /// <summary>
        /// Returns true only when a positive reply was claimed. Every negative reply returns false:
        /// it is sent to the updater, raised as a communication alarm, or reported through
        /// OnErrorResponse.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            var handled = false;
            // Only DecodeRxMsg can clear this, so replies claimed by Receiver or base always raise
            // a data-changed event.
            var raiseEvt = true;
            // Only protocol v2.1 messages are expected here. Any other message type makes netMsg
            // null, and the next line would fail.
            var netMsg = msg as NETv21Msg;
            if (NetMsg.IsPositiveResponse(netMsg.ResponseCode))
            {
                try
                {
                    // When the receiver claims a message, DecodeRxMsg never sees it, so
                    // device-level state such as Config is not updated from that message.
                    handled = Receiver.HandleRxMsg(msg);
                    if (!handled)
                    {
                        handled = DecodeRxMsg(netMsg, out raiseEvt);
                        if (!handled)
                        {
                            handled = base.HandleRxMsg(netMsg);
                        }
                    }
                    if (!handled)
                    {
                        // Reached only when none of the three consumers claimed the reply.
                        OnErrorResponse(netMsg, Msg.ParseError.UNHANDLED_CMD, null);
                    }
                    else
                    {
                        if (raiseEvt)
                        {
                            // For channel memory replies consumed by the manager, raiseEvt is
                            // false, so no per-message data change is raised.
                            OnDataChanged((NETv21Msg.Group) netMsg.Header.Group, (NETv21Msg.Command) netMsg.Header.Command);
                        }
                    }
                }
                catch (MsgPayloadSizeException e)
                {
                    Log.TraceException(e, WDevice.GetCommercialName(_device.DeviceModel));
                    OnErrorResponse(netMsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, e);
                }
                catch (Exception e)
                {
                    Log.TraceException(e, WDevice.GetCommercialName(_device.DeviceModel));
                    OnErrorResponse(netMsg, Msg.ParseError.RAISED_EX, e);
                }
                return handled;
            }
            // Negative replies are sorted by group. None of these paths sets handled.
            switch ((NETv21Msg.Group) netMsg.Header.Group)
            {
                case NETv21Msg.Group.Bootloader:
                {
                    switch ((NETv21Msg.Command) netMsg.Header.Command)
                    {
                        case NETv21Msg.Command.Bootloader_UpdateSize:
                        case NETv21Msg.Command.Bootloader_Erase:
                        case NETv21Msg.Command.Bootloader_Exec:
                        case NETv21Msg.Command.Bootloader_Write:
                            // Bootloader error replies, including Write, reach the updater only
                            // during an update. Otherwise they are dropped without an error
                            // response.
                            if (_upgrader.Running)
                            {
                                _upgrader.RxMsg(netMsg);
                            }
                            return handled;
                        default:
                            OnErrorResponse(netMsg, Msg.ParseError.NONE, null);
                            return handled;
                    }
                }
                case NETv21Msg.Group.DataList:
                {
                    // Only DataList_Data errors raise an alarm. Other DataList error replies are
                    // ignored.
                    if (netMsg.Header.Command != (byte) NETv21Msg.Command.DataList_Data)
                    {
                        return handled;
                    }
                    var reason = "DataList Rd/Wr error.";
                    // The first four payload bytes are read as the failing parameter's address, in
                    // machine byte order. With fewer than four bytes, or an unknown address, the
                    // reason stays the generic text.
                    if (netMsg.PayloadSize >= 4)
                    {
                        var parameterFromAddress = Parameter.GetParameterFromAddress(_parameters,
                            BitConverter.ToUInt32(netMsg.Payload, 0));
                        if (parameterFromAddress != null)
                        {
                            reason = reason + " Parameter: " + parameterFromAddress.QualifiedName;
                        }
                    }
                    // The failure is reported as a warning communication alarm under "Main" rather
                    // than through OnErrorResponse. The header group and command go with it.
                    AlarmManager.SetCommunicationAlarm(254, "Main", Severity.Warning, netMsg.Header.Group,
                        netMsg.Header.Command, reason);
                    return handled;
                }
                default:
                    OnErrorResponse(netMsg, Msg.ParseError.NONE, null);
                    return handled;
            }
        }

        /// <summary>
        /// Returns false for any group or command it does not decode, so the caller falls back to
        /// the base processor. raiseEvt is cleared only for channel memory replies that the manager
        /// consumed.
        /// </summary>
        private bool DecodeRxMsg(NETv21Msg msg, out bool raiseEvt)
        {
            var handled = true;
            raiseEvt = true;
            switch ((NETv21Msg.Group) msg.Header.Group)
            {
                case NETv21Msg.Group.System:
                {
                    switch ((NETv21Msg.Command) msg.Header.Command)
                    {
                        case NETv21Msg.Command.System_Status:
                        case NETv21Msg.Command.System_Status_Ext:
                            // Both status variants decode into the receiver. Each status reply
                            // with a pending flag set sends a new read, so repeated statuses while
                            // flags stay set repeat those reads.
                            Receiver.SetStatus(msg.Payload, 0, true);
                            if (Receiver.Status.Common.ErrorsPending)
                            {
                                SendCmd_ReadAlarmQueue();
                            }
                            if (Receiver.Status.Common.EventsPending)
                            {
                                SendCmd_ReadEvents();
                            }
                            break;
                        case NETv21Msg.Command.System_AppVer:
                            // The version layout is chosen from the payload size.
                            _verMain = Version.CreateFromPayload(false, msg.Payload, 0, Device.Mpr60Protocol, true,
                                Version.GetFormatFromSize(msg.PayloadSize, 1));
                            _chMemWrManager.ChMem.HasFreeGroup = _verMain.IsGreaterOrEqual(1, 4, 0, 1);
                            break;
                        case NETv21Msg.Command.System_Who:
                            if (_node.Who.IsBLRunning || msg.PayloadSize < 1)
                            {
                                break;
                            }
                            break;
                        case NETv21Msg.Command.System_Event:
                            if (msg.PayloadSize >= 1)
                            {
                                // One event payload can carry both codes. In that case it starts a
                                // full parameter browse and also a full channel memory reread plus
                                // a read of the frequency plan parameter.
                                Events.SetFromPayload(msg.Payload, 0);
                                if (Events.Codes.Contains(Events.Code.PAR_MODIFIED))
                                {
                                    BrowseMain();
                                }
                                if (Events.Codes.Contains(Events.Code.FREQ_MODIFIED))
                                {
                                    _chMemWrManager.ReadChMem(true);
                                    SendCmd_DataListReadData(Parameters[ParameterId.MISC_FREQ_PLAN]);
                                }
                            }
                            break;
                        case NETv21Msg.Command.System_Config:
                        {
                            Config.SetFromPayload(msg.Payload, 0);
                            // Starting at the opposite extremes lets the first range set both
                            // bounds. For example, ranges 470–542 MHz and 550–608 MHz yield a
                            // minimum of 470 MHz and a maximum of 608 MHz, in Hz.
                            int minFreqHz = int.MaxValue;
                            int maxFreqHz = int.MinValue;
                            // Clearing first keeps repeated config replies from adding the same
                            // ranges again.
                            RemoteScanRanges.Clear();
                            for (int i = 0; i < Config.Ranges.Count; i++)
                            {
                                if (Config.Ranges[i].Min < minFreqHz)
                                {
                                    minFreqHz = Config.Ranges[i].Min;
                                }
                                if (Config.Ranges[i].Max > maxFreqHz)
                                {
                                    maxFreqHz = Config.Ranges[i].Max;
                                }
                                RemoteScanRanges.Add(new RemoteScanRange
                                {
                                    MinFreqHz = Config.Ranges[i].Min,
                                    MaxFreqHz = Config.Ranges[i].Max
                                });
                            }
                            // Each config reply replaces the validation data with the span found
                            // above, the PLL step and the raw ranges.
                            _chMemWrManager.ValidationData =
                                new ChMem.ValidationData(minFreqHz, maxFreqHz, Config.PllStep, Config.Ranges);
                            break;
                        }
                        default:
                            handled = false;
                            break;
                    }
                    break;
                }
                case NETv21Msg.Group.Control:
                {
                    switch ((NETv21Msg.Command) msg.Header.Command)
                    {
                        case NETv21Msg.Command.Control_Autostatus:
                            // An autostatus event is accepted without decoding; the reply to a
                            // read carries the autostatus settings.
                            if (!msg.IsEvent)
                            {
                                AutoStatus.SetFromPayload(msg.Payload, 0);
                            }
                            break;
                        case NETv21Msg.Command.Control_AvailableComp:
                            // Subscribers are notified only after the new compander set has been
                            // stored.
                            AvailableCompanders.SetFromPayload(msg.Payload, 0);
                            _availableCompandersChanged.OnNext(Unit.Default);
                            break;
                        default:
                            handled = false;
                            break;
                    }
                    break;
                }
                case NETv21Msg.Group.DataList:
                {
                    // Raw command numbers are compared here. Command 0 is accepted without
                    // decoding, command 1 is decoded into the address-keyed parameters, and any
                    // other is left to base.
                    var command = msg.Header.Command;
                    if (command != 0)
                    {
                        if (command != 1)
                        {
                            handled = false;
                        }
                        else
                        {
                            var index = 0;
                            // Decoding starts at payload offset 0. SetFromPayload advances index
                            // through the payload.
                            Parameter.SetFromPayload(_parameters, msg.Payload, ref index);
                        }
                    }
                    break;
                }
                case NETv21Msg.Group.ChannelMemory:
                    // The message always counts as handled. When the manager reports it consumed
                    // the reply, the data-changed event is suppressed.
                    raiseEvt = !_chMemWrManager.RxMsg(msg);
                    break;
                case NETv21Msg.Group.Alarm:
                {
                    switch ((NETv21Msg.Command) msg.Header.Command)
                    {
                        // An enable reply is accepted without decoding.
                        case NETv21Msg.Command.Alarms_Enable:
                            break;
                        case NETv21Msg.Command.Alarms_Queue:
                            if (msg.PayloadSize > 0)
                            {
                                var index = 0;
                                // Queue and state replies differ only in the last flag: false
                                // here, true for the state reply. Both are tagged with the header
                                // source and the "Main" label, and empty payloads are skipped.
                                AlarmManager.SetState(msg.Header.Source, "Main", msg.Payload, ref index, false);
                            }
                            break;
                        case NETv21Msg.Command.Alarms_State:
                            if (msg.PayloadSize > 0)
                            {
                                var index = 0;
                                AlarmManager.SetState(msg.Header.Source, "Main", msg.Payload, ref index, true);
                            }
                            break;
                        default:
                            handled = false;
                            break;
                    }
                    break;
                }
                case NETv21Msg.Group.Bootloader:
                {
                    switch ((NETv21Msg.Command) msg.Header.Command)
                    {
                        case NETv21Msg.Command.Bootloader_UpdateSize:
                        case NETv21Msg.Command.Bootloader_Erase:
                        case NETv21Msg.Command.Bootloader_Exec:
                            // A positive bootloader reply outside an update is left to base.
                            // Bootloader_Write is not listed, so its positive reply always goes to
                            // base.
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
                }
                default:
                    handled = false;
                    break;
            }

            return handled;
        }

        /// <summary>
        /// Opens a session with empty credentials before the base browse, then issues reads
        /// according to the browse mode, and in every mode ends with a Who read.
        /// </summary>
        protected override void ExecBrowse()
        {
            SendCmd_Open("", "");
            base.ExecBrowse();
            switch (_browseData.Mode)
            {
                case WDevice.BrowsingMode.Connect:
                    // In Connect mode a second open carries the stored password.
                    SendCmd_Open(_browseData.Password, "");
                    break;
                case WDevice.BrowsingMode.New:
                    // Alarms are cleared before the states are re-read, so alarms that no longer
                    // apply do not remain.
                    AlarmManager.Clear(null);
                    SendCmd_ReadConfig();
                    SendCmd_ReadAvailableCompander();
                    BrowseMain();
                    // Sends nothing if the alarm descriptor failed to load.
                    ReadAlarmsState();
                    _chMemWrManager.ReadChMem(true);
                    break;
                case WDevice.BrowsingMode.HasChanged:
                case WDevice.BrowsingMode.Rescan:
                    // A changed or rescanned device only re-identifies the receiver.
                    // Configuration, parameters and channel memory are not re-read.
                    Receiver.BrowseIdentify();
                    break;
            }

            SendCmd_ReadWho();
        }

        /// <summary>
        /// Requests the extended status, then reads parameters in dictionary enumeration order. The
        /// method returns at the first non-null one whose address reaches CLONES__GROUP_FIRST, so
        /// it also skips everything enumerated after that one.
        /// </summary>
        private void BrowseMain()
        {
            SendCmd_ReadStatusExt();
            var index = 0;
            foreach (var parameter in Parameters.Values)
            {
                if (parameter == null)
                {
                    continue;
                }
                if (parameter.Address >= (uint)ParameterId.CLONES__GROUP_FIRST)
                {
                    return;
                }
                // index counts only the parameters actually requested, printed with two digits.
                Console.WriteLine(string.Format("{0:D02}: {1}, 0x{2:X08}, Access = {3}", index++, parameter.Name,
                    parameter.Address, parameter.Descriptor.Access));
                ((IParameterCommandSender) _sender).SendCmd_ReadParameter(parameter);
            }
        }

        private void ReadAlarmsState()
        {
            if (AlarmManager.Descriptor != null)
            {
                // Sends one state read per alarm type, with the type code cast to a byte.
                foreach (var alarmType in AlarmManager.Descriptor.AlarmTypes)
                {
                    SendCmd_ReadAlarmState((byte) alarmType.Code);
                }
            }
        }

        /// <summary>
        /// Like the other cast-and-send wrappers below, this needs Sender to have been set, since
        /// that setter creates _sender.
        /// </summary>
        public void SendCmd_ReadWho()
        {
            ((NetV21CmdSender) _sender).SendCmd_ReadWho();
        }

        public void SendCmd_ReadStatusExt()
        {
            ((NetV21CmdSender) _sender).SendCmd_ReadStatusExt(TxPriorityLevel.Low);
        }

        public void SendCmd_ReadEvents()
        {
            ((NetV21CmdSender) _sender).SendCmd_ReadEvents();
        }

        internal void SendCmd_ReadAlarmQueue()
        {
            ((NetV21CmdSender) _sender).SendCmd_ReadAlarmQueue();
        }

        public void SendCmd_ReadAlarmState(byte type)
        {
            ((NetV21CmdSender) _sender).SendCmd_ReadAlarmState(type);
        }

        public void SendCmd_ReadConfig()
        {
            ((NetV21CmdSender) _sender).SendCmd_ReadConfig();
        }

        public void SendCmd_EnableLog(bool enable)
        {
            ((NetV21CmdSender) _sender).SendCmd_EnableLog(enable);
        }

        public void SendCmd_ReadAutoStatus()
        {
            ((NetV21CmdSender) _sender).SendCmd_ReadAutoStatus();
        }

        public void SendCmd_WriteAutoStatus(bool enabled, int ms = 0)
        {
            // An enabled autostatus needs a nonzero period. For example, (true, 0) throws, while
            // (false, 0) is sent.
            if (enabled && ms == 0)
            {
                throw new InvalidParamException("Can't enable autostatus with 0 ms period.");
            }
            ((NetV21CmdSender) _sender).SendCmd_WriteAutoStatus(enabled, ms);
        }


        public void SendCmd_SaveAllParam()
        {
            ((NetV21CmdSender) _sender).SendCmd_SaveAllParams();
        }

        public void SendCmd_WriteActCodeSet(byte[] code)
        {
            ((NetV21CmdSender) _sender).SendCmd_WriteActCodeSet(code);
        }

        public void SendCmd_ReadAvailableCompander()
        {
            ((NetV21CmdSender) _sender).SendCmd_ReadAvailableCompander();
        }


        /// <summary>
        /// Unlike the other overloads, this one does nothing while no sender is assigned.
        /// </summary>
        public void SendCmd_DataListReadData(IParameter parameter)
        {
            if (_sender != null)
            {
                ((IParameterCommandSender) _sender).SendCmd_ReadParameter(parameter);
            }
        }

        public void SendCmd_DataListReadData(DataList.Parameter parameter)
        {
            _sender.SendCmd_DataListReadData(parameter);
        }

        public void SendCmd_DataListReadData(Brarolio.Core.DataList.Parameter parameter)
        {
            _sender.SendCmd_DataListReadData(parameter);
        }

        public void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, string value)
        {
            _sender.SendCmd_DataListWriteData(parameter, value);
        }

        public void SendCmd_DataListWriteData(DataList.Parameter parameter, string value)
        {
            _sender.SendCmd_DataListWriteData(parameter, value);
        }

        public void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, double value)
        {
            _sender.SendCmd_DataListWriteData(parameter, value);
        }

        public void SendCmd_DataListWriteData(DataList.Parameter parameter, double value)
        {
            _sender.SendCmd_DataListWriteData(parameter, value);
        }

        public virtual void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, byte[] data)
        {
            _sender.SendCmd_DataListWriteData(parameter, data);
        }

        public virtual void SendCmd_DataListWriteData(DataList.Parameter parameter, byte[] data)
        {
            _sender.SendCmd_DataListWriteData(parameter, data);
        }

        public override Sender Sender
        {
            set
            {
                // The receiver gets its own sender on the same transport and address. Log ids are
                // assigned after both senders exist.
                _sender = new NetV21CmdSender(value, _ad[0], _endianness, false);
                Receiver.Sender = new NetV21CmdSender(value, _ad[0], _endianness, false);
                AssignParametersDeviceId();
            }
        }

        /// <summary>
        /// Each read builds a new list, so changes to the returned list do not reach _receivers.
        /// </summary>
        public override List<Channel> Channels => _receivers.Cast<Channel>().ToList();

        public void OnActivity(int percentage, string msg)
        {
            base.OnActivity(percentage, msg);
        }

        /// <summary>
        /// Subscribing here subscribes directly on the channel memory manager's event.
        /// </summary>
        public event ActivityDoneEventHandler RdDone
        {
            add => _chMemWrManager.AllChMemRead += value;
            remove => _chMemWrManager.AllChMemRead -= value;
        }

        public event ActivityDoneEventHandler WrDone
        {
            add => _chMemWrManager.AllChMemWritten += value;
            remove => _chMemWrManager.AllChMemWritten -= value;
        }

        public event EventHandler Failed
        {
            add => _chMemWrManager.Failed += value;
            remove => _chMemWrManager.Failed -= value;
        }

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

        public bool ReadChMem(int firstGr, int nGroups, int firstCh, int nChannels, bool All = true)
        {
            return _chMemWrManager.ReadChMem(firstGr, nGroups, firstCh, nChannels, All);
        }

        public bool ReadChMem(bool All = true)
        {
            return _chMemWrManager.ReadChMem(All);
        }

        public bool ReadChNamesExp()
        {
            return _chMemWrManager.ReadChNamesExp();
        }

        public bool ReadChNamesExp(int firstCh, int nChannels)
        {
            return _chMemWrManager.ReadChNamesExp(firstCh, nChannels);
        }

        public bool WriteChChNamesExp(Dictionary<int, ChMem.ChNameExp> chNamesExp)
        {
            throw new Exception("Not supported by this device.");
        }

        public ChMem ChMem => _chMemWrManager.ChMem;

        public bool Running => _chMemWrManager.Running;

        public bool IsChNameExpSupported => _chMemWrManager.IsChNameExpSupported;

        public bool IsChCompanderSupported => _chMemWrManager.IsChCompanderSupported;

        public ChMem.ValidationData ChMemValidationData => _chMemWrManager.ValidationData;

        /// <summary>
        /// Fixed group numbers. SyncGroup is also handed to the channel memory manager in the
        /// constructor.
        /// </summary>
        public int SyncGroup => 100;

        public int FreeGroup => 101;

        public ChMemExtendedFeature ChMemExtFeature { get; } = ChMemExtendedFeature.CompanderAndChMod;

        /// <summary>
        /// Compander names keyed by the byte code the device uses.
        /// </summary>
        public Dictionary<byte, string> SupportedCompanders { get; } = new Dictionary<byte, string>
        {
            {0, "NONE"},
            {1, "dbx®"},
            {2, "SBCx"},
            {3, "dbx® II"}
        };

        public void SendCmd_WriteGrHeader(int gr, bool locked, bool hidden, string name, string descr)
        {
            ((NetV21CmdSender) _sender).SendCmd_WriteGrHeader(gr, locked, hidden, name, descr);
        }

        /// <summary>
        /// Sends the full group read command, not a header-only one.
        /// </summary>
        public void SendCmd_ReadGrHeader(int gr)
        {
            ((NetV21CmdSender) _sender).SendCmd_ReadGrFull(gr);
        }

        public void SendCmd_ReadCh(int gr, int ch)
        {
            ((NetV21CmdSender) _sender).SendCmd_ReadCh(gr, ch);
        }

        public void SendCmd_WriteCh(int gr, int ch, byte flags, double freq)
        {
            ((NetV21CmdSender) _sender).SendCmd_WriteCh(gr, ch, flags, freq);
        }

        public void SendCmd_ReadNCh(int gr, int ch)
        {
            throw new NotSupportedException("Multiple channels read not supported by MPR60.");
        }

        public void SendCmd_WriteChNameExp(int ch, string name, byte nr)
        {
            ((NetV21CmdSender) _sender).SendCmd_WriteChNameExp(ch, name, nr);
        }

        public void SendCmd_ReadChNameExp(int ch)
        {
            ((NetV21CmdSender) _sender).SendCmd_ReadChNameExp(ch);
        }

        public List<ITunableChannel> TunableChannels => _receivers.Cast<ITunableChannel>().ToList();

        /// <summary>
        /// Unlike BrowseMain, this filters every non-null parameter by an inclusive address window
        /// set by the two literals and does not stop early.
        /// </summary>
        public void ReadBatteryData()
        {
            foreach (var parameter in from x in Parameters.Values
                where x != null && x.Address >= 25165824U && x.Address <= 25559040U
                select x)
            {
                Console.WriteLine(string.Format("{0}, 0x{1:X08}, Access = {2}", parameter.Name, parameter.Address,
                    parameter.Descriptor.Access));
                ((IParameterCommandSender) _sender).SendCmd_ReadParameter(parameter);
            }
        }

        public IFwUpdater FwUpdateManager => _upgrader;

        public RemoteScanRanges RemoteScanRanges { get; private set; }

        /// <summary>
        /// The ranges are filled only from a System_Config reply, so before that reply the check
        /// runs against an empty set.
        /// </summary>
        public bool IsFreqInRange(int freqHz)
        {
            return RemoteScanRanges.IsFreqInRange(freqHz);
        }

        public int MinScanEvalTime => 5;

        public bool IsAutoStatusRequired => false;

        /// <summary>
        /// Remote scanning uses one channel and offers no predefined ranges or scan steps.
        /// </summary>
        public int ScanChannelsNum => 1;

        public List<RemoteScanRange> PredefinedSanRanges => null;

        public List<int> ScanSteps => null;

        public bool IsScanSupported => true;

        public override void SaveAllParameters()
        {
            SendCmd_SaveAllParam();
        }

        /// <summary>
        /// Loads the alarm descriptor from an embedded resource. A failure is printed and
        /// swallowed, leaving the descriptor possibly unset, which ReadAlarmsState checks.
        /// </summary>
        public void DeserializesJsonAlarm()
        {
            try
            {
                AlarmManager.LoadDescriptorFromJsonResource(Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream("SeldeVo.MPR60Iem.Data.MPR60_alarms.json"));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Passes the address, type, code and index through unchanged.
        /// </summary>
        public void ResetAlarmOnTarget(byte ad, byte type, byte code, byte index)
        {
            ((NetV21CmdSender) _sender).SendCmd_ResetAlarm(ad, type, code, index);
        }

        /// <summary>
        /// Every address maps to "Main", the same label used when alarms are set.
        /// </summary>
        public string GetNameFromNetAd(byte ad)
        {
            return "Main";
        }

        /// <summary>
        /// Forwards to the base configuration save.
        /// </summary>
        public void NodeSaveConfig(XElement root)
        {
            base.SaveConfig(root);
        }

        /// <summary>
        /// After a squelch mode change, re-reads the squelch levels, the squelch delay and the tone
        /// squelch settings that depend on it.
        /// </summary>
        private void HandleRxMsg(DL_SquelchMode e)
        {
            SendCmd_DataListReadData(Parameters[ParameterId.RF_SQUELCH_LEVEL]);
            SendCmd_DataListReadData(Parameters[ParameterId.RF_NOISE_SQ_LEVEL]);
            SendCmd_DataListReadData(Parameters[ParameterId.RF_SQ_ON_DELAY]);
            SendCmd_DataListReadData(Parameters[ParameterId.AUDIO_TSQ]);
            SendCmd_DataListReadData(Parameters[ParameterId.AUDIO_TSQ_ON_DELAY]);
        }

        /// <summary>
        /// An operating mode change re-reads the squelch set, the first audio parameter and the
        /// available companders.
        /// </summary>
        private void HandleRxMsg(DL_OpMode e)
        {
            SendCmd_DataListReadData(Parameters[ParameterId.RF_SQUELCH_LEVEL]);
            SendCmd_DataListReadData(Parameters[ParameterId.RF_NOISE_SQ_LEVEL]);
            SendCmd_DataListReadData(Parameters[ParameterId.RF_SQ_ON_DELAY]);
            SendCmd_DataListReadData(Parameters[ParameterId.AUDIO_TSQ]);
            SendCmd_DataListReadData(Parameters[ParameterId.AUDIO_TSQ_ON_DELAY]);
            SendCmd_DataListReadData(Parameters[ParameterId.AUDIO__GROUP_FIRST]);
            SendCmd_ReadAvailableCompander();
        }

        /// <summary>
        /// An equaliser mode change re-reads all eight equaliser gain parameters.
        /// </summary>
        private void HandleRxMsg(DL_EqMode e)
        {
            SendCmd_DataListReadData(Parameters[ParameterId.AUDIO_EQ_GAIN]);
            SendCmd_DataListReadData(Parameters[ParameterId.AUDIO_EQ_GAIN_1]);
            SendCmd_DataListReadData(Parameters[ParameterId.AUDIO_EQ_GAIN_2]);
            SendCmd_DataListReadData(Parameters[ParameterId.AUDIO_EQ_GAIN_3]);
            SendCmd_DataListReadData(Parameters[ParameterId.AUDIO_EQ_GAIN_4]);
            SendCmd_DataListReadData(Parameters[ParameterId.AUDIO_EQ_GAIN_5]);
            SendCmd_DataListReadData(Parameters[ParameterId.AUDIO_EQ_GAIN_6]);
            SendCmd_DataListReadData(Parameters[ParameterId.AUDIO_EQ_GAIN_7]);
        }

        /// <summary>
        /// Re-reads the first RF parameter.
        /// </summary>
        private void HandleRxMsg(byte e)
        {
            SendCmd_DataListReadData(Parameters[ParameterId.RF__GROUP_FIRST]);
        }

        /// <summary>
        /// A compander change re-reads the channel mode parameter.
        /// </summary>
        private void HandleRxMsg(DL_Compander e)
        {
            SendCmd_DataListReadData(Parameters[ParameterId.AUDIO_CH_MOD]);
        }

        /// <summary>
        /// Re-reads the first audio parameter and the channel mode.
        /// </summary>
        private void HandleRxMsg(DL_IfbLegacy e)
        {
            SendCmd_DataListReadData(Parameters[ParameterId.AUDIO__GROUP_FIRST]);
            SendCmd_DataListReadData(Parameters[ParameterId.AUDIO_CH_MOD]);
        }

        /// <summary>
        /// The plan title and description are re-read for every plan value.
        /// </summary>
        private void HandleRxMsg(DL_FreqPlan x)
        {
            SendCmd_DataListReadData(Parameters[ParameterId.MISC_FREQ_PLAN_TITLE]);
            SendCmd_DataListReadData(Parameters[ParameterId.MISC_FREQ_PLAN_DESCR]);
            // Setting no frequency plan (None) re-reads only the title and description. Any other
            // plan change reloads the channel memory as well.
            if (x != DL_FreqPlan.None)
            {
                _chMemWrManager.ReadChMem(true);
            }
        }
    }
}
