/*
 * Holds the state of one device unit (open flag, ID, serial, Who data, boot loader version and
 * model) and updates it from replies in each of the four protocol variants. Processor creates one
 * Node with its first address, attaches OnNodeOpened and OnNodeClosed to Opened and Closed, passes
 * each reply to the matching handler here, and then uses the handler's result for its own
 * follow-up, such as reading the model from ID. Each handler returns whether it recognised the
 * command and raises Opened or Closed synchronously. The NETv21 boot version parse reads ID, so an
 * earlier System_Id reply decides the format used.
 */
using System;
namespace SeldeVo
{
    using Norberio.Common;
    using Norberio.Common.Exceptions;
    using Norberio.Protocol;

    /// <summary>
    /// Per unit state fed by replies from every protocol variant; Opened and Closed fire only when
    /// IsOpened actually changes.
    /// </summary>
    public class Node
    {
        private byte _ad;

        /// <summary>
        /// These are plain delegate fields, not events, so Processor combines handlers with +=;
        /// each is null-checked before it is invoked, and it runs after IsOpened has already
        /// changed.
        /// </summary>
        internal EventHandler Opened;
        internal EventHandler Closed;

        /// <summary>
        /// Setting this directly, as Processor does on reset and on close, raises neither Opened
        /// nor Closed.
        /// </summary>
        public bool IsOpened { get; set; }

        /// <summary>
        /// Stays null until a BOOTVER reply of at least three bytes is parsed or Processor assigns
        /// BLVer from a NETv1 AppInfo reply whose start byte is 'B'.
        /// </summary>
        private Version _blVersion;

        /// <summary>
        /// Created once in the constructor and filled in place by the handlers, so callers holding
        /// this reference see later updates.
        /// </summary>
        public ID ID { get; private set; }

        public Serial Serial { get; set; }

        public Who Who { get; private set; }

        /// <summary>
        /// Processor assigns this after an ID reply; the BOOTVER parsers pass it to
        /// Version.CreateFromPayload, so a boot version read before any ID reply is built with the
        /// default model value.
        /// </summary>
        internal WDevice.Device DeviceModel { get; set; }

        public Version BLVer
        {
            get { return _blVersion; }
            internal set { _blVersion = value; }
        }

        /// <summary>
        /// ID, Serial and Who start empty so the handlers can fill them without null checks.
        /// </summary>
        internal Node(byte ad)
        {
            _ad = ad;
            ID = new ID();
            Serial = new Serial();
            Who = new Who();
        }

