using System;
using Norberio.Common.Data;
using Common = Norberio.Common;
using SeldeVo.DataList;
using Parameter = SeldeVo.DataList.Parameter;
using static Norberio.Physical.CommMgr;
using Norberio.Protocol;
using Norberio.Transport;

namespace SeldeVo
{
    /// <summary>
    /// Base for protocol senders; derived classes build payloads with the helpers below and pick
    /// the byte order once at construction.
    /// </summary>
    public abstract class AppMsgSender
    {
        protected WDevice.Endianness _endianness;
        public Sender Sender { get; private set; }

        /// <summary>
        /// A null sender is accepted; both Send overloads then drop the message silently.
        /// </summary>
        public AppMsgSender(Sender sender, WDevice.Endianness endianness)
        {
            this.Sender = sender;
            _endianness = endianness;
        }

        public void Send(Msg msg)
        {
            if (this.Sender != null)
            {
                this.Sender.Send(msg);
            }

        }

        public void Send(Msg msg, TxPriorityLevel priority)
        {
            if (this.Sender != null)
            {
                this.Sender.Send(msg, priority);
            }
        }

        #region Legacy
        /// <summary>
        /// Read Id command
        /// </summary>
        public virtual void SendCmd_ReadID() { }
        /// <summary>
        /// Send password for device access
        /// </summary>
        public virtual void SendCmd_Open(string psw) { }
        /// <summary>
        /// Close device
        /// </summary>
        public virtual void SendCmd_Close() { }
        /// <summary>
        /// Send request to read the device serial number
        /// </summary>
        public virtual void SendCmd_ReadSerial(TxPriorityLevel priority = TxPriorityLevel.Medium) { }
        /// <summary>
        /// Send request to read the application version
        /// </summary>
        public virtual void SendCmd_ReadAppVer() { }
        /// <summary>
        /// Send echo command
        /// </summary>
        /// <param name="data"></param>
        public virtual void SendCmd_Echo(byte[] data) { }

        /// <summary>
        /// Send a request to read the datalist version
        /// <para>This method must be overridden in the application for specif datalist version</para>
        /// </summary>
        public virtual void SendCmd_DataListReadVer()
        {
            // Throws rather than doing nothing, so a derived class that forgets this override
            // fails loudly on first use.
            throw new NotImplementedException($"{nameof(SendCmd_DataListReadVer)}: this method must be overridden in derived class.");
        }

        /// <summary>
        /// Send a datalist read data request
        /// </summary>
        /// <param name="address">application specific</param>
        public virtual void SendCmd_DataListReadData(uint address) { }
        public virtual void SendCmd_DataListReadData(Parameter parameter) { }
        public virtual void SendCmd_DataListReadData(Brarolio.Core.DataList.Parameter parameter) { }
        
        /// <summary>
        /// Send a datalist write data request
        /// <para>This method must be overridden in the application for specif datalist version</para>
        /// </summary>
        /// <param name="address">application specific</param>
        /// <param name="dataSize">application specific</param>
        /// <param name="value">application specific</param>
        public virtual void SendCmd_DataListWriteData(uint address, int dataSize, string value) 
        {
            throw new NotImplementedException($"{nameof(SendCmd_DataListWriteData)}: this method must be overridden in derived class.");
        }

        /// <summary>
        /// The write and info overloads below all throw until overridden, unlike the read commands
        /// above, which are silent no-ops.
        /// </summary>
        public virtual void SendCmd_DataListWriteData<T>(Common.Data.IParameter<T> parameter) 
        {
            throw new NotImplementedException($"{nameof(SendCmd_DataListWriteData)}: this method must be overridden in derived class.");
        }

        public virtual void SendCmd_WriteParameter<T>(Common.Data.IParameter parameter, T value)
        {
            throw new NotImplementedException($"{nameof(SendCmd_DataListWriteData)}: this method must be overridden in derived class.");
        }

        /// <summary>
        /// Send a datalist write data request
        /// <para>This method must be overridden in the application</para>
        /// <para>The specific datalist version needs to be implemented in the application</para> 
        /// </summary>
        /// <param name="parameter">Parameter type</param>
        /// <param name="value">Text representation of the value</param>
        public virtual void SendCmd_DataListWriteData(Parameter parameter, string value)
        {
            throw new NotImplementedException($"{nameof(SendCmd_DataListReadData)}: this method must be overridden in derived class.");
        }
        public virtual void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, string value)
        {
            throw new NotImplementedException($"{nameof(SendCmd_DataListReadData)}: this method must be overridden in derived class.");
        }

