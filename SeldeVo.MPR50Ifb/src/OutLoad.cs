using Norberio.Common.Exceptions;

namespace SeldeVo.MPR50Ifb;

/// <summary>
/// Output load, one byte. The codes are the device's own; the value is kept as read and written
/// back as a byte.
/// </summary>
public class OutLoad : ISetFromPayload
{
    private const int PAYLOAD_SIZE = 1;

    public enum Load
    {
    }

    public Load Value { get; private set; }

    public void SetFromPayload(byte[] data, int index)
    {
        if (data == null)
        {
            throw new MsgPayloadSizeException("OutLoad: null payload data.");
        }
        if ((data.Length - index) < PAYLOAD_SIZE)
        {
            throw new MsgPayloadSizeException("OutLoad: invalid payload data length.");
        }

        Value = (Load)data[index];
    }
}