        /// <summary>
        /// Returns whether the command was recognised; a bad payload length is logged and then
        /// raised as MsgPayloadSizeException.
        /// </summary>
        internal bool HandleRxNetv1Msg(NETv1Msg msg)
        {
            bool handled = false;
            // Set for a wrong payload size, or when a parser throws MsgPayloadSizeException; it is
            // acted on only after the try block.
            bool overflow = false;

            try
            {
                switch (msg.Header.Command)
                {
                    case NETv1Msg.Cmd.OPEN:
                        handled = true;
                        // An open reply counts only when it is a single OK byte; anything else is
                        // handled without changing state.
                        if (msg.PayloadSize == 1 && msg.Payload[0] == (byte)NETv1Msg.MsgStatus.ACK)
                        {
                            if (!IsOpened)
                            {
                                IsOpened = true;
                                if (Opened != null)
                                {
                                    Opened(this, EventArgs.Empty);
                                }
                            }
                        }
                        break;
                    case NETv1Msg.Cmd.CLOSE:
                        handled = true;
                        // A CLOSE reply of any length other than one byte is an overflow, while a
                        // single byte that is not ACK is handled with no state change.
                        if (msg.PayloadSize == 1)
                        {
                            if ((msg.Payload[0] == (byte)NETv1Msg.MsgStatus.ACK) && IsOpened)
                            {
                                IsOpened = false;
                                if (Closed != null)
                                {
                                    Closed(this, EventArgs.Empty);
                                }
                            }
                        }
                        else
                            overflow = true;
                        break;
                    case NETv1Msg.Cmd.ID_RD:
                        handled = true;
                        // Payload errors raised inside this parser land in the
                        // MsgPayloadSizeException catch below, so the caller sees a new exception
                        // with a generic message rather than the parser's own.
                        ID.SetFromNetv1Payload(msg.Payload, 0);
                        break;
                    case NETv1Msg.Cmd.SERIAL_RD:
                        handled = true;
                        Serial.SetFromPayload(msg.Payload, 0);
                        break;
                    case NETv1Msg.Cmd.ECHO:
                    // These are only marked handled, which lets Processor run its own step for
                    // them; for ECHO that step ends a browse.
                    case NETv1Msg.Cmd.STATUS_RD:
                        handled = true;
                        break;
                }
            }
            catch (MsgPayloadSizeException e)
            {
                // The exception is logged here and re-raised only by the throw after the try,
                // which the catch blocks of this method cannot intercept.
                Log.TraceException(e, "");
                overflow = true;
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            { }
            catch (Exception ex)
            {
                Log.TraceException(ex, "");
                // Other exceptions are logged and rethrown here, unlike the NETv2, NETv2.1 and PL
                // handlers, which only log them.
                throw ex;
            }
            // Unrecognised commands skip this and return false, which lets Processor's restart
            // handling apply.
            if (overflow)
                throw new MsgPayloadSizeException("Payload error parsing received message.");

            return handled;
        }

        /// <summary>
        /// Unlike NETv1, payload errors here only set a flag that is never raised; the caller just
        /// gets the handled result.
        /// </summary>
        internal bool HandleRxNetv2Msg(NETv2Msg msg)
        {
            bool handled = false;
            bool overflow = false;

            try
            {
                switch (msg.Command)
                {
                    case NETv2Msg.Cmd.OPEN:
                        handled = true;
                        // The OPEN reply must be exactly one byte; a different size is handled but
                        // flagged as overflow and leaves IsOpened unchanged.
                        if (msg.PayloadSize == 1)
                        {
                            // Bit 0 clear in the INFO byte marks the session as open; a set bit
                            // leaves the state as it is.
                            if (((msg.Payload[0] & 0x1) == 0) && !IsOpened)
                            {
                                IsOpened = true;
                                if (Opened != null)
                                {
                                    Opened(this, EventArgs.Empty);
                                }
                            }
                        }
                        else
                            overflow = true;
                        break;
                    case NETv2Msg.Cmd.CLOSE:
                        handled = true;
                        // A CLOSE reply must carry no payload at all, unlike NETv1, where a single
                        // status byte is expected.
                        if (msg.PayloadSize == 0)
                        {
                            if (IsOpened)
                            {
                                IsOpened = false;
                                if (Closed != null)
                                {
                                    Closed(this, EventArgs.Empty);
                                }
                            }
                        }
                        else
                            overflow = true;
                        break;
                    case NETv2Msg.Cmd.ID:
                        handled = true;
                        // NETv2, NETv21 and PL replies all use this ID layout; only NETv1 uses
                        // SetFromNetv1Payload.
                        ID.SetFromNetv2Payload(msg.Payload, 0);
                        break;
                    case NETv2Msg.Cmd.SERIAL:
                        handled = true;
                        Serial.SetFromPayload(msg.Payload, 0);
                        break;
                    case NETv2Msg.Cmd.WHO:
                        handled = true;
                        Who.SetFromPayload(msg.Payload, 0);
                        break;
                    case NETv2Msg.Cmd.BOOTVER:
                        handled = true;
                        // A boot loader version needs at least three bytes; the format comes from
                        // the payload size.
                        if (msg.PayloadSize >= 3)
                        {
                            // The second argument to GetFormatFromSize is fixed at 2 here, so the
                            // device model does not affect it; a 4-byte payload, for example,
                            // gives GetFormatFromSize(4, 2).
                            _blVersion = Version.CreateFromPayload(true, msg.Payload, 0, DeviceModel, false, Version.GetFormatFromSize(msg.PayloadSize, 2));
                        }
                        else
                            overflow = true;
                        break;
                }
            }
            catch (MsgPayloadSizeException e)
            {
                Log.TraceException(e, "");
                overflow = true;
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            { }
            catch (Exception ex)
            {
                // The exception is swallowed and handled is returned as it stood: ID, SERIAL and
                // WHO set it before parsing, so a parser that throws still leaves the result true.
                Log.TraceException(ex, "");
            }

            return handled;
        }

        /// <summary>
        /// Only GENERIC group messages are interpreted; other groups return false.
        /// </summary>
        internal bool HandleRxNetv21Msg(NETv21Msg msg)
        {
            bool handled = false;
            bool overflow = false;

            try
            {
                // Replies of any other group return false, which Processor treats as a cue to call
                // this method again for Bootloader-group replies.
                if (msg.Header.Group == (int)NETv21Msg.Group.System)
                {
                    switch ((NETv21Msg.Command)msg.Header.Command)
                    {
                        case NETv21Msg.Command.System_Open:
                            handled = true;
                            if (msg.PayloadSize == 1)
                            {
                                if (((msg.Payload[0] & 0x1) == 0) && !IsOpened)
                                {
                                    IsOpened = true;
                                    if (Opened != null)
                                    {
                                        Opened(this, EventArgs.Empty);
                                    }
                                }
                            }
                            else
                                overflow = true;
                            break;
                        case NETv21Msg.Command.System_Close:
                            handled = true;
                            // As in NETv2, a non-empty CLOSE payload is an overflow and leaves
                            // IsOpened unchanged.
                            if (msg.PayloadSize == 0)
                            {
                                if (IsOpened)
                                {
                                    IsOpened = false;
                                    if (Closed != null)
                                    {
                                        Closed(this, EventArgs.Empty);
                                    }
                                }
                            }
                            else
                                overflow = true;
                            break;
                        case NETv21Msg.Command.System_Id:
                            handled = true;
                            ID.SetFromNetv2Payload(msg.Payload, 0);
                            break;
                        case NETv21Msg.Command.System_Serial:
                            handled = true;
                            Serial.SetFromPayload(msg.Payload, 0);
                            break;
                        case NETv21Msg.Command.System_Who:
                            handled = true;
                            Who.SetFromPayload(msg.Payload, 0);
                            break;
                        case NETv21Msg.Command.System_BootVer:
                            handled = true;
                            // Payloads longer than five bytes are capped before the format is
                            // chosen, so a 7-byte reply is sized as 5, while 3 or 4 bytes pass
                            // unchanged.
                            if (msg.PayloadSize >= 3)
                            {
                                // Size is capped at five bytes before picking the format, and the
                                // model read from the ID chooses the second argument.
                                _blVersion = Version.CreateFromPayload(true, msg.Payload, 0, DeviceModel, false, Version.GetFormatFromSize(Math.Min(msg.PayloadSize, 5), GetBootVersionFormat()));
                            }
                            else
                                overflow = true;
                            break;
                    }
                }
            }
            catch (MsgPayloadSizeException e)
            {
                Log.TraceException(e, "");
                overflow = true;
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            { }
            catch (Exception ex)
            {
                Log.TraceException(ex, "");
            }

            return handled;
        }

        /// <summary>
        /// Models listed here report their boot version with format 1; all others use 2. This
        /// relies on the ID having been received first.
        /// </summary>
        private int GetBootVersionFormat()
        {
            int fmt = 2;
            // The model is looked up from the name held in ID, not from the DeviceModel property
            // that Processor sets.
            switch (WDevice.GetDeviceModelFromName(ID.Model))
            {
                case WDevice.Device.MPR60_IEM:
                case WDevice.Device.MTP60:
                case WDevice.Device.MTP61:
                case WDevice.Device.MTH610:
                case WDevice.Device.BFLx2:
                case WDevice.Device.BFLR2:
                case WDevice.Device.BFLT2:
                case WDevice.Device.MATF:
                case WDevice.Device.PFLx:
                case WDevice.Device.PFLR:
                case WDevice.Device.PFLT:
                case WDevice.Device.LBC61:
                    // Every other model, including an unknown one, keeps the default format 2.
                    fmt = 1;
                    break;
            }
            return fmt;
        }

        /// <summary>
        /// Parses PL replies with the same ID, serial and Who layouts as NETv2; like the NETv2
        /// handler, it only logs payload errors and returns whether the command was recognised.
        /// </summary>
        internal bool HandleRxPlMsg(PLMsg msg)
        {
            bool handled = false;
            bool overflow = false;

            try
            {
                switch (msg.Header.Command)
                {
                    // The payload is neither length-checked nor inspected here, so an OPEN reply
                    // of any size is accepted.
                    case PLMsg.Cmd.OPEN:
                        handled = true;
                        // A PL INFO opens the session whatever its payload, unlike the NETv2
                        // variants, which check bit 0.
                        if (!IsOpened)
                        {
                            IsOpened = true;
                            if (Opened != null)
                            {
                                Opened(this, EventArgs.Empty);
                            }
                        }
                        break;
                    case PLMsg.Cmd.CLOSE:
                        handled = true;
                        if (msg.PayloadSize == 0)
                        {
                            if (IsOpened)
                            {
                                IsOpened = false;
                                if (Closed != null)
                                {
                                    Closed(this, EventArgs.Empty);
                                }
                            }
                        }
                        else
                            overflow = true;
                        break;
                    case PLMsg.Cmd.ID:
                        handled = true;
                        ID.SetFromNetv2Payload(msg.Payload, 0);
                        break;
                    case PLMsg.Cmd.SERIAL:
                        handled = true;
                        Serial.SetFromPayload(msg.Payload, 0);
                        break;
                    case PLMsg.Cmd.WHO:
                        handled = true;
                        Who.SetFromPayload(msg.Payload, 0);
                        break;
                    case PLMsg.Cmd.BOOTVER:
                        handled = true;
                        if (msg.PayloadSize >= 3)
                        {
                            // As with NETv2, the format argument is fixed at 2 and DeviceModel
                            // must already be set for a model-aware parse.
                            _blVersion = Version.CreateFromPayload(true, msg.Payload, 0, DeviceModel, false, Version.GetFormatFromSize(msg.PayloadSize, 2));
                        }
                        else
                            overflow = true;
                        break;
                }
            }
            catch (MsgPayloadSizeException e)
            {
                Log.TraceException(e, "");
                overflow = true;
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            { }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the caller gets only the handled result.
                Log.TraceException(ex, "");
            }

            return handled;
        }

        /// <summary>
        /// Raw memory must hold the serial at offset 0 in the same ten byte layout as a SERIAL
        /// reply.
        /// </summary>
        public void SetSerialFromRawMemoryRead(byte[] data)
        {
            // No null or length check is done here; any validation is left to
            // Serial.SetFromPayload.
            Serial.SetFromPayload(data, 0);
        }
    }
}
