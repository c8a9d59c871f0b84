/*
 * Shows a device's model, serial, firmware, bootloader and hardware revision in a dialog, along
 * with update hints. The caller assigns Device before the window loads. Window_Loaded then makes
 * the window its own DataContext, fills the string dependency properties through Formatter, and
 * sets the Show flags from PluginMgr checks so bindings can react to them. The Escape key and
 * CloseCommand both close the window, and hyperlinks open through the system shell.
 */
using SeldeVo;
using Wpf_SelvaVio.Plugin;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;

namespace Wpf_SelvaVio.Tools
{
    /// <summary>
    /// Interaction logic for DeviceInfoWnd.xaml
    /// </summary>
    public partial class DeviceInfoWnd : Window
    {
        /// <summary>
        /// Registered as dependency properties so bindings see changes; strings default to null and
        /// flags to false, and UpdateBootloader has no metadata, so it also starts null.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(string), typeof(DeviceInfoWnd), new FrameworkPropertyMetadata((string)null));
        public static readonly DependencyProperty AppVerProperty = DependencyProperty.Register("AppVer", typeof(string), typeof(DeviceInfoWnd), new FrameworkPropertyMetadata((string)null));
        public static readonly DependencyProperty BootloaderVerProperty = DependencyProperty.Register("BootloaderVer", typeof(string), typeof(DeviceInfoWnd), new FrameworkPropertyMetadata((string)null));
        public static readonly DependencyProperty HwRevProperty = DependencyProperty.Register("HwRev", typeof(string), typeof(DeviceInfoWnd), new FrameworkPropertyMetadata((string)null));
        public static readonly DependencyProperty ShowManagerUpdateProperty = DependencyProperty.Register("ShowManagerUpdate", typeof(bool), typeof(DeviceInfoWnd), new FrameworkPropertyMetadata((bool)false));
        public static readonly DependencyProperty ShowUpdateBootloaderProperty = DependencyProperty.Register("ShowUpdateBootloader", typeof(bool), typeof(DeviceInfoWnd), new FrameworkPropertyMetadata((bool)false));
        public static readonly DependencyProperty UpdateBootloaderProperty = DependencyProperty.Register("UpdateBootloader", typeof(string), typeof(DeviceInfoWnd));
        public static readonly DependencyProperty ShowFwUpdateProperty = DependencyProperty.Register("ShowFwUpdate", typeof(bool), typeof(DeviceInfoWnd), new FrameworkPropertyMetadata((bool)false));

        /// <summary>
        /// Must be set before the window loads; if it is null, Window_Loaded leaves every displayed
        /// property at its default.
        /// </summary>
        public WDevice Device { get; set; }

        public string Model
        {
            get { return (string)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public string AppVer
        {
            get { return (string)GetValue(AppVerProperty); }
            set { SetValue(AppVerProperty, value); }
        }

        public string BootloaderVer
        {
            get { return (string)GetValue(BootloaderVerProperty); }
            set { SetValue(BootloaderVerProperty, value); }
        }

        public string HwRev
        {
            get { return (string)GetValue(HwRevProperty); }
            set { SetValue(HwRevProperty, value); }
        }

        public bool ShowManagerUpdate
        {
            get { return (bool)GetValue(ShowManagerUpdateProperty); }
            set { SetValue(ShowManagerUpdateProperty, value); }
        }

        public bool ShowUpdateBootloader
        {
            get { return (bool)GetValue(ShowUpdateBootloaderProperty); }
            // The private setter leaves Window_Loaded as the only place that decides whether the
            // bootloader notice appears.
            private set { SetValue(ShowUpdateBootloaderProperty, value); }
        }

        public string UpdateBootloader
        {
            get { return (string)GetValue(UpdateBootloaderProperty); }
            private set { SetValue(UpdateBootloaderProperty, value); }
        }

        public bool ShowFwUpdate
        {
            get { return (bool)GetValue(ShowFwUpdateProperty); }
            set { SetValue(ShowFwUpdateProperty, value); }
        }

        public DeviceInfoWnd()
        {
            this.InitializeComponent();
            this.BindCommands();
            // PreviewKeyDown tunnels from the window down, so Escape closes the window even while
            // a child control has focus.
            PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Escape)
                    this.Close();
            };
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.Device != null)
            {
                // Binding paths resolve against this window's own dependency properties.
                this.DataContext = this;
                this.Model = SeldeVo.WDevice.GetCommercialName(Device.DeviceModel);
                // For example, a commercial name "A" with Serial.Value 42 becomes "A [42]".
                if (Device.Serial != null)
                    Model += " [" + Device.Serial.Value + "]";

                AppVer = Formatter.Version(Device.ProductVer);
                // A device that reports no bootloader version shows "-" instead.
                if (Device.BootloaderVer != null)
                    BootloaderVer = Formatter.Version(Device.BootloaderVer);
                else
                    BootloaderVer = "-";
                HwRev = Formatter.HwRev(Device);

                // Both flags are cleared first, and the firmware check runs only when no manager
                // update is suggested, so at most one of the two hints is ever shown.
                ShowManagerUpdate = false;
                ShowFwUpdate = false;
                if (PluginMgr.IsManagerUpdateSuggested(this.Device.DeviceModel, this.Device.ProductVer))
                {
                    ShowManagerUpdate = true;
                    // A major version of 100 or more is treated as development firmware, and the
                    // message replaces txtBootVer's text.
                    if (Device.ProductVer.Major >= 100)
                        txtBootVer.Text = "This FW is a version under development.";
                }
                else if (PluginMgr.IsDeviceFwUpdateSuggested(this.Device.DeviceModel, this.Device.ProductVer))
                {
                    ShowFwUpdate = true;
                }

                // This check runs whatever the firmware checks found and is passed BootloaderVer
                // even when that is null.
                if (PluginMgr.IsBootloaderUpdateRequired(this.Device.DeviceModel, this.Device.BootloaderVer))
                {
                    ShowUpdateBootloader = true;
                    UpdateBootloader = string.Format("Please update device bootloader to version {0}.", PluginMgr.GetMinimumBootloaderVersion(this.Device.DeviceModel));
                    // Tints txtBootVer yellow (RGB E2, C3, 2E) so the outdated bootloader stands
                    // out.
                    txtBootVer.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xE2, 0xC3, 0x2E));
                }
                else
                {
                    ShowUpdateBootloader = false;
                }

                // Set after all texts are filled, so the window grows to fit the longest text and
                // any notices that became visible.
                SizeToContent = SizeToContent.WidthAndHeight;
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // UseShellExecute lets the OS open the URL with its default handler, not as an
                // executable path.
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                // Set in finally so the Hyperlink never tries to navigate by itself, whether or
                // not launching the link succeeded.
                e.Handled = true;
            }
        }


        /// <summary>
        /// Static so markup can refer to it; the instance binding added in BindCommands handles it
        /// for this window.
        /// </summary>
        public static RoutedCommand CloseCommand = new RoutedCommand();

        protected void BindCommands()
        {
            CommandBindings.Add(new CommandBinding(CloseCommand, Close_Executed, Close_Enabled));
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        private void Close_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Closing is always allowed.
            e.CanExecute = true;
        }



    }
}
