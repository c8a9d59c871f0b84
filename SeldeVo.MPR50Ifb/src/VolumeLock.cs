using Norberio.Common.Exceptions;

namespace SeldeVo.MPR50Ifb;

/// <summary>
/// Panel volume lock: the maximum volume, then the fixed volume, each a signed byte in dB.
/// </summary>
public class VolumeLock : ISetFromPayload
{
    private const int PAYLOAD_SIZE = 2;

    public int MaxVolume { get; private set; }
    public int FixedVolume { get; private set; }

    public void SetFromPayload(byte[] data, int index)
    {
        if (data == null)
        {
            throw new MsgPayloadSizeException("VolumeLock: null payload data.");
        }
        if ((data.Length - index) < PAYLOAD_SIZE)
        {
            throw new MsgPayloadSizeException("VolumeLock: invalid payload data length.");
        }

        MaxVolume = (sbyte)data[index];
        FixedVolume = (sbyte)data[index + 1];
    }
}
