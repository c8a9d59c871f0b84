using System.Windows;
using Wpf_SelvaVio.Classes;

namespace Wpf_SelvaVio.Upgrade_Tool
{
    /// <summary>
    /// The window of the firmware upgrade tool, opened as a dialog by the main window with its settings.
    /// </summary>
    public class UpgradeMainWnd : Window
    {
        public UpgradeMainWnd()
        {
            Title = "Firmware upgrade";
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public Settings Settings { get; set; }
    }
}
