using Norberio.Common.Exceptions;

namespace SeldeVo.MPR50Ifb;

/// <summary>
/// Output mode, one byte (0 to 2), coded as the MPR60 output modes (mono, stereo, mix): L_R is
/// the stereo output the balance acts on, MIX the one the mix acts on.
/// </summary>
public class OutMode : ISetFromPayload
{
    private const int PAYLOAD_SIZE = 1;

    public enum Mode
    {
        L_R = 1,
        MIX = 2
    }

    public Mode Value { get; private set; }

    public void SetFromPayload(byte[] data, int index)
    {
        if (data == null)
        {
            throw new MsgPayloadSizeException("OutMode: null payload data.");
        }
        if ((data.Length - index) < PAYLOAD_SIZE)
        {
            throw new MsgPayloadSizeException("OutMode: invalid payload data length.");
        }

        Value = (Mode)data[index];
    }
}
