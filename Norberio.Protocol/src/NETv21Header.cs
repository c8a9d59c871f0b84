using System;

namespace Norberio.Protocol
{
    /// <summary>
    /// A telegram header 
    /// The header contains all fields that must be present in all kind of commands,
    /// though all fields remain empty in some cases (commands or events).
    /// </summary>
    public class NETv21Header
    {
        /// <summary>
        /// Both enums hold the same value. It is bit 0x40 of the Protocol byte.
        /// </summary>
        internal enum ChecksumBits
        {
            None = 0x00,
            Xor = 0x40
        }

        public enum ChecksumMode
        {
            None = 0x00,
            Xor = 0x40
        }

        /// <summary>
        /// Size takes two bytes, 8 and 9, which makes the header SIZE (10) bytes long.
        /// </summary>
        internal enum Index : int
        {
            Checksum = 0,
            Protocol = 1,
            Source = 2,
            Destination = 3,
            Token = 4,
            Status = 5,
            Group = 6,
            Command = 7,
            Size = 8,
        }

        /// <summary>
        /// The top two bits of Status give the message kind, and the lower six bits
        /// (RESP_CODE_MASK) hold the response code. For example, 0x45 is CmdAck with code 0x05.
        /// </summary>
        internal enum StatusFlags
        {
            Cmd = 0x00,
            CmdAck = 0x40,
            Evt = 0x80,
            EvtAck = 0xC0
        }

        internal const Int32 RESP_CODE_MASK = 0x3F;

        #region Attributes

        /// <summary>
        /// Xor checksum.
        /// </summary>
        public byte Checksum { get; internal set; }

        /// <summary>
        /// Protocol version and checksum type.
        /// </summary>
        public byte Protocol { internal set; get; }

        /// <summary>
        /// Sources device address.
        /// </summary>
        public byte Source { internal set; get; }

        /// <summary>
        /// Destinaton device address.
        /// </summary>
        public byte Destination { internal set; get; }

        /// <summary>
        ///  Message identification token, increments every sent command.
        /// </summary>
        public byte Token { internal set; get; }

        /// <summary>
        /// Message status.
        /// </summary>
        public byte Status { internal set; get; }

        /// <summary>
        /// Group that must be addressed if broadcast.
        /// </summary>
        public byte Group { internal set; get; }

        /// <summary>
        /// Command code.
        /// </summary>
        public byte Command { internal set; get; }

        /// <summary>
        /// Size of telegram.
        /// </summary>
        public UInt16 Size { internal set; get; }

        #endregion

        /// <summary>
        /// Constructor, initializes all header bytes to zero.
        /// </summary>
        public NETv21Header() { }

        /// <summary>
        /// Constructor, all datum required to identify an MOD 2.0
        /// </summary>
        /// <param name="data">Byte array of SIZE bytes, with all fields filled.</param>
        public NETv21Header(Byte[] data)
        {
            // data must hold at least SIZE bytes from index 0, or the reads throw.
            Checksum = data[(int)Index.Checksum];
            Protocol = data[(int)Index.Protocol];
            Source = data[(int)Index.Source];
            Destination = data[(int)Index.Destination];
            Token = data[(int)Index.Token];
            Status = data[(int)Index.Status];
            Group = data[(int)Index.Group];
            Command = data[(int)Index.Command];
            // BitConverter uses the machine's byte order. On little-endian hosts, bytes 0x34 0x12
            // give 0x1234, and GetBytes writes them back in the same order.
            Size = BitConverter.ToUInt16(data, (int)Index.Size);
        }

        /// <summary>
        /// Size of header in bytes.
        /// </summary>
        public const Int32 SIZE = 10;

        /// <summary>
        /// Gets the ChecksumType from the Protocol field.
        /// </summary>
        public ChecksumMode ChecksumType
        {
            get
            {
                // Only bit 0x40 is tested. Any other bits in Protocol do not affect the checksum
                // mode.
                return (Protocol & 0x40) == 0x40 ?
                    ChecksumMode.Xor : ChecksumMode.None;
            }
        }

        /// <summary>
        /// Transforms header in binary data to be sent over telegram.
        /// </summary>
        /// <returns>Byte array, with size corresponds to telegram.</returns>
        public Byte[] GetBytes()
        {
            Byte[] data = new Byte[NETv21Header.SIZE];

            // The stored Checksum is copied as it is. Nothing here computes it.
            data[(int)Index.Checksum] = this.Checksum;
            data[(int)Index.Protocol] = this.Protocol;
            data[(int)Index.Source] = this.Source;
            data[(int)Index.Destination] = this.Destination;
            data[(int)Index.Token] = this.Token;
            data[(int)Index.Status] = this.Status;
            data[(int)Index.Group] = this.Group;
            data[(int)Index.Command] = this.Command;
            Array.Copy(BitConverter.GetBytes(this.Size), 0,
                data, (int)Index.Size, 2);

            return data;
        }
    }
}
