/*
 * Two view modes; Admin is the zero default.
 */
namespace Wpf_SelvaVio.Upgrade_Tool
{
  public enum ViewMode
  {
    Admin,
    Select
  }
}
