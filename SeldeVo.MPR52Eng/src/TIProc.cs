using System;
using System.Collections.Generic;
using System.Linq;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;

namespace SeldeVo.MPR52Eng
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// Main processor of the MPR52 engineering receiver (NETv2, big-endian): the device answers on
    /// address 0 and its two receivers on addresses 1 and 2. The device status holds the status
    /// blocks of both receivers, one after the other.
    /// </summary>
    public class TIProc : Processor, IRemoteScanDevice
    {
        public static string[] SQUELCH_TAB = {
            "OFF", "0", "3", "6", "9", "12", "15", "18", "21", "24", "28", "32", "36", "40", "46" };

        /// <summary>
        /// Squelch level by index of SQUELCH_TAB; "OFF" is -10.
        /// </summary>
        internal static int[] SQUELCH_VALUES = { -10, 0, 3, 6, 9, 12, 15, 18, 21, 24, 28, 32, 36, 40, 46 };

        public ID RfBoardID { get; private set; } = new ID();
        public Receivers Receivers { get; } = new Receivers();
        public Errors Errors { get; } = new Errors();
        public AutoStatus AutoStatus { get; private set; }
        public DivOpMode.DivOpModeData DivOpMode { get; } = new DivOpMode.DivOpModeData();
        public int SyncGroup => 100;
        public DisplayExt Display { get; } = new DisplayExt();
        public OutLevel HpVolume { get; } = new OutLevel();

        public TIProc(WDevice device)
            : base(device, ConnectionData.ApplicationProtocol.NETv2, new byte[] { 0, 1, 2 }, new List<DeviceMemory>(), WDevice.Endianness.Big, WDevice.Device.MPR52ENG)
        {
            AutoStatus = new AutoStatus(_endianness);
            for (int i = 0; i < (int)RX.RX_NUM; i++)
                Receivers.Add(new Rx(this, _ad[i + 1], (RX)i));
        }

        public override Sender Sender
        {
            set
            {
                _sender = (value == null) ? null : new NetV2CmdSender(value, _ad[0], _endianness);
                foreach (var rx in Receivers)
                    rx.Sender = (value == null) ? null : new NetV2CmdSender(value, rx.Address, _endianness);
            }
        }

        public override List<Channel> Channels => Receivers.Cast<Channel>().ToList();

        public override bool HandleRxMsg(Msg msg)
        {
            var netMsg = msg as NETv2Msg;
            if (netMsg == null)
                return false;

            var rx = Receivers.FirstOrDefault(r => r.Address == netMsg.Header.Source);
            if (rx != null)
                return rx.HandleRxMsg(netMsg);

            try
            {
                if (netMsg.Header.Source == _ad[0] && NetMsg.IsPositiveResponse(netMsg.ResponseCode) && DecodeProcMsg(netMsg))
                {
                    OnDataChanged((byte)netMsg.Command, (byte)netMsg.SubCommand);
                    return true;
                }
            }
            catch (MsgPayloadSizeException e)
            {
                Log.TraceException(e, WDevice.GetCommercialName(_device.DeviceModel));
                OnErrorResponse(netMsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, e);
                return true;
            }

            if (netMsg.Header.Source != _ad[0] || netMsg.Command != NETv2Msg.Cmd.STATUS || !NetMsg.IsPositiveResponse(netMsg.ResponseCode))
                return base.HandleRxMsg(netMsg);

            try
            {
                int index = 0;
                foreach (var r in Receivers)
                    index += r.SetStatus(netMsg.Payload, index, true);
                // Scan samples carry the RSSI of both receivers and go out through the first one.
                if (Receivers[0].Status.Common.IsScanData)
                    Receivers[0].OnNewScanData(Receivers[0].Status.Common.Rssi, Receivers[1].Status.Common.Rssi, Receivers[0].Status.Scan.Freq);
                OnDataChanged((byte)netMsg.Command, (byte)netMsg.SubCommand);
            }
            catch (MsgPayloadSizeException e)
            {
                Log.TraceException(e, WDevice.GetCommercialName(_device.DeviceModel));
                OnErrorResponse(netMsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, e);
            }
            return true;
        }

        /// <summary>
        /// Unit replies besides the status: errors, auto status, the diversity operating mode
        /// (RF settings, sub-command OP_MODE, then the mode byte), display, headphone volume,
        /// presets and activation code.
        /// </summary>
        private bool DecodeProcMsg(NETv2Msg msg)
        {
            switch (msg.Command)
            {
                case NETv2Msg.Cmd.APPVER:
                    // The main firmware version, which firmware upgrade and channel-memory writes check.
                    _verMain = Version.CreateFromPayload(false, msg.Payload, 0, _device.DeviceModel, true);
                    break;
                case NETv2Msg.Cmd.ERRORS:
                    if (msg.PayloadSize >= 1)
                        Errors.SetFromPayload(msg.Payload, 0);
                    return true;
                case NETv2Msg.Cmd.AUTOSTATUS:
                    if (msg.PayloadSize >= AutoStatus.PAYLOAD_SIZE)
                        AutoStatus.SetFromPayload(msg.Payload, 0);
                    return true;
                case NETv2Msg.Cmd.RF_SETTINGS:
                    if (msg.SubCommand != NETv2Msg.SubCmd.RF_SETTINGS_OP_MODE)
                        return false;
                    DivOpMode.SetFromPayload(msg.Payload, 1);
                    return true;
                case NETv2Msg.Cmd.DISPLAY:
                    Display.SetFromPayload(msg.Payload, 0);
                    return true;
                case NETv2Msg.Cmd.HPCONFIG:
                    if (msg.SubCommand != NETv2Msg.SubCmd.HPCONFIG_VOL)
                        return false;
                    HpVolume.SetFromPayload(msg.Payload, 1);
                    return true;
                // Preset and activation code replies carry no state to keep.
                case NETv2Msg.Cmd.PRESET:
                case NETv2Msg.Cmd.ACT_CODE:
                    return true;
            }
            return false;
        }

        protected override void ExecBrowse()
        {
            base.ExecBrowse();
            switch (_browseData.Mode)
            {
                case WDevice.BrowsingMode.FwUpgrade:
                case WDevice.BrowsingMode.ChMemAccess:
                    break;
                case WDevice.BrowsingMode.Identify:
                    foreach (var rx in Receivers)
                        rx.BrowseIdentify();
                    break;
                default:
                    SendCmd_ReadStatus();
                    SendCmd_ReadDivOpMode();
                    SendCmd_ReadDisplay();
                    SendCmd_ReadHpConfigVol();
                    foreach (var rx in Receivers)
                        rx.Browse();
                    break;
            }
            ((NetV2CmdSender)_sender).SendCmd_ReadWho();
        }

        public void SendCmd_ReadStatus()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadStatus();
        }

        public void SendCmd_ReadDivOpMode()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadRfSettingsOpMode();
        }

        public void SendCmd_WriteAutoStatus(bool enabled, int ms = 0)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteAutoStatus(enabled, ms);
        }

        // layout not in the code: sub-command OP_MODE, then the mode byte, as the reply holds it
        public void SendCmd_WriteDivOpMode(DivOpMode.Mode mode)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteRfSettingsOpMode((byte)mode);
        }

        public void SendCmd_ReadDisplay()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadDisplay();
        }

        /// <summary>
        /// Contrast first, then the low timeout in seconds, as the display reply holds them.
        /// </summary>
        public void SendCmd_WriteDisplay(int lowTimeout, int contrast)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteDisplay((byte)contrast, (byte)lowTimeout);
        }

        public void SendCmd_ReadHpConfigVol()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadHpConfigVol();
        }

        public void SendCmd_WriteHpConfigVol(int vol)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteHpConfigVol(vol);
        }

        /// <summary>
        /// Loads preset index into the device; an index past the presets (0xFF) restores the factory settings.
        /// </summary>
        public void SendCmd_LoadPreset(int index)
        {
            ((NetV2CmdSender)_sender).SendCmd_LoadPreset(index);
        }

        public void SendCmd_SavePreset(int index)
        {
            ((NetV2CmdSender)_sender).SendCmd_SavePreset(index);
        }

        /// <summary>
        /// Sends the activation code as given; the unit checks it.
        /// </summary>
        public void SendCmd_WriteActCodeSet(byte[] code)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteActCodeSet(code);
        }

        #region IRemoteScanDevice

        /// <summary>
        /// The band of the receivers, as the first one's RF configuration gives it (empty until it is
        /// read).
        /// </summary>
        public RemoteScanRanges RemoteScanRanges
        {
            get
            {
                var ranges = new RemoteScanRanges();
                if (Receivers.Count > 0 && Receivers[0].RxConfig.MaxFreqMHz > 0)
                    ranges.Add(new RemoteScanRange { MinFreqHz = Receivers[0].RxConfig.MinFreqMHz * 1000000, MaxFreqHz = Receivers[0].RxConfig.MaxFreqMHz * 1000000 });
                return ranges;
            }
        }

        public bool IsFreqInRange(int freqHz) => RemoteScanRanges.IsFreqInRange(freqHz);

        /// <summary>
        /// layout not in the code: 5, as the MPR51Eng of this family.
        /// </summary>
        public int MinScanEvalTime => 5;

        /// <summary>
        /// Over Ethernet the unit sends no status unless auto status is on, as the MPR51Eng.
        /// </summary>
        public bool IsAutoStatusRequired => (_device as IDeviceConnection)?.ConnectionData?.LogicalPort == ConnectionData.LogicPort.Ethernet;

        /// <summary>
        /// The scan runs on the first receiver, which reports the RSSI of both (A and B).
        /// </summary>
        public int ScanChannelsNum => 1;

        public List<RemoteScanRange> PredefinedSanRanges => null;

        public List<int> ScanSteps => null;

        public bool IsScanSupported => true;

        #endregion
    }
}
