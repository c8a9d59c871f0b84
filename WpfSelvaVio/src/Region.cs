/*
 * Lists regions and countries; each starts at None = 0, so default values are None.
 */
namespace Wpf_SelvaVio
{
  public enum Region
  {
    None = 0,
    Europe, 
    America,
    China,
    Japan,
    Australia,
    NewZeland,
    UnitedKingdom,
    Korea
  }
  public enum Country
  {
    None = 0,
    EU,
    UK,
    US,
    CH,
    JP,
    AU,
    CA,
    NZ,
    KR
  }
}
