/*
 * Represents one transmitter channel and keeps its name, tuned channel and tuned frequency.
 * HandleRxMsg decodes read responses into these objects and raises TunedChannelParameterChanged
 * after each one. When a tuned channel or frequency write arrives, it sends a read to fetch the
 * new value instead of decoding it. The TunedChannel and TunedFreq properties copy the decoded
 * values into reused UI-level objects on every get. Commands go out either through the owning
 * processor or through this channel's sender, cast to NetV1CmdSender.
 */
using System;
using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Protocol;
using SeldeVo.MtpMth.Data;

namespace SeldeVo.MtpMth
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// Common object between MTP30 and MTP41 transmitter.
    /// Mainly used by Processor own code.
    /// </summary>
    public class Transmitter : Channel, ITunableChannel, INamedChannel
    {
        // Internal fields.
        private Proc _proc;
        private Name _transmitterName;
        private SeldeVo.MtpMth.Data.TunedChannel _tunedChannel;
        private SeldeVo.MtpMth.Data.TunedFrequency _tunedFrequency;
        /// <summary>
        /// The properties return these two instances and refresh them in place, so every caller
        /// holds the same object.
        /// </summary>
        private SeldeVo.TunedChannel _tunedCh;
        private SeldeVo.TunedFreq _tunedFreq;

        /// <summary>
        /// Event to signal changes on transmitter tuned parameters channel/frequency.
        /// </summary>
        public event EventHandler TunedChannelParameterChanged;

        public Transmitter(Proc proc, byte ad, WDevice.Endianness endianness) : base(ad, endianness)
        {
            _proc = proc;
            _transmitterName = new Name(8);
            _tunedChannel    = new SeldeVo.MtpMth.Data.TunedChannel (endianness);
            _tunedFrequency  = new SeldeVo.MtpMth.Data.TunedFrequency (endianness);

            _tunedCh  = new SeldeVo.TunedChannel(endianness);
            _tunedFreq= new SeldeVo.TunedFreq(endianness);
        }

        /// <summary>
        /// The listed commands return true even when decoding throws, because the catch blocks only
        /// send an error response and leave msgHandled set.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            bool msgHandled = true;
            var m = msg as NETv1Msg;

            try
            {
                switch (m.Header.Command)
                {
                    case NETv1Msg.Cmd.TX_NAME_RD:
                        _transmitterName.SetFromPayload(m.Payload, 0);
                        OnTunedChannelParameterChanged();
                        break;

                    case NETv1Msg.Cmd.TUNED_CH_RD:
                        // Tuned channel replies are applied only when the header's Start field is
                        // 77; other replies are dropped but still count as handled.
                        if (m.Header.Start == 77)
                        {
                            _tunedChannel.SetFromPayload(m.Payload, 0);
                            OnTunedChannelParameterChanged();
                        }
                        break;

                    case NETv1Msg.Cmd.TUNED_FREQ_RD:
                        _tunedFrequency.SetFromPayload(m.Payload, 0);
                        OnTunedChannelParameterChanged();
                        break;

                    #region Eco system CMD support.
                    // The frequency read-back goes through the processor, while the channel
                    // read-back below goes through this channel's sender.
                    case NETv1Msg.Cmd.TUNED_FREQ_WR:
                        _proc.SendCmd_ReadTunedFrequency();
                        break;

                    case NETv1Msg.Cmd.TUNED_CH_WR:
                        SendCmd_ReadTuneCh();
                        break;

                    #endregion

                    default:
                        msgHandled = false;
                        break;
                }
            }
            catch (MsgPayloadSizeException e)
            {
                Log.TraceException(e, WDevice.GetCommercialName(_proc.Parent.DeviceModel));
                OnErrorResponse(m, Msg.ParseError.WRONG_PAYLOAD_SIZE, e);
            }
            catch (Exception e)
            {
                Log.TraceException(e, WDevice.GetCommercialName(_proc.Parent.DeviceModel));
                OnErrorResponse(m, Msg.ParseError.RAISED_EX, e);
            }

            return msgHandled;
        }

        public Name Name
        {
            get
            {
                return _transmitterName;
            }
        }

        public SeldeVo.TunedChannel TunedChannel
        {
            get
            {
                // Convert to the format expected at UI level.
                _tunedCh.Channel = _tunedChannel.Channel;
                _tunedCh.Group   = _tunedChannel.Group;
                // The frequency comes from the last tuned frequency reply, not from the channel
                // reply, so the two values can be out of step.
                _tunedCh.FreqHz  = _tunedFrequency.ValueHz;
                return _tunedCh;
            }
        }

        public SeldeVo.TunedFreq TunedFreq
        {
            get
            {
                // Convert to the format expected at UI level.
                _tunedFreq.FreqHz  = _tunedFrequency.ValueHz;
                return _tunedFreq;
            }
        }

        /// <summary>
        /// Name writes are delegated to the processor rather than sent through this channel's
        /// sender.
        /// </summary>
        public void SendCmd_WriteName(string name)
        {
            _proc.SendCmd_WriteTransmitterName(name);
        }

        /// <summary>
        /// The cast throws InvalidCastException if _sender is not a NetV1CmdSender.
        /// </summary>
        public void SendCmd_ReadTuneCh()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadTunedChannel();
        }

        public void SendCmd_WriteTuneCh(int gr, int ch)
        {
            ((NetV1CmdSender)_sender).SendCmd_WriteTunedChannel(gr, ch);
        }

        public void SendCmd_ReadTuneFreq()
        {
            ((NetV1CmdSender)_sender).SendCmd_ReadTunedFrequency();
        }

        /// <summary>
        /// Handlers run synchronously inside HandleRxMsg; when there are no subscribers, nothing
        /// happens.
        /// </summary>
        private void OnTunedChannelParameterChanged()
        {
            if (TunedChannelParameterChanged != null)
            {
                TunedChannelParameterChanged(this, EventArgs.Empty);
            }
        }
    }
}
