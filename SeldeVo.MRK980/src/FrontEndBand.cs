/*
 * Parses a band-unit frequency range from a device payload and tracks whether the band is usable,
 * using a marker word before the range and an optional trailing boolean.
 */
namespace SeldeVo.MRK980
{
    public class FrontEndBand : FreqRange, ISetFromPayload
    {
        public bool IsAvailable { get; private set; } = true;

        public FrontEndBand(WDevice.Endianness endianness)
            : base(endianness, eUnit: FreqRange.Unit.Band)
        { }

        public new void SetFromPayload(byte[] data, int index)
        {
            int dataLen = data.Length - index;
            // Because of the short-circuit, the marker is read only when at least 8 bytes remain.
            if (dataLen >= 8 && ((FrequencyBands)ExtractUInt32(data, ref index, 8+ index)) == (FrequencyBands)127)
            {
                IsAvailable = false;
            }

            base.SetFromPayload(data, index);

            // The trailing flag exists only past 16 bytes, and it overrides the marker result.
            if (dataLen > 8 + 8)
            {
                index += 8;
                IsAvailable = ExtractBool(data, ref index);
            }
        }
    }
}
