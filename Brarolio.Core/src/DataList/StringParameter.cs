/*
 * String-valued parameter whose payload is a fixed-size byte field. SetFromPayload decodes that
 * field into TextValue and stops at the first zero byte.
 */
using System;

namespace Brarolio.Core.DataList
{
  public class StringParameter : Parameter
  {
    public int MaxLength { get; internal set; }

    public int EffectiveMaxLength { get; internal set; }

    public bool MustBeNullTerminated { get; internal set; }

    public StringParameter(int maxLength, bool mustBeNullTerminated)
    {
      MaxLength = maxLength;
      MustBeNullTerminated = mustBeNullTerminated;

      // EffectiveMaxLength keeps the full byte count used as the payload size. MaxLength drops by
      // one when a terminator is required, so 16 gives 15 displayed characters but 16 payload
      // bytes.
      EffectiveMaxLength = maxLength;
      if (mustBeNullTerminated)
      {
        MaxLength--;
      }

      _payloadDataSize = EffectiveMaxLength;

      Unit = string.Empty;
      DataType = DataType.String;

      RangeDescription = $"{MaxLength} characters";
      TextValue = "-";
    }

    public override void SetFromPayload(byte[] data, int index)
    {
      string value = "";
      // Reads at most EffectiveMaxLength bytes and never past the end of the buffer. Each byte
      // becomes the char with the same code, so the bytes 'A', 'B', 0 give "AB" after trimming.
      for (int i = 0; i < Math.Min(EffectiveMaxLength, data.Length - index); i++)
      {
        char c = (char)data[index + i];
        if (c == 0)
        {
          break;
        }
        value += c.ToString();
      }
      TextValue = value.Trim();
    }

    public override void ForceDefaultValue()
    {
      TextValue = string.Empty;
    }
  }
}
