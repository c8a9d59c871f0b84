using System;
using System.Collections.Generic;
using System.Linq;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;

namespace SeldeVo.MRK9x0
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// Processor of one receiver module of an MRK950/MRK960 rack (NETv2, little endian). The
    /// module answers at its own address with its first receiver; the second receiver answers at
    /// the next address, as the receivers of the other dual receivers do (MCR42).
    /// </summary>
    public class FSProc : Processor, IChMemMgr, IChMemProcessor
    {
        public enum RX
        {
            Rx1 = 0,
            Rx2 = 1,
        }

        /// <summary>
        /// Squelch steps in dBuV, the ones of the MPR51/MPR50 receivers.
        /// </summary>
        public static string[] SQUELCH_TAB = {
            "OFF", "0", "3", "6", "9", "12", "15", "18", "21", "24", "28", "32", "36", "40", "46" };

        /// <summary>
        /// Squelch level by index of SQUELCH_TAB; "OFF" is -10.
        /// </summary>
        internal static int[] SQUELCH_VALUES = { -10, 0, 3, 6, 9, 12, 15, 18, 21, 24, 28, 32, 36, 40, 46 };

        private readonly ChMemMgr _chMemWrManager;

        public List<Rx> Receivers { get; } = new List<Rx>();

        /// <summary>
        /// Noise reductions the module offers (NRSYSTEM enumeration reply).
        /// </summary>
        public EnabledNR EnabledNR { get; } = new EnabledNR();

        public Dictionary<NR, NRConfig> NrData => _nrData;

        public ModuleConfig Config { get; }

        /// <summary>
        /// The output levels are 6 dB higher (6/12/18 dBu instead of 0/6/12 dBu).
        /// </summary>
        public bool AddOutLevelOffset => Config.AddOutLevelOffset;

        /// <summary>
        /// No part tells from which firmware the modules answer the TSQ on-delay, output gain and
        /// transmitter battery decoding reads, so these stay unsupported and the receivers do not
        /// send them (see Rx.Browse).
        /// </summary>
        public bool IsTsqOnDelaySupported { get; }
        public bool IsOutGainSupported { get; }
        public bool IsTxBattDecodeEnSupported { get; }

        /// <summary>
        /// The channel memory is sized to the largest one the channel memory manager supports.
        /// </summary>
        public FSProc(MRK9x0 device, byte ad)
            : base(device, ConnectionData.ApplicationProtocol.NETv2, new byte[] { ad, (byte)(ad + 1) }, new List<DeviceMemory>(), WDevice.Endianness.Little,
                   WDevice.Device.MRK9x0, new List<WDevice.Device> { WDevice.Device.MRK9x0, WDevice.Device.MRK950, WDevice.Device.MRK960 })
        {
            foreach (byte rxAd in _ad)
            {
                Receivers.Add(new Rx(device, rxAd));
            }
            _chMemWrManager = new ChMemMgr(this, 40, 60, 250, _endianness, SyncGroup);
            Config = new ModuleConfig(_endianness);
        }

        public override Sender Sender
        {
            set
            {
                _sender = (value == null) ? null : new NetV2CmdSender(value, _ad[0], _endianness);
                foreach (var rx in Receivers)
                {
                    rx.Sender = (value == null) ? null : new NetV2CmdSender(value, rx.Address, _endianness);
                }
            }
        }

        public override List<Channel> Channels => Receivers.Cast<Channel>().ToList();

        /// <summary>
        /// Channel memory and noise reduction replies are the module's; every other reply goes to
        /// the receiver at its source address, and what that receiver does not know (identity,
        /// versions, who) to the node.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            var netMsg = msg as NETv2Msg;
            if (netMsg == null || !IsMsgForMe(netMsg.Header.Source))
            {
                return false;
            }
            if (netMsg.ResponseCode == NetMsg.RespCode.OK)
            {
                try
                {
                    switch (netMsg.Command)
                    {
                        case NETv2Msg.Cmd.MEMCHANNEL:
                        case NETv2Msg.Cmd.MEMGROUP:
                            if (_chMemWrManager.RxMsg(netMsg))
                            {
                                return true;
                            }
                            break;
                        case NETv2Msg.Cmd.CONFIG:
                            Config.SetFromPayload(netMsg.Payload, 0);
                            _chMemWrManager.ValidationData = new ChMem.ValidationData(Config.MinFreqMHz * 1000000, Config.MaxFreqMHz * 1000000, Config.PllStepHz);
                            OnDataChanged((byte)netMsg.Command, (byte)netMsg.SubCommand);
                            return true;
                        case NETv2Msg.Cmd.NRSYSTEM:
                            if (netMsg.SubCommand == NETv2Msg.SubCmd.NRSYSTEM_ENUM)
                            {
                                EnabledNR.SetFromPayload(netMsg.Payload, 1);
                                OnDataChanged((byte)netMsg.Command, (byte)netMsg.SubCommand);
                                return true;
                            }
                            break;
                    }
                }
                catch (MsgPayloadSizeException ex)
                {
                    Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
                    OnErrorResponse(netMsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, ex);
                    return true;
                }
            }
            return Receivers.First(r => r.Address == netMsg.Header.Source).HandleRxMsg(netMsg) || base.HandleRxMsg(netMsg);
        }

        /// <summary>
        /// Who is read last in every mode, as the rack's system interface does.
        /// </summary>
        protected override void ExecBrowse()
        {
            base.ExecBrowse();
            switch (_browseData.Mode)
            {
                case WDevice.BrowsingMode.FwUpgrade:
                case WDevice.BrowsingMode.ChMemAccess:
                case WDevice.BrowsingMode.StatusRead:
                    break;
                case WDevice.BrowsingMode.Identify:
                    foreach (var rx in Receivers)
                    {
                        rx.SendCmd_ReadName();
                        rx.SendCmd_ReadTuneCh();
                    }
                    break;
                default:
                    ((NetV2CmdSender)_sender).SendCmd_ReadConfig();
                    ((NetV2CmdSender)_sender).SendCmd_ReadNrEnum();
                    foreach (var rx in Receivers)
                    {
                        rx.Browse();
                    }
                    break;
            }
            ((NetV2CmdSender)_sender).SendCmd_ReadWho();
        }

        #region IChMemMgr, IChMemProcessor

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

        public bool WriteChMem(ChMem chMem, bool All = true) => _chMemWrManager.WriteChMem(chMem, All);
        public bool WriteChMem(string file, bool All = true) => _chMemWrManager.WriteChMem(file, All);
        public bool ReadChMem(string file, bool All = true) => _chMemWrManager.ReadChMem(file, All);
        public bool ReadChMem(int firstGr, int nGroups, int firstCh, int nChannels, bool All = true) => _chMemWrManager.ReadChMem(firstGr, nGroups, firstCh, nChannels, All);
        public bool ReadChMem(bool All = true) => _chMemWrManager.ReadChMem(All);
        public bool ReadChNamesExp() => throw new NotSupportedException("Not supported by this device.");
        public bool ReadChNamesExp(int firstCh, int nChannels) => throw new NotSupportedException("Not supported by this device.");
        public bool WriteChChNamesExp(Dictionary<int, ChMem.ChNameExp> chNamesExp) => throw new NotSupportedException("Not supported by this device.");
        public ChMem ChMem => _chMemWrManager.ChMem;
        public bool Running => _chMemWrManager.Running;
        public bool IsChNameExpSupported => _chMemWrManager.IsChNameExpSupported;
        public bool IsChCompanderSupported => _chMemWrManager.IsChCompanderSupported;
        public ChMem.ValidationData ChMemValidationData => _chMemWrManager.ValidationData;
        public int SyncGroup => 100;
        public List<ITunableChannel> TunableChannels => Receivers.Cast<ITunableChannel>().ToList();

        public void SendCmd_WriteGrHeader(int gr, bool locked, bool hidden, string name, string descr) => ((NetV2CmdSender)_sender).SendCmd_WriteGrHeader(gr, locked, hidden, name, descr);
        public void SendCmd_ReadGrHeader(int gr) => ((NetV2CmdSender)_sender).SendCmd_ReadGrHeader(gr);
        public void SendCmd_ReadCh(int gr, int ch) => ((NetV2CmdSender)_sender).SendCmd_ReadCh(gr, ch);
        public void SendCmd_WriteCh(int gr, int ch, byte flags, double freq) => ((NetV2CmdSender)_sender).SendCmd_WriteCh(gr, ch, flags, freq);
        public void SendCmd_ReadNCh(int gr, int ch) => throw new NotSupportedException("Multiple channels read not supported by this device.");
        public void SendCmd_ReadChNameExp(int ch) => throw new NotSupportedException("Not supported by this device.");
        public void SendCmd_WriteChNameExp(int ch, string name, byte nr) => throw new NotSupportedException("Not supported by this device.");

        public new void OnActivity(int percentage, string msg)
        {
            base.OnActivity(percentage, msg);
        }

        #endregion
    }
}
