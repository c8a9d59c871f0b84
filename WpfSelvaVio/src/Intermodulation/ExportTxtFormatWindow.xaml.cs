using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Wpf_SelvaVio.Intermodulation.ViewModels;

namespace Wpf_SelvaVio.Intermodulation
{
    /// <summary>
    /// Interaction logic for ExportTxtFormatWindow.xaml
    /// </summary>
    public partial class ExportTxtFormatWindow : Window
    {
        /// <summary>
        /// Defaults to Norberio, so a caller gets a format after OK even if no radio button raised
        /// Checked.
        /// </summary>
        public TxtExportFormat SelectedFormat { get; private set; } = TxtExportFormat.Norberio;

        public ExportTxtFormatWindow()
        {
            InitializeComponent();
        }

        private void NorberioFormat_Checked(object sender, RoutedEventArgs e)
        {
            SelectedFormat = TxtExportFormat.Norberio;
        }

        private void WbFormat_Checked(object sender, RoutedEventArgs e)
        {
            SelectedFormat = TxtExportFormat.WorkBench;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Only this path makes ShowDialog return true; any other close returns false.
            DialogResult = true;
            this.Close();
        }
    }
}
