/*
 * Abstract base for a device channel identified by a one-byte address. It keeps the protocol
 * endianness and an assignable message sender, and gives subclasses helpers that raise DataChanged
 * and ErrorResponse.
 */
using System;
using Norberio.Common.Data;
using Brarolio.Core.Data;
using Norberio.Protocol;

namespace SeldeVo
{
    public abstract class Channel : ModelBase, ICommunicationSupport
    {
        /// <summary>
        /// Set once by the constructor; only subclasses can change it.
        /// </summary>
        public byte Address { get; protected set; }

        protected AppMsgSender _sender;

        protected WDevice.Endianness _endianness;
        public event Msg.DataChangedEventHandler DataChanged;
        public event Msg.ErrorEventHandler ErrorResponse;

        public Channel(byte ad, WDevice.Endianness endianness)
        {
            Address = ad;
            _endianness = endianness;
        }

        /// <summary>
        /// Default for subclasses that parse nothing: every message is reported unhandled.
        /// </summary>
        public virtual bool HandleRxMsg(Msg msg)
        {
            return false;
        }

        protected void OnDataChanged(byte cmd, byte subCmd)
        {
            if (DataChanged != null)
            {
                DataChanged(this, new Msg.DataChangedEventArgs(cmd, subCmd));
            }
        }

        protected void OnDataChanged(NETv21Msg.Group group, NETv21Msg.Command command)
        {
            if (DataChanged != null)
            {
                // With no subcommand, 0xff is passed and the NETv21 group is attached to the event
                // arguments.
                DataChanged(this, new Msg.DataChangedEventArgs((byte)command, 0xff) { Group = (byte)group });
            }
        }

        protected void OnDataChanged(NETv21Msg.Group group, NETv21Msg.Command command, byte subCommand)
        {
            if (DataChanged != null)
            {
                DataChanged(this, new Msg.DataChangedEventArgs((byte)command, subCommand) { Group = (byte)group });
            }
        }

        protected void OnErrorResponse(Msg msg, Msg.ParseError parseError, Exception ex)
        {
            if (ErrorResponse != null)
            {
                ErrorResponse(this, new Msg.ErrorMsgEventArgs(msg, parseError, ex));
            }
        }

        public virtual AppMsgSender Sender
        {
            get { return _sender; }
            set { _sender = value; }
        }

        /// <summary>
        /// Always true here; subclasses can override it.
        /// </summary>
        public virtual bool IsPowered { get { return true; } }
    }
}