        /// <summary>
        /// Send a datalist write data request
        /// <para>This method must be overridden in the application</para>
        /// <para>The specific datalist version needs to be implemented in the application</para> 
        /// </summary>
        /// <param name="parameter">Parameter type</param>
        /// <param name="value">Numeric data</param>
        public virtual void SendCmd_DataListWriteData(Parameter parameter, double value)
        {
            throw new NotImplementedException($"{nameof(SendCmd_DataListReadData)}: this method must be overridden in derived class.");
        }
        public virtual void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, double value)
        {
            throw new NotImplementedException($"{nameof(SendCmd_DataListReadData)}: this method must be overridden in derived class.");
        }

        /// <summary>
        /// Send a datalist write data request
        /// <para>This method must be overridden in the application</para>
        /// <para>The specific datalist version needs to be implemented in the application</para> 
        /// </summary>
        /// <param name="parameter">Parameter type</param>
        /// <param name="data">Data array</param>
        public virtual void SendCmd_DataListWriteData(Parameter parameter, byte[] data)
        {
            throw new NotImplementedException($"{nameof(SendCmd_DataListReadData)}: this method must be overridden in derived class.");
        }
        public virtual void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, byte[] data)
        {
            throw new NotImplementedException($"{nameof(SendCmd_DataListReadData)}: this method must be overridden in derived class.");
        }

        public virtual void SendCmd_DataListReadInfo(Parameter parameter)
        {
            throw new NotImplementedException($"{nameof(SendCmd_DataListReadInfo)}: this method must be overridden in derived class.");
        }

        public virtual void SendCmd_DataListReadInfo(Brarolio.Core.DataList.Parameter parameter)
        {
            throw new NotImplementedException($"{nameof(SendCmd_DataListReadInfo)}: this method must be overridden in derived class.");
        }

        public virtual void SendCmd_DataListReadInfoRange(Parameter parameter)
        {
            throw new NotImplementedException($"{nameof(SendCmd_DataListReadInfo)}: this method must be overridden in derived class.");
        }

        public virtual void SendCmd_DataListReadInfoRange(Brarolio.Core.DataList.Parameter parameter)
        {
            throw new NotImplementedException($"{nameof(SendCmd_DataListReadInfo)}: this method must be overridden in derived class.");
        }

        #endregion

        #region Helper methods
        /// <summary>
        /// Copies raw bytes as given, with no byte-order swap; use for already ordered data. Caller
        /// must size payload, or Array.Copy throws.
        /// </summary>
        protected void AppendBuffer(byte[] payload, ref int index, byte[] data)
        {
            Array.Copy(data, 0, payload, index, data.Length);
            index += data.Length;
        }

        /// <summary>
        /// Reverses the caller's array in place, so a shared array would come back altered; the
        /// Append helpers pass fresh arrays from BitConverter.
        /// </summary>
        private void AppendBytes(byte[] payload, ref int index, byte[] data)
        {
            // BitConverter yields host order; the swap is applied only when the device order
            // differs, e.g. 0x1234 as 34 12 becomes 12 34.
            if (WDevice.NeedArrayReverse(_endianness))
            {
                Array.Reverse(data, 0, data.Length);
            }
            Array.Copy(data, 0, payload, index, data.Length);
            index += data.Length;
        }

        /// <summary>
        /// Single bytes need no swap, so these write straight into the payload.
        /// </summary>
        protected void AppendBool(byte[] payload, ref int index, bool value)
        {
            payload[index++] = (byte)(value ? 1 : 0);
        }
        protected void AppendInt8(byte[] payload, ref int index, sbyte value)
        {
            payload[index++] = (byte)value;
        }
        protected void AppendUInt8(byte[] payload, ref int index, byte value)
        {
            payload[index++] = value;
        }
        protected void AppendInt16(byte[] payload, ref int index, short value)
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
        protected void AppendFloat(byte[] payload, ref int index, float value)
        {
            AppendBytes(payload, ref index, BitConverter.GetBytes(value));
        }
        /// <summary>
        /// Alias kept so both naming styles produce the same 4-byte encoding.
        /// </summary>
        protected void AppendFloat32(byte[] payload, ref int index, float value)
        {
            AppendFloat(payload, ref index, value);
        }
        protected void AppendFloat64(byte[] payload, ref int index, double value)
        {
            AppendBytes(payload, ref index, BitConverter.GetBytes(value));
        }
        /// <summary>
        /// Alias of AppendFloat64; both write 8 bytes.
        /// </summary>
        protected void AppendDouble(byte[] payload, ref int index, double value)
        {
            AppendFloat64(payload, ref index, value);
        }
        /// <summary>
        /// Writes exactly maxLength bytes, truncating or padding with spaces, e.g. "AB" with 4
        /// gives 41 42 20 20.
        /// </summary>
        protected void AppendString(byte[] payload, ref int index, string str, int maxLength)
        {
            // A null string is treated as empty, so the field is still padded to maxLength.
            str = str ?? string.Empty;
            {
                int i = Math.Min(str.Length, maxLength);
                for (int j = 0; j < i; j++)
                {
                    // Casting a char to byte keeps only its low 8 bits; characters above 0xFF lose
                    // their high byte.
                    payload[index++] = (byte)str[j];
                }

                if (str.Length < maxLength)
                {
                    i = maxLength - str.Length;
                    for (int j = 0; j < i; j++)
                    {
                        payload[index++] = (byte)' ';
                    }
                }
            }
        }
        #endregion

        public WDevice.Endianness Endianess
        {
            get
            {
                return _endianness;
            }
        }
    }
}
