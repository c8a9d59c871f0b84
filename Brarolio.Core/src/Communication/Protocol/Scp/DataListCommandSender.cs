/*
 * Builds SCP command frames for system and data-list operations and queues each one at medium
 * priority through the base sender. System commands, notify commands and the version read go to
 * the configured Address. Per-parameter reads and writes go to that parameter's
 * ProtocolDestionationAddress instead. Parameter frames start with the 4-byte parameter address,
 * and writes follow it with the encoded value. Every command is sent with one attempt and the
 * shared MessageTimeout, except Ping, which takes its own timeout and attempt count.
 */
using Brarolio.Core.Communication.Physical;
using Brarolio.Core.DataList;
using Brarolio.Core.Diagnostic;
using System;
using System.Runtime.InteropServices;

namespace Brarolio.Core.Communication.Protocol.Scp
{
  public class DataListCommandSender : MessageSenderBase, IDataListCommandSender, IDataListDevice
  {
    #region IDataListCommanderSender interface

    public byte Address { get; set; }

    #endregion

    //-----------------------------------------------------------------------

    public DataListCommandSender() 
    {
      // IsOpenRequired has a private setter and is set only here, so this sender always reports
      // true. Address 0 is the starting target for system and notify frames.
      IsOpenRequired = true;
      Address = 0;
    }

    #region IDataListCommanderSender interface implementation

    public void SendCmd_DataListReadVer()
    {
      ScpMessage message = ScpMessage.Create(Group.DataList, Command.System_Open, Address, null, MessageTimeout, 1);
      SendMessage(message, TxPriorityLevel.Medium);
    }

    /// <summary>
    /// Alias for the base MessageTimeout, which every command here except Ping passes as its
    /// timeout.
    /// </summary>
    public int CommunicationTimeout { get => MessageTimeout; set => MessageTimeout = value; }

    public bool IsOpenRequired { get; private set; }

    /// <summary>
    /// A null or empty password sends Open with no payload. Otherwise the buffer is sized to
    /// password.Length and AppendString fills it from index 0.
    /// </summary>
    public void SendCmd_Open(string password = "")
    {
      byte[] data = null;
      if (!string.IsNullOrEmpty(password))
      {
        data = new byte[password.Length];
        int index = 0;
        AppendString(data, ref index, password, password.Length);
      }
      ScpMessage message = ScpMessage.Create(Group.System, Command.System_Open, Address, data, MessageTimeout, 1);
      SendMessage(message, TxPriorityLevel.Medium);
    }

    public void SendCmd_Close()
    {
      ScpMessage message = ScpMessage.Create(Group.System, Command.System_Close, Address, null, MessageTimeout, 1);
      SendMessage(message, TxPriorityLevel.Medium);
    }

    /// <summary>
    /// Unlike the other commands, Ping takes its own timeout and attempt count, defaulting to 500
    /// ms and 3 attempts.
    /// </summary>
    public void SendCmd_Ping(int timeout = 500, int attempts = 3)
    {
      ScpMessage message = ScpMessage.Create(Group.System, Command.System_Ping, Address, null, timeout, attempts);
      SendMessage(message, TxPriorityLevel.Medium);
    }

    public void SendCmd_DataListReadData(Parameter parameter)
    {
      // Marshal.SizeOf<uint> gives 4, so the payload is only the parameter address written by
      // AppendUInt32.
      byte[] data = new byte[Marshal.SizeOf<uint>(parameter.Address)];
      int index = 0;
      AppendUInt32(data, ref index, parameter.Address);
      ScpMessage message = ScpMessage.Create(Group.DataList, Command.System_Close, parameter.ProtocolDestionationAddress, data, MessageTimeout, 1);
      SendMessage(message, TxPriorityLevel.Medium);
    }

    public void SendCmd_DataListWriteData(Parameter parameter, string value)
    {
      int index = 0;
      // Param address + data
      byte[] data = new byte[Marshal.SizeOf<uint>(parameter.Address) + parameter.PayloadDataSize];

      AppendUInt32(data, ref index, parameter.Address);
      // ASCII encoding gives one byte per char; a value longer than PayloadDataSize is
      // truncated.
      var v = System.Text.Encoding.ASCII.GetBytes(value);
      // Copies no more than the space left after the address, so an input shorter than
      // PayloadDataSize leaves the remaining bytes zero.
      Array.Copy(v, 0, data, index, Math.Min(v.Length, data.Length - index));

      ScpMessage message = ScpMessage.Create(Group.DataList, Command.System_Close, parameter.ProtocolDestionationAddress, data, MessageTimeout, 1);
      SendMessage(message, TxPriorityLevel.Medium);
    }

