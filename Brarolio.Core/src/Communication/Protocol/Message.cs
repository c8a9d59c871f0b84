/*
 * Holds a protocol frame as its own byte copy together with send settings: whether a reply is
 * expected, the timeout and the attempt count. Static helpers render bytes as hex text and decide
 * whether multi-byte values must be reversed for a given wire byte order. Outside code builds
 * instances only through Create, because the constructor is protected.
 */
using Brarolio.Core.Data;
using Brarolio.Core.Diagnostic;
using System;

namespace Brarolio.Core.Communication.Protocol
{
  public class Message
  {
    public byte[] Data { get; protected set; }

    public bool RxRequired { get; protected set; }

    public int Attempts { get; set; }

    public int Timeout { get; set; }

    //-----------------------------------------------------------------------

    protected Message() { }

    /// <summary>
    /// Copies only the first size bytes, so a caller may pass a larger reusable buffer; for
    /// example, a 64-byte buffer with size 5 gives a 5-byte Data.
    /// </summary>
    public static Message Create(byte[] data, int size, bool responseRequired = false, int timeout = 1000, int attempts = 3)
    {
      DebugAssert.Assert(data != null);
      DebugAssert.Assert(data.Length != 0);
      DebugAssert.Assert(data.Length >= size);

      Message message = new Message()
      {
        Data = new byte[size],
        RxRequired = responseRequired,
        Timeout = timeout,
        Attempts = attempts
      };
      Array.Copy(data, 0, message.Data, 0, size);

      return message;
    }

    public override string ToString() { return TraceData(Data); }

    public static string TraceData(byte[] data)
    {
      string txt = "";
      if (data != null && data.Length > 0)
      {
        for (int i = 0; i < data.Length; i++)
        {
          txt += $"{data[i]:X2} ";
        }
        // Drops the trailing space, so {0x0A, 0xFF} renders as "0A FF"; null or empty input
        // returns an empty string.
        txt = txt.Substring(0, txt.Length - 1);
      }
      return txt;
    }

    /// <summary>
    /// True when the host byte order differs from the requested one: on a little-endian host, Big
    /// gives true and Little gives false.
    /// </summary>
    public static bool NeedArrayReverse(Endianness endianness)
    {
      bool b;

      if (BitConverter.IsLittleEndian)
      {
        b = endianness == Endianness.Big;
      }
      else
      {
        b = endianness == Endianness.Little;
      }

      return b;
    }
    public virtual int Size => Data.Length;


    public virtual MessageType Type => MessageType.Unknown;
  }
}
