using System;
using System.Linq;
using System.Text;

namespace Brarolio.Core.Communication.Protocol.Netv21
{
    /// <summary>
    /// Network Transport Layer header.
    /// </summary>
    public class Header
    {
        /// <summary>
        /// Protocol checksum type
        /// </summary>
        public enum ChecksumMode
        {
            /// <summary>
            /// Matches the 0x40 bit of the Protocol byte that ChecksumType tests.
            /// </summary>
            None = 0x00,
            Xor = 0x40
        }

        /// <summary>
        /// Header fields indexes.
        /// </summary>
        internal enum Index
        {
            Checksum = 0,
            Protocol,
            Source,
            Destination,
            Token,
            Status,
            Group,
            Command,
            Size,
        }

        internal enum ChecksumBits
        {
            None = 0x00,
            Xor = 0x40
        }

        /// <summary>
        /// The top two bits of Status select the message kind; the low six bits hold the response
        /// code.
        /// </summary>
        internal enum StatusFlags
        {
            Cmd = 0x00,
            CmdAck = 0x40,
            Evt = 0x80,
            EvtAck = 0xC0
        }

        /// <summary>
        /// Status response code mask.
        /// </summary>
        internal const int RESP_CODE_MASK = 0x3F;

        /// <summary>
        /// Header fields.
        /// </summary>
        public byte     Checksum     { get; internal set; }
        public byte     Protocol     { get; internal set; }
        public byte     Source       { get; internal set; }
        public byte     Destination  { get; internal set; }
        public byte     Token        { get; internal set; }
        public byte     Status       { get; internal set; }
        public Group    Group        { get; internal set; }
        public Command  Command      { get; internal set; }
        public ushort   Size         { get; internal set; }

        /// <summary>
        /// New header constructor.
        /// </summary>
        public Header()
        {
            
        }

        /// <summary>
        /// Constructor for received messages.
        /// </summary>
        /// <param name="data"></param>
        public Header(byte[] data)
        {
            this.Checksum       = data[0];
            this.Protocol       = data[1];
            this.Source         = data[2];
            this.Destination    = data[3];
            this.Token          = data[4];
            this.Status         = data[5];
            this.Group          = (Group)data[6];
            this.Command        = (Command)data[7];
            // Size is two bytes at offset 8 in the machine's byte order, which BitConverter uses;
            // on a little-endian PC 0x10,0x00 reads as 16.
            this.Size           = BitConverter.ToUInt16(data, (int)Index.Size);
        }

        /// <summary>
        /// Gets selected checksum type from message header.
        /// </summary>
        public ChecksumMode ChecksumType
        {
            get
            {
                // Only the 0x40 bit of Protocol selects XOR, and other bits are ignored.
                if ((this.Protocol & (byte)ChecksumBits.Xor) == (byte)ChecksumBits.Xor)
                    return ChecksumMode.Xor;
                else
                    return ChecksumMode.None;
            }
        }

        /// <summary>
        /// Gets bytes array from header members.
        /// </summary>
        /// <returns>All header fields and size inw one array.</returns>
        public byte[] GetBytes()
        {
            byte[] data = new byte[SIZE];

            data[0] = this.Checksum;
            data[1] = this.Protocol;
            data[2] = this.Source;
            data[3] = this.Destination;
            data[4] = this.Token;
            data[5] = this.Status;
            data[6] = (byte)this.Group;
            data[7] = (byte)this.Command;

            // Writes Size at offsets 8 and 9 in the same byte order the receiving constructor
            // reads.
            Array.Copy(System.BitConverter.GetBytes(this.Size), 0, data, (int)Index.Size, 2);

            return data;
        }

        /// <summary>
        /// Length in bytes of network header.
        /// </summary>
        public const int SIZE = 10;
    }
}
