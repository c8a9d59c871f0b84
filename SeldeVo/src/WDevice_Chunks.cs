/*
 * Holds the byte-level helpers that device data models use to decode fields from a received
 * payload and encode fields into an outgoing one. It also keeps a firmware version range saying
 * which firmware a model applies to. Extract methods read at a ref index and advance it by the
 * bytes consumed, and Append methods write at a ref index and advance it by the bytes written.
 * Multi-byte values are byte-swapped when WDevice.NeedArrayReverse reports so for the instance's
 * endianness. Chunks are described by a two-byte id and size header.
 */
using System;
using Norberio.Common;
using Norberio.Common.Data;
using Brarolio.Core.Data;
using static Norberio.Protocol.MsgData;
using Norberio.Protocol;

namespace SeldeVo
{
    /// <summary>
    /// Holds the id and size of one chunk as read by DeviceData.ExtractChunkHeader; both are fixed
    /// after construction.
    /// </summary>
    public class ChunkHeader
    {
        public ChunkHeader(byte id, byte size)
        {
            Id = id;
            Size = size;
        }

        public byte Id { get; private set; }
        public byte Size { get; private set; }
    }

    public abstract class DeviceData : ModelBase
    {
        public Version SupportedFrom { get; private set; }
        public Version SupportedUntil { get; private set; }

        protected WDevice.Endianness _endianness;

        public DeviceData(WDevice.Endianness endianness) : base()
        {
            _endianness = endianness;
        }

        /// <summary>
        /// A null bound means no limit on that side, and calling again replaces both bounds.
        /// </summary>
        public void AddSupportedFw(Version supportedFrom = null, Version supportedUntil = null)
        {
            SupportedFrom = supportedFrom;
            SupportedUntil = supportedUntil;
        }

