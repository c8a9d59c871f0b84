/*
 * Lists LoRa commands with explicit values; NUM equals the count of entries before it.
 */
using System.Windows;

namespace Wpf_SelvaVio.Devices.BFLx2.Settings
{
  public enum LoraCmd
  {
    NONE = 0,
    RF_OFF = 1,
    RF_ON = 2,
    AUDIO_OFF = 3,
    AUDIO_ON = 4,
    NUM = 5,
  }
}
