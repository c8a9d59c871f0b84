/*
 * Represents the MTP61's single transmitter channel. It covers the tuned group and channel, the
 * name and tuned frequency held as UserBasic data-list parameters, and the transmitter block of
 * the extended status. Proc creates it, shares its Parameters through SetParameters and sets its
 * Sender. It also forwards Control_TunedCh replies and the status block to it, so SetParameters
 * and a Sender must be in place before any read or write here.
 */
using Brarolio.Core.DataList;

using System;

using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Protocol;
using SeldeVo.Extensions;

namespace SeldeVo.MTP61
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// MTP61 transmitter channel: tuning, name and transmitter status.
    /// </summary>
    public class Transmitter : Channel, ITunableChannel, INamedChannel
    {
        /// <summary>
        /// Used only to name the device model in log entries.
        /// </summary>
        private readonly Proc _proc;

        public Transmitter(Proc proc, byte ad, WDevice.Endianness endianness)
            : base(ad, endianness)
        {
            _proc = proc;
            Status = new TxStatus(_endianness);
            TunedChannel = new TunedChannel(_endianness);
        }

        /// <summary>
        /// The processor's UserBasic parameters, keyed by DataId.UserBasic id.
        /// </summary>
        public Parameters Parameters { get; private set; }
        public TxStatus Status { get; private set; }
        public TunedChannel TunedChannel { get; private set; }
        /// <summary>
        /// Builds a new object on every access from the last decoded tuned channel frequency.
        /// </summary>
        public TunedFreq TunedFreq => new TunedFreq(_endianness) { FreqHz = TunedChannel.FreqHz };

        public event EventHandler TunedChannelParameterChanged;

        /// <summary>
        /// Stores the processor's dictionary by reference, so parameters the processor adds later
        /// are visible here.
        /// </summary>
        internal void SetParameters(Parameters parameters)
        {
            Parameters = parameters;
        }

        /// <summary>
        /// Decodes the tuned channel reply (group, channel, frequency).
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            NETv21Msg rxMsg = msg as NETv21Msg;
            // Returns false for any other message so the caller can try elsewhere. Once matched,
            // it returns true even when decoding fails on payload size.
            if (rxMsg.Header.Group != (byte)NETv21Msg.Group.Control || rxMsg.Header.Command != (byte)NETv21Msg.Command.Control_TunedCh)
                return false;
            try
            {
                // A write is acknowledged without data; the read reply carries the tuned channel.
                if (rxMsg.PayloadSize > 0)
                    TunedChannel.SetFromPayload(rxMsg.Payload, 0);
                // Both the write acknowledgement and the read reply raise the change events.
                TunedChannelParameterChanged?.Invoke(this, EventArgs.Empty);
                OnDataChanged(NETv21Msg.Group.Control, NETv21Msg.Command.Control_TunedCh);
            }
            catch (MsgPayloadSizeException e)
            {
                Log.TraceException(e, WDevice.GetCommercialName(_proc.Parent.DeviceModel));
                OnErrorResponse(rxMsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, e);
            }
            return true;
        }

        /// <summary>
        /// Decodes the transmitter block of the extended status and returns its size.
        /// </summary>
        internal int SetStatus(byte[] data, int index, bool raiseEvt)
        {
            // Returns TxStatus.PAYLOAD_SIZE so a caller can step past the block. raiseEvt only
            // controls whether the data-changed event fires.
            Status.SetFromPayload(data, index);
            if (raiseEvt)
                OnDataChanged(NETv21Msg.Group.System, NETv21Msg.Command.System_Status_Ext);
            return TxStatus.PAYLOAD_SIZE;
        }

        internal void BrowseIdentify()
        {
            SendCmd_ReadTuneCh();
            // The name and tuned frequency are read only when the data list defines them.
            foreach (int id in new[] { DataId.UserBasic.NAME, DataId.UserBasic.TUNED_FREQ })
                if (Parameters.ContainsKey((uint)id))
                    _sender.SendCmd_DataListReadData(Parameters[(uint)id]);
        }

        /// <summary>
        /// Builds a new 12-character Name on each access. It is empty when the data list has no
        /// NAME parameter.
        /// </summary>
        public Name Name => new Name(12) { Value = Parameters.ContainsKey((uint)DataId.UserBasic.NAME) ? Parameters[(uint)DataId.UserBasic.NAME].GetStringValue() : "" };

        public void SendCmd_WriteName(string name)
        {
            _sender.SendCmd_DataListWriteData(Parameters[(uint)DataId.UserBasic.NAME], name);
        }

        public void SendCmd_ReadTuneCh()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadTuneCh();
        }

        public void SendCmd_WriteTuneCh(int gr, int ch)
        {
            ((NetV21CmdSender)_sender).SendCmd_WriteTuneCh(gr, ch);
        }

        public void SendCmd_ReadTuneFreq()
        {
            _sender.SendCmd_DataListReadData(Parameters[(uint)DataId.UserBasic.TUNED_FREQ]);
        }
    }
}
