/*
 * Lists log export choices: none, current day, all, or a date selection.
 */
namespace Wpf_SelvaVio.UC.Log.ViewModel
{
  public enum LogExportMode
  {
    None,
    CurrentDay,
    All,
    DateSelection
  }
}
