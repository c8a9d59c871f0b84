// Stand-in for Hardcodet NotifyIcon (Hardcodet.Wpf.TaskbarNotification), written for this project:
// WpfSelvaVio imports this namespace but uses no member of the taskbar icon.
using System.Windows;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : FrameworkElement
    {
    }
}
