using Norberio.Common.Exceptions;

namespace SeldeVo.MPR50Ifb;

/// <summary>
/// Headphone power limit: OFF, 10 mW or 25 mW, one byte.
/// </summary>
public class PwrLimit : ISetFromPayload
{
    private const int PAYLOAD_SIZE = 1;

    /// <summary>
    /// Num is the number of limits, not a setting.
    /// </summary>
    public enum Limit
    {
        Off,
        mW10,
        mW25,
        Num
    }

    public Limit Value { get; private set; }

    public void SetFromPayload(byte[] data, int index)
    {
        if (data == null)
        {
            throw new MsgPayloadSizeException("PwrLimit: null payload data.");
        }
        if ((data.Length - index) < PAYLOAD_SIZE)
        {
            throw new MsgPayloadSizeException("PwrLimit: invalid payload data length.");
        }

        Value = (Limit)data[index];
    }
}
