/*
 * Detection states; Unknown is zero, so an unset value reads as Unknown.
 */
using TF = SeldeVo.MATF;

namespace SeldeVo.MATF.Data
{
    public enum SlotDetectionState
    {
        Unknown = 0,
        NotPresent,
        Error,
        Detected,
    }
}
