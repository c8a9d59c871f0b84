using System.Windows;
using Wpf_SelvaVio.Classes;

namespace Wpf_SelvaVio.Wdf_Loader_Tool
{
    /// <summary>
    /// The window of the frequency (WDF) loader tool, opened as a dialog by the main window with its settings.
    /// </summary>
    public class WdfMainWnd : Window
    {
        public WdfMainWnd()
        {
            Title = "Load frequencies";
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public Settings Settings { get; set; }
    }
}
