using Norberio.Common.Exceptions;

namespace SeldeVo.MPR50Ifb;

/// <summary>
/// Top LED mode, one byte. The codes are the device's own; the value is kept as read and written
/// back as a byte.
/// </summary>
public class LedTop : ISetFromPayload
{
    private const int PAYLOAD_SIZE = 1;

    public enum Mode
    {
    }

    public Mode Value { get; private set; }

    public void SetFromPayload(byte[] data, int index)
    {
        if (data == null)
        {
            throw new MsgPayloadSizeException("LedTop: null payload data.");
        }
        if ((data.Length - index) < PAYLOAD_SIZE)
        {
            throw new MsgPayloadSizeException("LedTop: invalid payload data length.");
        }

        Value = (Mode)data[index];
    }
}
