/*
 * Lets the user choose how logs are exported and, on OK, hands that choice to the caller through
 * ExportLogSettings. The constructor creates the view model and, on activation, ties three radio
 * buttons to its ExportMode, disposing those bindings on deactivation. The OK handler copies the
 * mode and dates into a settings object and asks for a zip path for every mode except CurrentDay.
 * It then ends the dialog with a true result.
 */
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Wpf_SelvaVio.UC.Log.ViewModel;
using ReactiveUI;

namespace Wpf_SelvaVio.UC.Log
{
    /// <summary>
    /// Logique d'interaction pour ExportLogsWindow.xaml
    /// </summary>
    public partial class ExportLogsWindow : ReactiveWindow<ExportLogsWindowsViewModel>
    {
        /// <summary>
        /// Null until OK is pressed, so callers should read it only after the dialog returns true.
        /// </summary>
        public ExportLogSettings ExportLogSettings { get; private set; }

        public ExportLogsWindow()
        {
           

            InitializeComponent();
            DataContext = ViewModel = new ExportLogsWindowsViewModel(Const.SETTINGS_LOG_DIR);

            this.WhenActivated(d =>
            {
                // Each radio button is checked while ExportMode equals its own mode, and checking
                // the button writes that mode back.
                this.Bind(ViewModel, vm => vm.ExportMode, v => v.rbExportCurrentDay.IsChecked, x => x == LogExportMode.CurrentDay, x => x == true ? LogExportMode.CurrentDay : ViewModel.ExportMode)
                .DisposeWith(d);

                // Unchecking a button yields the current ExportMode, so only the newly checked
                // button changes the mode.
                this.Bind(ViewModel, vm => vm.ExportMode, v => v.rbExportAll.IsChecked, x => x == LogExportMode.All, x => x == true ? LogExportMode.All : ViewModel.ExportMode)
                .DisposeWith(d);

                this.Bind(ViewModel, vm => vm.ExportMode, v => v.rbExportDates.IsChecked, x => x == LogExportMode.DateSelection, x => x == true ? LogExportMode.DateSelection : ViewModel.ExportMode)
                .DisposeWith(d);
            });
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {

            // This is built before the save dialog, so cancelling that dialog still leaves it
            // assigned, with no export file and DialogResult unset.
            ExportLogSettings = new ExportLogSettings(ViewModel.ExportMode, ViewModel.StartDate, ViewModel.StopDate);


            if (ViewModel.ExportMode != LogExportMode.CurrentDay)
            {
                var saveFileDlg = new Microsoft.Win32.SaveFileDialog()
                {
                    Filter = "SelvaVio logs archive (*.zip)|*.zip"
                };
                // ShowDialog returns a nullable bool; anything but true leaves the window open.
                if (saveFileDlg.ShowDialog() == true)
                {
                    ExportLogSettings.ExportFile = saveFileDlg.FileName;
                }
                else
                {
                    return;
                }

            }
            // CurrentDay mode reaches this point without showing a save dialog.
            DialogResult = true;

            this.Close();
        }

    }
}
