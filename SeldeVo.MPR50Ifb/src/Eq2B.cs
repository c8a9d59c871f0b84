using Norberio.Common.Exceptions;

namespace SeldeVo.MPR50Ifb;

/// <summary>
/// Two-band equalizer: a reply holds the band, then its gain in dB as 16 bits in the device byte
/// order. The gain limits are those of the 16-bit value sent; the device refuses a gain it does
/// not take.
/// </summary>
public class Eq2B : DeviceData, ISetFromPayload
{
    private const int PAYLOAD_SIZE = 3;

    /// <summary>
    /// NUM is the number of bands, not a band.
    /// </summary>
    public enum Band
    {
        LOW,
        HIGH,
        NUM
    }

    public readonly int GAIN_MIN = short.MinValue;
    public readonly int GAIN_MAX = short.MaxValue;

    /// <summary>
    /// Gain in dB by band.
    /// </summary>
    public int[] Gain { get; } = new int[(int)Band.NUM];

    public Eq2B(WDevice.Endianness endianness) : base(endianness)
    {
    }

    public void SetFromPayload(byte[] data, int index)
    {
        if (data == null)
        {
            throw new MsgPayloadSizeException("Eq2B: null payload data.");
        }
        if ((data.Length - index) < PAYLOAD_SIZE)
        {
            throw new MsgPayloadSizeException("Eq2B: invalid payload data length.");
        }

        int band = data[index++];
        Gain[band] = ExtractInt16(data, ref index);
    }
}
