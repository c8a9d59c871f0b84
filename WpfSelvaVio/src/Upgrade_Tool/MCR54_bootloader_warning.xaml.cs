using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Navigation;
using System.Reactive.Linq;
using System.IO;

namespace Wpf_SelvaVio.Upgrade_Tool
{
    /// <summary>
    /// Interaction logic for MCR54_bootloader_warning.xaml
    /// </summary>
    public partial class MCR54BootloaderUpgradeWarningWindow : Window
    {
        // serial to display
        public string Serial { get; set; }

        public MCR54BootloaderUpgradeWarningWindow()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // ClickOnce deploys the application to the folder
                // C:\Users\username\AppData\Local\Apps\2.0\randomfolder\public_key_token_with_version\
                // the code source address property contains a path as file:///C:/Users/username/AppData/.../
                // which is NOT usable to navigate to the app folder
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                // UriBuilder.Path keeps spaces and special characters percent-escaped, e.g. "%20",
                // so it is unescaped before File.Exists can find the file.
                string sFilepath = Uri.UnescapeDataString(uri.Path); // since it contains special characters and space chars
                // Cut after the last slash but keep it: ".../Apps/Tool.exe" becomes ".../Apps/".
                string Directory = sFilepath.Remove(sFilepath.LastIndexOf("/") + 1);
                string file = Directory + "Help//MCR54_BootloaderUpgrade.htm";

                // A missing help file does nothing, and the user gets no message.
                if (System.IO.File.Exists(file))
                {
                    try
                    {
                        // Opens the page with its associated program; a failure here is only
                        // logged, not shown.
                        Process.Start(file);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex, "Hyperlink_RequestNavigate");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
            finally
            {
                // Marked handled on every path, including errors, so the event stops here.
                e.Handled = true;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a serial, the default text from the XAML stays.
            if (!string.IsNullOrEmpty(Serial))
            {
                txtInfo.Text = "MCR54 bootloader [" + Serial + "] must be updated to version 1.1.";
            }
        }
    }
}
