/*
 * Frequency layout choices; their names fill FrequencyLayoutItems.
 */
namespace Wpf_SelvaVio.Intermodulation
{
  public enum FreqLayout
  {
    RF_SORTED
  }
}