    public void SendCmd_DataListWriteData(Parameter parameter, double value)
    {
      int index = 0;
      // Param address + data
      byte[] data = new byte[Marshal.SizeOf<uint>(parameter.Address) + parameter.PayloadDataSize];

      AppendUInt32(data, ref index, parameter.Address);

      // Each case converts the user value through GetProtocolValue, narrows it by cast to the wire
      // type and appends it after the address. A DataType with no case here (String, Binary,
      // Array, Unknown) leaves the value bytes zero.
      switch (parameter.DataType)
      {
        case DataType.Bool:
        // Bool and UInt8 store the byte directly without advancing index. Because this is the last
        // write, the layout matches the other cases.
        case DataType.UInt8: data[index] = (byte)(parameter as NumericParameter).GetProtocolValue(value); break;
        case DataType.Int8: AppendInt8(data, ref index, (sbyte)(parameter as NumericParameter).GetProtocolValue(value)); break;
        case DataType.Int16: AppendInt16(data, ref index, (short)(parameter as NumericParameter).GetProtocolValue(value)); break;
        case DataType.UInt16: AppendUInt16(data, ref index, (ushort)(parameter as NumericParameter).GetProtocolValue(value)); break;
        case DataType.Int32: AppendInt32(data, ref index, (int)(parameter as NumericParameter).GetProtocolValue(value)); break;
        case DataType.UInt32: AppendUInt32(data, ref index, (uint)(parameter as NumericParameter).GetProtocolValue(value)); break;
        case DataType.Int64: AppendInt64(data, ref index, (long)(parameter as NumericParameter).GetProtocolValue(value)); break;
        case DataType.UInt64: AppendUInt64(data, ref index, (ulong)(parameter as NumericParameter).GetProtocolValue(value)); break;
        case DataType.Float32: AppendFloat32(data, ref index, (float)(parameter as NumericParameter).GetProtocolValue(value)); break;
        case DataType.Float64: AppendFloat64(data, ref index, (double)(parameter as NumericParameter).GetProtocolValue(value)); break;
        // Enum and bit-mask parameters take their encoding width from the DataSize of their Enum
        // or BitMask. A size with no case leaves the value bytes zero.
        case DataType.Enum:
          switch ((parameter as EnumParameter).Enum.DataSize)
          {
            case DataType.UInt8: data[index] = (byte)(parameter as NumericParameter).GetProtocolValue(value); break;
            case DataType.Int8: AppendInt8(data, ref index, (sbyte)(parameter as NumericParameter).GetProtocolValue(value)); break;
            case DataType.Int16: AppendInt16(data, ref index, (short)(parameter as NumericParameter).GetProtocolValue(value)); break;
            case DataType.UInt16: AppendUInt16(data, ref index, (ushort)(parameter as NumericParameter).GetProtocolValue(value)); break;
            case DataType.Int32: AppendInt32(data, ref index, (int)(parameter as NumericParameter).GetProtocolValue(value)); break;
            case DataType.UInt32: AppendUInt32(data, ref index, (uint)(parameter as NumericParameter).GetProtocolValue(value)); break;
            case DataType.Int64: AppendInt64(data, ref index, (long)(parameter as NumericParameter).GetProtocolValue(value)); break;
            case DataType.UInt64: AppendUInt64(data, ref index, (ulong)(parameter as NumericParameter).GetProtocolValue(value)); break;
          }
          break;
        case DataType.BitMask:
          switch ((parameter as BitMaskParameter).BitMask.DataSize)
          {
            case DataType.UInt8: data[index] = (byte)(parameter as NumericParameter).GetProtocolValue(value); break;
            case DataType.UInt16: AppendUInt16(data, ref index, (ushort)(parameter as NumericParameter).GetProtocolValue(value)); break;
            case DataType.UInt32: AppendUInt32(data, ref index, (uint)(parameter as NumericParameter).GetProtocolValue(value)); break;
            case DataType.UInt64: AppendUInt64(data, ref index, (ulong)(parameter as NumericParameter).GetProtocolValue(value)); break;
          }
          break;
      }

      ScpMessage message = ScpMessage.Create(Group.DataList, Command.System_Close, parameter.ProtocolDestionationAddress, data, MessageTimeout, 1);
      SendMessage(message, TxPriorityLevel.Medium);
    }

    public void SendCmd_DataListWriteData(Parameter parameter, byte[] data)
    {
      int index = 0;
      // Param address + data
      byte[] buffer = new byte[Marshal.SizeOf<uint>(parameter.Address) + data.Length];

      AppendUInt32(buffer, ref index, parameter.Address);
      Array.Copy(data, 0, buffer, index, data.Length);

      ScpMessage message = ScpMessage.Create(Group.DataList, Command.System_Close, parameter.ProtocolDestionationAddress, buffer, MessageTimeout, 1);
      SendMessage(message, TxPriorityLevel.Medium);
    }

    public void SendCmd_DataListReadInfo(Parameter parameter)
    {
      int index = 0;
      byte[] data = new byte[Marshal.SizeOf<uint>(parameter.Address)];
      AppendUInt32(data, ref index, parameter.Address);
      index += 4;

      ScpMessage message = ScpMessage.Create(Group.DataList, Command.System_Close, parameter.ProtocolDestionationAddress, data, MessageTimeout, 1);
      SendMessage(message, TxPriorityLevel.Medium);
    }

    public void SendCmd_DataListReadInfoRange(Parameter parameter)
    {
      int index = 0;
      // Five bytes: the 4-byte address, then one byte left at zero.
      byte[] data = new byte[1 + Marshal.SizeOf<uint>(parameter.Address)];
      AppendUInt32(data, ref index, parameter.Address);
      index += 4;
      ScpMessage message = ScpMessage.Create(Group.DataList, Command.System_Close, parameter.ProtocolDestionationAddress, data, MessageTimeout, 1);
      SendMessage(message, TxPriorityLevel.Medium);
    }

    public void SendCmd_DataListReadNotify()
    {
      // Sends no payload, to the configured Address rather than a parameter's destination.
      ScpMessage message = ScpMessage.Create(Group.DataList, Command.System_Who, Address, null, MessageTimeout, 1);
      SendMessage(message, TxPriorityLevel.Medium);
    }

    public void SendCmd_DataListWriteNotify(bool enabled)
    {
      // One-byte payload holding the enable flag as written by AppendBool.
      byte[] data = new byte[1];
      int index = 0;
      AppendBool(data, ref index, enabled);
      ScpMessage message = ScpMessage.Create(Group.DataList, Command.System_Who, Address, data, MessageTimeout, 1);
      SendMessage(message, TxPriorityLevel.Medium);
    }

    #endregion
  }
}
