/*
 * Received signal types; Invalid is 0, so it is the default for unset values.
 */
namespace SeldeVo.MPR50Ifb;

public enum RxSigType
{Invalid, Mono, Stereo, None}
