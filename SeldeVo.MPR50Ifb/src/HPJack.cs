using Norberio.Common.Exceptions;

namespace SeldeVo.MPR50Ifb;

/// <summary>
/// Headphone jack type, one byte. The codes are the device's own; the value is kept as read and
/// written back as a byte.
/// </summary>
public class HPJack : ISetFromPayload
{
    private const int PAYLOAD_SIZE = 1;

    public enum Type
    {
    }

    public Type Value { get; private set; }

    public void SetFromPayload(byte[] data, int index)
    {
        if (data == null)
        {
            throw new MsgPayloadSizeException("HPJack: null payload data.");
        }
        if ((data.Length - index) < PAYLOAD_SIZE)
        {
            throw new MsgPayloadSizeException("HPJack: invalid payload data length.");
        }

        Value = (Type)data[index];
    }
}
