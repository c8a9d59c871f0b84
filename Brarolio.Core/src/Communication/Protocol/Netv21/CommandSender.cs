/*
 * Builds Netv21 messages for system commands (open, close, identity queries, echo, ping) and for
 * data list commands (parameter reads, writes, info and notify), and hands each one to the
 * inherited SendMessage at medium priority. Each data list payload for a parameter starts with the
 * parameter's 4-byte address written by AppendUInt32, followed by any value bytes. System and
 * notify commands go to Address, while parameter commands go to the parameter's
 * ProtocolDestionationAddress. Open, close and data list commands use the shared MessageTimeout;
 * the query, echo and ping commands take their own timeout and attempt count.
 */
using Brarolio.Core.Communication.Physical;
using Brarolio.Core.Communication.Protocol.Netv21;
using Brarolio.Core.DataList;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Brarolio.Core.Communication.Protocol.Netv21
{
    /// <summary>
    /// Sends system and data list commands in the Netv21 protocol to the device at Address.
    /// </summary>
    public class CommandSender : MessageSenderBase, IDataListCommandSender, IDataListDevice
    {
        /// <summary>
        /// Destination for system and notify commands only; the parameter commands ignore it and
        /// use each parameter's ProtocolDestionationAddress instead.
        /// </summary>
        public byte Address { get; set; }


        /// <summary>
        /// Reads and writes the inherited MessageTimeout, so a change here applies to every later
        /// open, close and data list command but not to the query, echo and ping commands, which
        /// receive their timeout as an argument.
        /// </summary>
        public int CommunicationTimeout
        {
            get { return this.MessageTimeout; }
            set { this.MessageTimeout = value; }
        }

        /// <summary>
        /// Only this class can set it, and nothing here sets it after the constructor, so it stays
        /// true.
        /// </summary>
        public bool IsOpenRequired { get; private set; }

        /// <summary>
        /// After base construction the sender targets address 0 and reports that an open is
        /// required.
        /// </summary>
        public CommandSender()
            : base()
        {
            // Open SCP commuincation
            this.IsOpenRequired = true;

            Address = 0;
        }

        public void SendCmd_Open(string password = "")
        {
            byte[] data = null;

            // Without a password the open command carries no payload.
            if (!String.IsNullOrEmpty(password))
            {
                //Fill packet data with password chars
                data = new byte[password.Length];
                // The buffer is exactly password.Length long and filling starts at index 0, so
                // "abc" gives a 3-byte payload with no spare room.
                int index = 0;
                AppendString(data, ref index, password, password.Length);
            }

            // Unlike the query commands, no attempt count is passed here, and the timeout always
            // comes from MessageTimeout.
            SendMessage(Netv21Message.Create(Group.System, Command.System_Open, this.Address, data, MessageTimeout), TxPriorityLevel.Medium);
        }
        public void SendCmd_Close()
        {
            // Close has no payload, so it takes no password.
            SendMessage(Netv21Message.Create(Group.System, Command.System_Close, this.Address, null, MessageTimeout), TxPriorityLevel.Medium);
        }

        public void SendCmd_ReadId(int timeout = 500, int attempts = 3)
        {
            // The timeout and attempt count are passed straight into the message; with the
            // defaults, each call uses 500 and 3.
            SendMessage(Netv21Message.Create(Group.System, Command.System_Id, this.Address, null, timeout, attempts), TxPriorityLevel.Medium);
        }

        public void SendCmd_ReadSerial(int timeout = 500, int attempts = 3)
        {
            // Same pattern as the ID query, with a different command and no payload.
            SendMessage(Netv21Message.Create(Group.System, Command.System_Serial, this.Address, null, timeout, attempts), TxPriorityLevel.Medium);
        }

        public void SendCmd_ReadAppVer(int timeout = 500, int attempts = 3)
        {
            // Same pattern as the ID query, with a different command and no payload.
            SendMessage(Netv21Message.Create(Group.System, Command.System_AppVer, this.Address, null, timeout, attempts), TxPriorityLevel.Medium);
        }

        public void SendCmd_ReadWho(int timeout = 500, int attempts = 3)
        {
            // The same command value is reused with the DataList group by the notify commands
            // further down.
            SendMessage(Netv21Message.Create(Group.System, Command.System_Who, this.Address, null, timeout, attempts), TxPriorityLevel.Medium);
        }

        public void SendCmd_Echo(byte[] data, int timeout = 500, int attempts = 3)
        {
            // The caller's bytes become the payload as given, with no address prefix.
            SendMessage(Netv21Message.Create(Group.System, Command.System_Echo, this.Address, data, timeout, attempts), TxPriorityLevel.Medium);
        }

        public void SendCmd_Ping(int timeout = 500, int attempts = 3)
        {
            // Ping sends no payload; only the timeout and attempt count vary.
            SendMessage(Netv21Message.Create(Group.System, Command.System_Ping, this.Address, null, timeout, attempts), TxPriorityLevel.Medium);
        }

        #region IDataListCommandSender
        public void SendCmd_DataListReadVer()
        {
            // Uses the DataList group with the Command.System_Open value, no payload, and
            // this.Address rather than a parameter destination.
            SendMessage(Netv21Message.Create(Group.DataList, Command.System_Open, this.Address, null, this.MessageTimeout), TxPriorityLevel.Medium);
        }

        public void SendCmd_DataListReadData(Parameter parameter)
        {
            // The payload starts with the parameter address; Marshal.SizeOf of a uint gives 4
            // bytes.
            byte[] data = new byte[Marshal.SizeOf(parameter.Address)];
            int index = 0;
            // After this call, index points just past the address, where write commands place
            // their value.
            AppendUInt32(data, ref index, parameter.Address);

            // Data reads, all three data writes and both info reads share this group and command
            // value and differ only in payload length and content.
            SendMessage(Netv21Message.Create(Group.DataList, Command.System_Close, parameter.ProtocolDestionationAddress, data, this.MessageTimeout), TxPriorityLevel.Medium);
        }

        public void SendCmd_DataListWriteData(Parameter parameter, string value)
        {
            int index = 0;
            // The buffer is sized by PayloadDataSize; a longer ASCII string is truncated in
            // the copy below, and a shorter one leaves zero padding.
            byte[] data = new byte[Marshal.SizeOf(parameter.Address) + parameter.PayloadDataSize];
            AppendUInt32(data, ref index, parameter.Address);

            // Characters outside ASCII are encoded as '?'.
            byte[] stringData = Encoding.ASCII.GetBytes(value);
            // Example: with PayloadDataSize 8, "hello" fills bytes 4 to 8 and leaves three zero
            // bytes, while a 10-character string has only its first 8 bytes copied.
            Array.Copy(stringData, 0, data, index, Math.Min(stringData.Length, data.Length - index));

            SendMessage(Netv21Message.Create(Group.DataList, Command.System_Close, parameter.ProtocolDestionationAddress, data, this.MessageTimeout), TxPriorityLevel.Medium);
        }

        public void SendCmd_DataListWriteData(Parameter parameter, double value)
        {
            int index = 0;
            // The value area is PayloadDataSize bytes long, independent of the width the switch
            // below writes.
            byte[] data = new byte[Marshal.SizeOf(parameter.Address) + parameter.PayloadDataSize];
            AppendUInt32(data, ref index, parameter.Address);


            // The value is written right after the 4-byte address with the width of the
            // parameter's data type; types not listed leave zero bytes.
            switch (parameter.DataType)
            {
                case DataType.Bool:
                    {
                        // The parameter is cast to NumericParameter, so a parameter object of
                        // another class with a numeric DataType throws InvalidCastException here.
                        data[index] = (byte)((NumericParameter)parameter).GetProtocolValue(value);
                    }
                    break;

                case DataType.UInt8:
                    {
                        // Single-byte types are stored directly at index without advancing it,
                        // which is harmless because nothing is written after the value.
                        data[index] = (byte)((NumericParameter)parameter).GetProtocolValue(value);
                    }
                    break;

                case DataType.Int8:
                    {
                        // GetProtocolValue turns the caller's value into the number sent, and the
                        // cast narrows it to the field width.
                        AppendInt8(data, ref index, (sbyte)((NumericParameter)parameter).GetProtocolValue(value));
                    }
                    break;

                case DataType.Int16:
                    {
                        AppendInt16(data, ref index, (Int16)((NumericParameter)parameter).GetProtocolValue(value));
                    }
                    break;

                case DataType.UInt16:
                    {
                        AppendUInt16(data, ref index, (UInt16)((NumericParameter)parameter).GetProtocolValue(value));
                    }
                    break;

                case DataType.Int32:
                    {
                        AppendInt32(data, ref index, (int)((NumericParameter)parameter).GetProtocolValue(value));
                    }
                    break;

                case DataType.UInt32:
                    {
                        AppendUInt32(data, ref index, (uint)((NumericParameter)parameter).GetProtocolValue(value));
                    }
                    break;

                case DataType.Int64:
                    {
                        AppendInt64(data, ref index, (Int64)((NumericParameter)parameter).GetProtocolValue(value));
                    }
                    break;

                case DataType.UInt64:
                    {
                        AppendUInt64(data, ref index, (UInt64)((NumericParameter)parameter).GetProtocolValue(value));
                    }
                    break;

                case DataType.Float32:
                    {
                        AppendFloat32(data, ref index, (float)((NumericParameter)parameter).GetProtocolValue(value));
                    }
                    break;

                case DataType.Float64:
                    {
                        AppendFloat64(data, ref index, (double)((NumericParameter)parameter).GetProtocolValue(value));
                    }
                    break;

                case DataType.Enum:
                    {
                        // Enums are written with their declared storage width; any other width
                        // leaves the value bytes zero.
                        switch (((EnumParameter)parameter).Enum.DataSize)
                        {
                            case DataType.UInt8:
                                {
                                    // The value is converted through a NumericParameter cast even
                                    // though the width came from an EnumParameter cast, so this
                                    // branch works only if the parameter is both.
                                    data[index] = (byte)((NumericParameter)parameter).GetProtocolValue(value);
                                }
                                break;

                            case DataType.Int8:
                                {
                                    AppendInt8(data, ref index, (sbyte)((NumericParameter)parameter).GetProtocolValue(value));
                                }
                                break;

                            case DataType.Int16:
                                {
                                    AppendInt16(data, ref index, (Int16)((NumericParameter)parameter).GetProtocolValue(value));
                                }
                                break;

                            case DataType.UInt16:
                                {
                                    AppendUInt16(data, ref index, (UInt16)((NumericParameter)parameter).GetProtocolValue(value));
                                }
                                break;

                            case DataType.Int32:
                                {
                                    AppendInt32(data, ref index, (int)((NumericParameter)parameter).GetProtocolValue(value));
                                }
                                break;

                            case DataType.UInt32:
                                {
                                    AppendUInt32(data, ref index, (uint)((NumericParameter)parameter).GetProtocolValue(value));
                                }
                                break;
                        }
                    }
                    break;
            }

            // Sent with the same group, command and destination as the string and raw-byte writes.
            SendMessage(Netv21Message.Create(Group.DataList, Command.System_Close, parameter.ProtocolDestionationAddress, data, this.MessageTimeout), TxPriorityLevel.Medium);
        }

        public void SendCmd_DataListWriteData(Parameter parameter, byte[] data)
        {
            int index = 0;
            // The raw bytes go after the address unchanged, so the payload is 4 plus data.Length
            // bytes.
            byte[] processedData = new byte[Marshal.SizeOf(parameter.Address) + data.Length];
            AppendUInt32(processedData, ref index, parameter.Address);
            // No conversion or length check against PayloadDataSize happens; the caller's bytes
            // are sent as they are.
            Array.Copy(data, 0, processedData, index, data.Length);
            SendMessage(Netv21Message.Create(Group.DataList, Command.System_Close, parameter.ProtocolDestionationAddress, processedData, this.MessageTimeout), TxPriorityLevel.Medium);
        }

        public void SendCmd_DataListReadInfo(Parameter parameter)
        {
            int index = 0;
            // The payload is only the 4-byte address, the same layout as SendCmd_DataListReadData.
            byte[] data = new byte[Marshal.SizeOf(parameter.Address)];
            AppendUInt32(data, ref index, parameter.Address);

            // This index is not used afterwards; the sent payload holds only the address.
            index += 4; //Move to PAGE_INDEX location


            SendMessage(Netv21Message.Create(Group.DataList, Command.System_Close, parameter.ProtocolDestionationAddress, data, this.MessageTimeout), TxPriorityLevel.Medium);
        }

        public void SendCmd_DataListReadInfoRange(Parameter parameter)
        {
            int index = 0;
            // The extra trailing byte stays zero and is sent after the address.
            byte[] data = new byte[1 + Marshal.SizeOf(parameter.Address)];
            AppendUInt32(data, ref index, parameter.Address);

            index += 4; //Move to PAGE_INDEX location


            // Sent with the same group and command value as the plain info read.
            SendMessage(Netv21Message.Create(Group.DataList, Command.System_Close, parameter.ProtocolDestionationAddress, data, this.MessageTimeout), TxPriorityLevel.Medium);
        }

        public void SendCmd_DataListReadNotify()
        {
            // The notify read and write share this command value and are told apart only by
            // whether a payload is present.
            SendMessage(Netv21Message.Create(Group.DataList, Command.System_Who, this.Address, null, this.MessageTimeout), TxPriorityLevel.Medium);
        }

        /// <summary>
        /// The enabled flag is sent as a one-byte payload, so this is the write form of the notify
        /// command.
        /// </summary>
        public void SendCmd_DataListWriteNotify(bool enabled)
        {
            byte[] data = new byte[1];
            int index = 0;
            // AppendBool fills the one-byte buffer from index 0.
            AppendBool(data, ref index, enabled);
            // Sent to Address like the notify read, not to any parameter destination.
            SendMessage(Netv21Message.Create(Group.DataList, Command.System_Who, Address, data, this.MessageTimeout), TxPriorityLevel.Medium);
        }
        #endregion
    }
}
