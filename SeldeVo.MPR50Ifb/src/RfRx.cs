using System;
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MPR50Ifb;

/// <summary>
/// The RF receiver of the unit. It answers on the unit's address, so it takes the replies to its
/// own commands and leaves the others to the processor.
/// </summary>
public class RfRx : Channel, ITunableChannel
{
    /// <summary>
    /// Receiver band (RXCONFIG reply): minimum and maximum frequency in MHz, then the PLL step in
    /// Hz, 16 bits each in the device byte order.
    /// </summary>
    public class Config : DeviceData, ISetFromPayload
    {
        private const int PAYLOAD_SIZE = 6;

        public int MinFreqMHz { get; private set; }
        public int MaxFreqMHz { get; private set; }
        public int PllStepHz { get; private set; }

        public Config(WDevice.Endianness endianness) : base(endianness)
        {
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("RxConfig: null payload data.");
            }
            if ((data.Length - index) < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("RxConfig: invalid payload data length.");
            }

            MinFreqMHz = ExtractUInt16(data, ref index);
            MaxFreqMHz = ExtractUInt16(data, ref index);
            PllStepHz = ExtractUInt16(data, ref index);
        }
    }

    internal const int NAME_SIZE = 12;

    public Name Name { get; private set; }
    public TunedChannel TunedChannel { get; private set; }
    public TunedFreq TunedFreq { get; private set; }
    public Config RxConfig { get; private set; }
    public int SquelchIndex { get; private set; }
    /// <summary>
    /// Squelch level in dBuV from TIProc.SQUELCH_VALUES; it keeps its value for an index outside
    /// the table.
    /// </summary>
    public int SquelchLevel { get; private set; }
    /// <summary>
    /// The last scan sample, raised with ScanData.
    /// </summary>
    public EvalScanData EvalScanData { get; private set; }

    public event EventHandler TunedChannelParameterChanged;
    public event EventHandler ScanData;

    public RfRx(byte ad)
        : base(ad, WDevice.Endianness.Little)
    {
        Name = new Name(NAME_SIZE);
        TunedChannel = new TunedChannel(_endianness);
        TunedFreq = new TunedFreq(_endianness);
        RxConfig = new Config(_endianness);
        EvalScanData = new EvalScanData();
    }

    /// <summary>
    /// Decodes the receiver replies from its own address; a reply it does not know is left to the
    /// processor. Payload faults are thrown to the processor, which reports them.
    /// </summary>
    public override bool HandleRxMsg(Msg msg)
    {
        NETv2Msg netMsg = msg as NETv2Msg;
        if (netMsg == null || netMsg.Header.Source != Address)
        {
            return false;
        }

        switch (netMsg.Command)
        {
            case NETv2Msg.Cmd.NAME:
                Name.SetFromPayload(netMsg.Payload, 0);
                OnTunedChannelParameterChanged();
                break;
            case NETv2Msg.Cmd.TUNECHANNEL:
                TunedChannel.SetFromPayload(netMsg.Payload, 0);
                OnTunedChannelParameterChanged();
                break;
            case NETv2Msg.Cmd.TUNEFREQUENCY:
                TunedFreq.SetFromPayload(netMsg.Payload, 0);
                OnTunedChannelParameterChanged();
                break;
            case NETv2Msg.Cmd.RXCONFIG:
                RxConfig.SetFromPayload(netMsg.Payload, 0);
                break;
            case NETv2Msg.Cmd.SQUELCH:
                if (netMsg.PayloadSize != 1)
                {
                    throw new MsgPayloadSizeException("Invalid squelch payload size.");
                }
                SquelchIndex = netMsg.Payload[0];
                if (SquelchIndex < TIProc.SQUELCH_VALUES.Length)
                {
                    SquelchLevel = TIProc.SQUELCH_VALUES[SquelchIndex];
                }
                break;
            default:
                return false;
        }

        OnDataChanged((byte)netMsg.Command, (byte)netMsg.SubCommand);
        return true;
    }

    /// <summary>
    /// Queues the reads of the receiver settings; the replies come through HandleRxMsg.
    /// </summary>
    internal void Browse()
    {
        SendCmd_ReadName();
        SendCmd_ReadRxConfig();
        SendCmd_ReadTuneCh();
        SendCmd_ReadTuneFreq();
        SendCmd_ReadSquelch();
    }

    /// <summary>
    /// Takes a scan sample from the unit status.
    /// </summary>
    internal void OnNewScanData(int rssiA, int rssiB, int freq)
    {
        EvalScanData.FreqHz = freq;
        EvalScanData.RssiA = rssiA;
        EvalScanData.RssiB = rssiB;
        ScanData?.Invoke(this, EventArgs.Empty);
    }

    private void OnTunedChannelParameterChanged()
    {
        TunedChannelParameterChanged?.Invoke(this, EventArgs.Empty);
    }

    public void SendCmd_ReadName()
    {
        ((NetV2CmdSender)_sender).SendCmd_ReadName();
    }

    public void SendCmd_WriteName(string name)
    {
        ((NetV2CmdSender)_sender).SendCmd_WriteName(name, Name.Size);
    }

    public void SendCmd_ReadTuneCh()
    {
        ((NetV2CmdSender)_sender).SendCmd_ReadTuneCh();
    }

    public void SendCmd_WriteTuneCh(int gr, int ch)
    {
        ((NetV2CmdSender)_sender).SendCmd_WriteTuneCh(gr, ch);
    }

    public void SendCmd_ReadTuneFreq()
    {
        ((NetV2CmdSender)_sender).SendCmd_ReadTuneFreq();
    }

    public void SendCmd_ReadRxConfig()
    {
        ((NetV2CmdSender)_sender).SendCmd_ReadRxConfig();
    }

    public void SendCmd_ReadSquelch()
    {
        ((NetV2CmdSender)_sender).SendCmd_ReadSquelch();
    }
}
