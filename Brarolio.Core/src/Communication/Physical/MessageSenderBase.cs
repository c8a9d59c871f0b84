/*
 * Base for message builders that write values into a byte array supplied by the caller, at a
 * running index and in a configurable byte order. Each Append helper writes at payload[index] and
 * advances index by the bytes written, so calls can be chained to lay out a payload field by
 * field. The array must already be large enough for every field. Sending does nothing of its own
 * beyond forwarding to MessageSender.
 */
using System;
using Brarolio.Core.Communication.Protocol;
using Brarolio.Core.Data;
using Brarolio.Core.Diagnostic;
using Brarolio.Core.Log;

namespace Brarolio.Core.Communication.Physical
{
    public abstract class MessageSenderBase : IMessageSender
    {
        /// <summary>
        /// Target of SendMessage and SendMessageNoQueue; it must be set before either is called.
        /// </summary>
        public IMessageSender MessageSender { get; set; }

        /// <summary>
        /// Byte order for multi-byte values; Message.NeedArrayReverse uses it to decide whether
        /// BitConverter's machine-order bytes are reversed.
        /// </summary>
        public Endianness Endianness { get; set; }

        public int MessageTimeout { set; get; }

        #region append data
        /// <summary>
        /// Copies all of data into payload at index; if payload lacks room, Array.Copy throws an
        /// ArgumentException and index is left unchanged.
        /// </summary>
        protected void AppendBuffer(byte[] payload, ref int index, byte[] data)
        {
            DebugAssert.Assert(data != null && data.Length > 0, "");

            Array.Copy(data, 0, payload, index, data.Length);

            index += data.Length;
        }

        /// <summary>
        /// Writes a single byte: 1 for true, 0 for false.
        /// </summary>
        protected void AppendBool(byte[] payload, ref int index, bool value)
        {
            payload[index++] = (byte)(value == true ? 1 : 0);
        }

        /// <summary>
        /// Keeps the two's-complement bit pattern, so -1 is written as 0xFF.
        /// </summary>
        protected void AppendInt8(byte[] payload, ref int index, sbyte value)
        {
            payload[index++] = (byte)value;
        }

        protected void AppendUInt8(byte[] payload, ref int index, byte value)
        {
            payload[index++] = value;
        }

        /// <summary>
        /// BitConverter yields bytes in the machine's order, and they are reversed when the
        /// configured Endianness differs. Example: 0x1234 on a little-endian machine gives 34 12,
        /// and if reversal is needed the payload gets 12 34; index advances by 2.
        /// </summary>
        protected void AppendInt16(byte[] payload, ref int index, Int16 value)
        {
            byte[] valueBytes = BitConverter.GetBytes(value);

            if (Message.NeedArrayReverse(Endianness))
            {
                Array.Reverse(valueBytes, 0, valueBytes.Length);
            }

            Array.Copy(valueBytes, 0, payload, index, valueBytes.Length);

            index += valueBytes.Length;
        }

        protected void AppendUInt16(byte[] payload, ref int index, UInt16 value)
        {
            byte[] valueBytes = BitConverter.GetBytes(value);

            if (Message.NeedArrayReverse(Endianness))
            {
                Array.Reverse(valueBytes, 0, valueBytes.Length);
            }

            Array.Copy(valueBytes, 0, payload, index, valueBytes.Length);

            index += valueBytes.Length;
        }

        /// <summary>
        /// Same rule with four bytes; index advances by 4.
        /// </summary>
        protected void AppendInt32(byte[] payload, ref int index, Int32 value)
        {
            byte[] valueBytes = BitConverter.GetBytes(value);

            if (Message.NeedArrayReverse(Endianness))
            {
                Array.Reverse(valueBytes, 0, valueBytes.Length);
            }

            Array.Copy(valueBytes, 0, payload, index, valueBytes.Length);

            index += valueBytes.Length;
        }

