using System.Windows;
using Wpf_SelvaVio.Classes;

namespace Wpf_SelvaVio.Config_Tool
{
    /// <summary>
    /// The window of the device settings load tool, opened as a dialog by the main window with its settings.
    /// </summary>
    public class ConfigLoadMainWnd : Window
    {
        public ConfigLoadMainWnd()
        {
            Title = "Load settings";
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public Settings Settings { get; set; }
    }
}
