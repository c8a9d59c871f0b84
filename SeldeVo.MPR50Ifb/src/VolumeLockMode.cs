using Norberio.Common.Exceptions;

namespace SeldeVo.MPR50Ifb;

/// <summary>
/// Volume lock mode (how the maximum and fixed lock volumes apply), one byte. The codes are the
/// device's own; the value is kept as read and written back as a byte.
/// </summary>
public class VolumeLockMode : ISetFromPayload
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
            throw new MsgPayloadSizeException("VolumeLockMode: null payload data.");
        }
        if ((data.Length - index) < PAYLOAD_SIZE)
        {
            throw new MsgPayloadSizeException("VolumeLockMode: invalid payload data length.");
        }

        Value = (Mode)data[index];
    }
}
