/*
 * Describes the fixed 8-byte frame header. The byte-array constructor parses a received buffer
 * field by field, and GetBytes rebuilds the same layout for sending. Both directions use the same
 * offsets, which equal the Index enum ordinals.
 */
using Brarolio.Core.Data;
using Brarolio.Core.Diagnostic;
using System;

namespace Brarolio.Core.Communication.Protocol.Scp
{
  public class Header
  {
    /// <summary>
    /// The enum ordinals are the byte offsets: Checksum at 0 through Command at 5, then Size at 6
    /// taking two bytes, which fills the 8-byte SIZE.
    /// </summary>
    internal enum Index : int { Checksum, Source, Destination, Status, Group, Command, Size }

    internal enum StatusFlags : int { Cmd = 0x00, CmdAck = 0x40, Evt = 0x20, EvtAck = 0x60 }

    /// <summary>
    /// Covers the low five bits of the status byte; the StatusFlags values use bits 5 and 6 (0x20
    /// and 0x40).
    /// </summary>
    internal const int RESP_CODE_MASK = 0x1F;
    public const int SIZE = 8;

    public byte Checksum { get; internal set; }

    public byte Source { get; internal set; }

    public byte Destination { get; internal set; }

    public byte Token { get; internal set; }

    public byte Status { get; internal set; }

    public Group Group { get; internal set; }

    public Command Command { get; internal set; }

    public ushort Size { get; internal set; }

    /// <summary>
    /// Constructor use for Rx queue register
    /// </summary>
    public Header() { }

    /// <summary>
    /// Constructor use for Rx messages
    /// </summary>
    public Header(byte[] data)
    {
      Checksum = data[(int)Index.Checksum];
      Source = data[(int)Index.Source];
      Destination = data[(int)Index.Destination];
      Status = data[(int)Index.Status];
      Group = (Group)data[(int)Index.Group];
      Command = (Command)data[(int)Index.Command];
      // Offset 6 equals Index.Size. BitConverter reads in host byte order, as GetBytes writes. The
      // data array must hold at least SIZE bytes.
      Size = BitConverter.ToUInt16(data, 6);
    }

    /// <summary>
    /// Get byte array corresponding to the header
    /// </summary>
    public byte[] GetBytes()
    {
      byte[] data = new byte[SIZE];
      data[(int)Index.Checksum] = Checksum;
      data[(int)Index.Source] = Source;
      data[(int)Index.Destination] = Destination;
      data[(int)Index.Status] = Status;
      data[(int)Index.Group] = (byte)Group;
      data[(int)Index.Command] = (byte)Command;
      Array.Copy(BitConverter.GetBytes(Size), 0, data, (int)Index.Size, 2);
      return data;
    }
  }
}