        #region Extraction as device info:
        protected Boolean ExtractBool(byte[] data, ref int index)
        {
            // Any non-zero byte counts as true.
            return data[index++] != 0;
        }
        protected Byte ExtractUInt8(byte[] data, ref int index)
        {
            return data[index++];
        }
        protected SByte ExtractInt8(byte[] data, ref int index)
        {
            return (SByte)(data[index++]);
        }
        protected UInt16 ExtractUInt16(byte[] data, ref int index)
        {
            // The swap is done in place in data, so the caller's buffer holds the swapped order
            // afterwards. For example, bytes 01 02 swapped to 02 01 are read by BitConverter on a
            // little-endian host as 0x0102, which is 258.
            if (WDevice.NeedArrayReverse(_endianness))
                Array.Reverse(data, index, 2);
            UInt16 value = BitConverter.ToUInt16(data, index);
            index += 2;
            return value;
        }
        protected Int16 ExtractInt16(byte[] data, ref int index)
        {
            if (WDevice.NeedArrayReverse(_endianness))
                Array.Reverse(data, index, 2);
            Int16 value = BitConverter.ToInt16(data, index);
            index += 2;
            return value;
        }
        protected UInt32 ExtractUInt32(byte[] data, ref int index)
        {
            if (WDevice.NeedArrayReverse(_endianness))
                Array.Reverse(data, index, 4);
            UInt32 value = BitConverter.ToUInt32(data, index);
            index += 4;
            return value;
        }
        protected Int32 ExtractInt32(byte[] data, ref int index)
        {
            if (WDevice.NeedArrayReverse(_endianness))
                Array.Reverse(data, index, 4);
            Int32 value = BitConverter.ToInt32(data, index);
            index += 4;
            return value;
        }
        protected Single ExtractFloat(byte[] data, ref int index)
        {
            if (WDevice.NeedArrayReverse(_endianness))
                Array.Reverse(data, index, 4);
            Single value = BitConverter.ToSingle(data, index);
            index += 4;
            return value;
        }
        /// <summary>
        /// Each byte becomes the char with the same code. Reading stops at a NUL, after size bytes
        /// or at the end of the array, and trailing whitespace is trimmed. The index moves past the
        /// characters read but not past the NUL. With size 8 and bytes 'A','B',0, the result is
        /// "AB" and index grows by 2, while "AB" padded with six spaces gives "AB" and index grows
        /// by 8.
        /// </summary>
        protected string ExtractString(byte[] data, ref int index, int size)
        {
            string str_val = "";
            char c;
            int i;
            for (i = 0; i < size; i++)
            {
                try { 
                    c = (Char)data[index + i];
                    if (c == '\0')
                        break;
                    str_val += c;
                }
                catch
                {
                    break;
                }
            }
            str_val = str_val.TrimEnd();
            index += i;
            return str_val;
        }
        #endregion
        /// <summary>
        /// Both bounds are inclusive and a null bound is open. For a range from 1.2 with no upper
        /// bound, firmware 1.5 is supported and 1.1 is not.
        /// </summary>
        public bool IsSupportedByFw(Version fwVersion)
        {
            bool supported = true;
            if (SupportedFrom != null)
                supported = fwVersion >= SupportedFrom;
            if (this.SupportedUntil != null && supported)
                supported = fwVersion <= this.SupportedUntil;
            return supported;
        }
        /// <summary>
        /// Returns null on null data, or when fewer than two bytes are left, without moving index.
        /// Once the two header bytes are read, index has advanced by 2 even if the header is then
        /// rejected because fewer than size bytes follow. With a 5-byte array, index 0 and size 4,
        /// only 3 bytes remain, so null is returned with index at 2.
        /// </summary>
        protected static ChunkHeader ExtractChunkHeader(byte[] data, ref int index)
        {
            if (data == null)
                return null;
            if (data.Length < index + 2 /*sizeof(chunk)*/)
                return null;

            byte id = data[index++];
            byte size = data[index++];
            if (data.Length - index >= size)
                return new ChunkHeader(id, size);
            return null;
        }
        #region Append into device info:
        /// <summary>
        /// Copies the raw bytes with no endianness swap.
        /// </summary>
        protected void AppendBuffer(byte[] payload, ref int index, byte[] data)
        {
            Array.Copy(data, 0, payload, index, data.Length);
            index += data.Length;
        }
        private void AppendBytes(byte[] payload, ref int index, byte[] data)
        {
            // The array comes fresh from BitConverter.GetBytes, so reversing it in place touches
            // no caller data.
            if (WDevice.NeedArrayReverse(_endianness))
                Array.Reverse(data, 0, data.Length);
            Array.Copy(data, 0, payload, index, data.Length);
            index += data.Length;
        }
        protected void AppendBool(byte[] payload, ref int index, bool value)
        {
            payload[index++] = (Byte)(value ? 1 : 0);
        }
        protected void AppendInt8(byte[] payload, ref int index, SByte value)
        {
            payload[index++] = (Byte)value;
        }
        protected void AppendUInt8(byte[] payload, ref int index, Byte value)
        {
            payload[index++] = value;
        }
        protected void AppendInt16(byte[] payload, ref int index, Int16 value)
        {
            AppendBytes(payload, ref index, BitConverter.GetBytes(value));
        }
        protected void AppendUInt16(byte[] payload, ref int index, UInt16 value)
        {
            AppendBytes(payload, ref index, BitConverter.GetBytes(value));
        }
        protected void AppendInt32(byte[] payload, ref int index, Int32 value)
        {
            AppendBytes(payload, ref index, BitConverter.GetBytes(value));
        }
        protected void AppendUInt32(byte[] payload, ref int index, UInt32 value)
        {
            AppendBytes(payload, ref index, BitConverter.GetBytes(value));
        }
        protected void AppendInt64(byte[] payload, ref int index, Int64 value)
        {
            AppendBytes(payload, ref index, BitConverter.GetBytes(value));
        }
        protected void AppendUInt64(byte[] payload, ref int index, UInt64 value)
        {
            AppendBytes(payload, ref index, BitConverter.GetBytes(value));
        }
        protected void AppendFloat(byte[] payload, ref int index, Single value)
        {
            AppendBytes(payload, ref index, BitConverter.GetBytes(value));
        }
        protected void AppendFloat32(byte[] payload, ref int index, Single value)
        {
            AppendFloat(payload, ref index, value);
        }
        protected void AppendFloat64(byte[] payload, ref int index, Double value)
        {
            AppendBytes(payload, ref index, BitConverter.GetBytes(value));
        }
        /// <summary>
        /// The field always takes maxLength bytes, plus one NUL when addStringTerminator is set.
        /// Longer strings are cut, and shorter or null ones are space-padded, so "AB" with
        /// maxLength 5 writes 'A','B' and three spaces. Each char is cast to a byte, dropping any
        /// high bits, and payload must have room for the whole field.
        /// </summary>
        protected void AppendString(byte[] payload, ref int index, string str, int maxLength, bool addStringTerminator = false)
        {
            if (!String.IsNullOrEmpty(str))
            {
                int trgLength = Math.Min(str.Length, maxLength);
                for (int i = 0; i < trgLength; i++)
                    payload[index++] = (Byte)str[i];
                if (str.Length < maxLength)
                {
                    int paddLen = maxLength - str.Length;
                    for (int i = 0; i < paddLen; i++)
                        payload[index++] = (Byte)' ';
                }
            }
            else
            {
                for (int i = 0; i < maxLength; i++)
                    payload[index++] = (Byte)' ';
            }
            if (addStringTerminator)
                payload[index++] = (Byte)'\0';
        }
        #endregion
    }
}
