/*
 * Lists four notification kinds; Info is the zero default.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Wpf_SelvaVio.Views
{
  public enum NotificationType
  {
    Info,
    Success,
    Warning,
    Error
  }
}
