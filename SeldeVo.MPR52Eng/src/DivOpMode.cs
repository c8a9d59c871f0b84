using Norberio.Common.Exceptions;

namespace SeldeVo.DivOpMode
{
    /// <summary>
    /// Diversity operating mode: both receivers feed one channel (Standard), or each its own
    /// (Stereo, also through the link cable).
    /// </summary>
    // layout not in the code: codes 0, 1, 2 in declaration order
    public enum Mode
    {
        Standard,
        Stereo,
        Stereo_via_link_cable,
    }

    /// <summary>
    /// Diversity operating mode as the unit reports it: one mode byte.
    /// </summary>
    public class DivOpModeData : ISetFromPayload
    {
        public Mode Value { get; private set; }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null || data.Length - index < 1)
                throw new MsgPayloadSizeException("DivOpMode: invalid payload data length.");
            Value = (Mode)data[index];
        }
    }
}