        protected void AppendUInt32(byte[] payload, ref int index, UInt32 value)
        {
            byte[] valueBytes = BitConverter.GetBytes(value);

            if (Message.NeedArrayReverse(Endianness))
            {
                Array.Reverse(valueBytes, 0, valueBytes.Length);
            }

            Array.Copy(valueBytes, 0, payload, index, valueBytes.Length);

            index += valueBytes.Length;
        }

        /// <summary>
        /// Same rule with eight bytes; index advances by 8.
        /// </summary>
        protected void AppendInt64(byte[] payload, ref int index, Int64 value)
        {
            byte[] valueBytes = BitConverter.GetBytes(value);

            if (Message.NeedArrayReverse(Endianness))
            {
                Array.Reverse(valueBytes, 0, valueBytes.Length);
            }

            Array.Copy(valueBytes, 0, payload, index, valueBytes.Length);

            index += valueBytes.Length;
        }

        protected void AppendUInt64(byte[] payload, ref int index, UInt64 value)
        {
            byte[] valueBytes = BitConverter.GetBytes(value);

            if (Message.NeedArrayReverse(Endianness))
            {
                Array.Reverse(valueBytes, 0, valueBytes.Length);
            }

            Array.Copy(valueBytes, 0, payload, index, valueBytes.Length);

            index += valueBytes.Length;
        }

        /// <summary>
        /// Writes the four bytes of the IEEE 754 single-precision value, reversed under the same
        /// rule.
        /// </summary>
        protected void AppendFloat32(byte[] payload, ref int index, float value)
        {
            byte[] valueBytes = BitConverter.GetBytes(value);

            if (Message.NeedArrayReverse(Endianness))
            {
                Array.Reverse(valueBytes, 0, valueBytes.Length);
            }

            Array.Copy(valueBytes, 0, payload, index, valueBytes.Length);

            index += valueBytes.Length;
        }

        /// <summary>
        /// Writes the eight bytes of the IEEE 754 double-precision value, reversed under the same
        /// rule.
        /// </summary>
        protected void AppendFloat64(byte[] payload, ref int index, double value)
        {
            byte[] valueBytes = BitConverter.GetBytes(value);

            if (Message.NeedArrayReverse(Endianness))
            {
                Array.Reverse(valueBytes, 0, valueBytes.Length);
            }

            Array.Copy(valueBytes, 0, payload, index, valueBytes.Length);

            index += valueBytes.Length;
        }

        /// <summary>
        /// Writes a fixed-width field of exactly maxLength bytes: longer strings are cut and
        /// shorter ones padded with 0x20. Example with maxLength 5: "AB" gives 41 42 20 20 20 and
        /// "ABCDEFG" gives 41 42 43 44 45, with index advancing by 5 either way. A maxLength of
        /// zero or less writes nothing.
        /// </summary>
        protected void AppendString(byte[] payload, ref int index, string str, int maxLength)
        {
            // A null or empty string is written as maxLength spaces, like any padded string.
            str = str ?? string.Empty;
            if (maxLength > 0)
            {
                int stringLength = Math.Min(str.Length, maxLength);
                for (int i = 0; i < stringLength; i++)
                {
                    // Each character keeps only its low 8 bits, so characters above 0xFF are not
                    // written faithfully.
                    payload[index++] = (byte)str[i];
                }

                // fill missing bytes with 0x20
                if (str.Length < maxLength)
                {
                    stringLength = maxLength - str.Length;
                    for (int i = 0; i < stringLength; i++)
                    {
                        payload[index++] = 0x20;
                    }
                }
            }
        }
        #endregion

        #region Transmit methods
        /// <summary>
        /// Send the message to MessageSender. 
        /// </summary>
        /// <param name="message"></param>
        /// <param name="level"> Tx queue priority. default to medium.</param>
        public void SendMessage(Message message, TxPriorityLevel level = TxPriorityLevel.Medium)
        {
            MessageSender.SendMessage(message, level);
        }

        /// <summary>
        /// Send the message to MessageSender without queueing it. 
        /// e.g. RxRequired = false.
        /// </summary>
        /// <param name="message"></param>
        public void SendMessageNoQueue(Message message)
        {
            MessageSender.SendMessageNoQueue(message);
        }
        #endregion
    }
}
