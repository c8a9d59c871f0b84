/*
 * Lists option sets for intermodulation settings. DeviceConstraint, Modulation and ProtectionLevel
 * give their none member -1, so default(T) for those is their first real member.
 */
using SeldeVo;

namespace Wpf_SelvaVio.Intermodulation
{
  public enum DeviceConstraint
  {
    NONE = -1,
    STANDARD,
    MCR54_32MHz
  }

  public enum Modulation
  {
    NONE = -1,
    Wide,
    Narrow,
    Stereo
  }

  public enum ProtectionLevel
  {
    None = -1,
    Robust,
    Standard,
    MoreFreq,
    MoreFreqLinear,
    Custom
  }

  public enum ScanItemType
  {
    None,
    ActiveScan,
    File,
    Coordination
  }
  
  public enum DigitalTvIntergap
  {
    No,
    Only,
    First
  }
}
