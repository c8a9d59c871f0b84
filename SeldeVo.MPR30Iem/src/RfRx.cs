/*
 * Models the unit's single RF receiver as a channel on the NETv2 bus. It receives only the
 * messages whose source address matches its own and lets the base Channel try each one first. It
 * decodes the NAME reply into a group and channel pair and the RXCONFIG reply into a
 * frequency-range config. After any handled message it raises a data-changed event. Commands go
 * out through a sender that the owning processor assigns, and that sender must be a
 * NetV2CmdSender.
 */
using System;
using Norberio.Common.Exceptions;
using Norberio.Protocol;


namespace SeldeVo.MPR30Iem
{
    public class RfRx : Channel
    {
        /// <summary>
        /// Receiver limits from the RXCONFIG reply: three 16-bit values in a 6-byte payload.
        /// </summary>
        public class Config
        {
            internal const int PAYLOAD_SIZE = 6;

            public ushort _minFreqMHz;
            public ushort _maxFreqMHz;
            public ushort _pllStepHz;

            private Config()
            {
            }

            internal static Config CreteFormPalyload(byte[] payload)
            {
                Config cfg = new Config();

                // BitConverter uses the host's byte order. On a little-endian host, bytes 0x72
                // 0x01 give 370 MHz as the minimum, bytes 2 and 3 give the maximum and bytes 4 and
                // 5 give the PLL step in Hz.
                cfg._minFreqMHz = BitConverter.ToUInt16(payload, 0);
                cfg._maxFreqMHz = BitConverter.ToUInt16(payload, 2);
                cfg._pllStepHz = BitConverter.ToUInt16(payload, 4);

                return cfg;
            }

            public ushort MinFreqMHz
            {
                get { return _minFreqMHz; }
            }

            public ushort MaxFreqMHz
            {
                get { return _maxFreqMHz; }
            }

            public ushort PllStepHz
            {
                get { return _pllStepHz; }
            }
        }

        private TIProc _proc;
        private int _gr;
        private int _ch;
        private Config _config;

        /// <summary>
        /// The channel is fixed to little-endian byte order. The processor passes in its own
        /// address, so both see the same replies.
        /// </summary>
        public RfRx(TIProc proc, byte ad)
            : base(ad, WDevice.Endianness.LittleEndian)
        {
            _proc = proc;
        }

        public override bool HandleRxMsg(Msg msg)
        {
            bool handled = false;
            NETv2Msg nMsg = msg as NETv2Msg;

            // Messages from other addresses are ignored and handled stays false, so the caller can
            // try another handler.
            if (nMsg.Header.Source == this.Address)
            {
                try
                {
                    // The base Channel gets the first chance; only commands it leaves unhandled
                    // are decoded here.
                    handled = base.HandleRxMsg(nMsg);
                    if (!handled)
                    {
                        handled = true;

                        switch (nMsg.Command)
                        {
                            case NETv2Msg.Cmd.NAME:
                                // The NAME reply must be exactly 5 bytes; bytes 0 and 1 are stored
                                // as the current group and channel.
                                if (nMsg.PayloadSize == 5)
                                {
                                    _gr = nMsg.Payload[0];
                                    _ch = nMsg.Payload[1];
                                }
                                else
                                    OnErrorResponse(nMsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, null);
                                break;
                            case NETv2Msg.Cmd.RXCONFIG:
                                // Config here is the nested RfRx.Config, so the expected size is
                                // 6, not the unit config's 4.
                                if (nMsg.PayloadSize == Config.PAYLOAD_SIZE)
                                    _config = Config.CreteFormPalyload(nMsg.Payload);
                                else
                                    OnErrorResponse(nMsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, null);
                                break;
                            default:
                                handled = false;             // Not recognized message
                                break;
                        }
                    }

                    // A wrong payload size still counts as handled, so the event fires even though
                    // no fields were updated.
                    if (handled)
                        OnDataChanged((byte)nMsg.Command, (byte)nMsg.SubCommand);
                }
                catch (MsgPayloadSizeException ex)
                {
                    // Exceptions are logged with the device's commercial name and reported as
                    // error responses instead of being thrown to the caller.
                    Norberio.Common.Log.TraceException(ex, SeldeVo.WDevice.GetCommercialName(_proc.Parent.DeviceModel));
                    OnErrorResponse(nMsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, ex);
                }
                catch (System.Exception ex)
                {
                    Norberio.Common.Log.TraceException(ex, SeldeVo.WDevice.GetCommercialName(_proc.Parent.DeviceModel));
                    OnErrorResponse(nMsg, Msg.ParseError.RAISED_EX, ex);
                }
            }

            return handled;
        }

        #region Send Messages

        /// <summary>
        /// Each send casts _sender to NetV2CmdSender; it fails if no sender of that type has been
        /// assigned by TIProc.
        /// </summary>
        public void SendCmd_ReadName()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadName();
        }

        public void SendCmd_ReadRxConfig()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadRxConfig();
        }

        public void SendCmd_ReadTuneCh()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadTuneCh();
        }

        public void SendCmd_WriteTuneCh(int gr, int ch)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteTuneCh(gr, ch);
        }

        #endregion

        internal void Browse()
        {
            // Browsing the receiver only requests its name.
            this.SendCmd_ReadName();
        }

        public Config RxConfig
        {
            get { return _config; }
        }
    }
}
