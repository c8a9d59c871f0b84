/*
 * Internal enum with the same members as ScanItemType, naming the loaded scan source.
 */
namespace Wpf_SelvaVio.Intermodulation.ViewModels
{
  internal enum LoadedScan
  {
    None,
    ActiveScan,
    File,
    Coordination
  }
}
