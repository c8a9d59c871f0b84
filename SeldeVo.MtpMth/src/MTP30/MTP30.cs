/*
 * MTP30 devices use Mtp30Proc, which adds lock settings on top of the common processor.
 * HandleRxMsg first offers each message to DecodeRxMsg, which decodes an acknowledged LOCK_RD into
 * LockSettings. Anything left unclaimed is passed to base.HandleRxMsg. A message that neither
 * handler claims gets an unhandled-command error, and a handled one raises a data-changed event
 * unless the decoder cleared raiseEvt. Payload size errors and other exceptions are logged and
 * turned into error responses.
 */
using System;
using Norberio;
using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo.MtpMth.Data;

namespace SeldeVo.MtpMth.MTP30
{
    using Log = Norberio.Common.Log;

    public class MTP30 : MtpMthDevice
    {
        public MTP30(WDevice.Device model) : base("MTP30_PW")
        {
            InitProcessor(new Mtp30Proc(this, model));
        }
    }

    public class Mtp30Proc : Proc
    {
        public LockSettings LockSettings { get; private set; }

        public Mtp30Proc(WDevice device, WDevice.Device model) : base(device, model)
        {
            LockSettings = new LockSettings(_endianness);
        }

        // Called by the MTP30 tx device only !!
        // Specific command from TX.
        public override bool HandleRxMsg(Msg msg)
        {
            bool processed = false;
            bool raiseEvt = true;
            var m = msg as NETv1Msg;

            try
            {
                raiseEvt = true;
                // DecodeRxMsg sets raiseEvt to true on every path.
                processed = DecodeRxMsg(m, out raiseEvt);
                // Try to decode MTP30 specific message, then fall through if the message can not be handle..
                if (!processed)
                {
                    processed = base.HandleRxMsg(m);
                }

                // No processed, send response error !!
                if (!processed)
                {
                    OnErrorResponse(m, Msg.ParseError.UNHANDLED_CMD, null);
                }
                else if (raiseEvt)
                {
                    OnDataChanged((byte)m.Header.Command, (byte)m.SubCommand);
                }
            }
            catch (MsgPayloadSizeException e)
            {
                Log.TraceException(e, WDevice.GetCommercialName(_device.DeviceModel));
                OnErrorResponse(m, Msg.ParseError.WRONG_PAYLOAD_SIZE, e);
            }
            catch (Exception e)
            {
                Log.TraceException(e, WDevice.GetCommercialName(_device.DeviceModel));
                OnErrorResponse(m, Msg.ParseError.RAISED_EX, e);
            }

            // If decoding throws, processed stays false, so the caller sees the message as
            // unhandled after the error response.
            return processed;
        }

        /// <summary>
        /// Handle response from commands.
        /// Set boolean flag to false to avoid event triggering.
        /// </summary>
        private bool DecodeRxMsg(NETv1Msg msg, out bool raiseEvt)
        {
            bool processed = false;
            raiseEvt = true;

            processed = true;
            // A non-ACK reply to any command gets an error response here and still returns true.
            // The base handler therefore never sees it, and the data-changed event follows.
            if (msg.Status == NETv1Msg.MsgStatus.ACK)
            {
                switch (msg.Header.Command)
                {
                    case NETv1Msg.Cmd.LOCK_RD:
                        LockSettings.SetFromPayload(msg.Payload, 0);
                        break;

                    default:
                        // Other acknowledged commands return false so that the base processor can
                        // decode them.
                        processed = false;
                        break;
                }
            }
            else
            {
                OnErrorResponse(msg, Msg.ParseError.NONE, null);
            }

            return processed;
        }
    }
}
