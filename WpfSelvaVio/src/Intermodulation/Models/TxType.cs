/*
 * Lists transmitter kinds, with None first as the zero default.
 */
namespace Wpf_SelvaVio.Intermodulation.Models
{
  public enum TxType
  {
    None,
    Mic,
    Iem
  }
}
