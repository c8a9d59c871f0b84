/*
 * Scan frequency limits and defaults in MHz; the default 470–800 range lies within 170–1300.
 */
namespace Wpf_SelvaVio.Intermodulation
{
  public enum DefValuesRanges
  {
    SCAN_MIN_FREQ_MHZ = 170,
    SCAN_MIN_FREQ_DEFAULT_MHZ = 470,
    SCAN_MAX_FREQ_MHZ = 1300,
    SCAN_MAX_FREQ_DEFAULT_MHZ = 800,

    STEPFREQ = 25,// 250kHz,
    SQUELCH = 14 // 14 dBuV
  }
}
