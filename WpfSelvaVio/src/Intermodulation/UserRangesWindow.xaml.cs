/*
 * A dialog for editing allowed and avoided frequency ranges through UserRangesWindowViewModel. The
 * constructor wraps the given data, or a new one, in the view model. The grid selection handlers
 * mirror each grid's selection into the view model, and OK copies both range lists back into Data
 * before closing with true.
 */
using System.Linq;
using System.Windows;
using ReactiveUI;
using Wpf_SelvaVio.Intermodulation.ViewModels;
using Wpf_SelvaVio.Frequency_Tool;

namespace Wpf_SelvaVio.Intermodulation
{
    public partial class UserRangesWindow : ReactiveWindow<UserRangesWindowViewModel>
    {
        public UserRangesData Data { get; private set; }

        public UserRangesWindow() : this(null) { }

        public UserRangesWindow(UserRangesData data = null)
        {
            InitializeComponent();

            // A null argument gives a fresh UserRangesData, so Data is never null when btnOk_Click
            // writes to it.
            this.Data = data ?? new UserRangesData();
            DataContext = this.ViewModel = new UserRangesWindowViewModel(this.Data);
        }

        private void DataGridAllowedRanges_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Clearing and re-adding on every change keeps the view-model list equal to the grid's
            // whole current selection; items that are not RangeFreq are skipped.
            ViewModel.SelectedAllowedRanges.Clear();
            foreach (var item in ((System.Windows.Controls.DataGrid)sender).SelectedItems)
            {
                if (item is RangeFreq r)
                {
                    ViewModel.SelectedAllowedRanges.Add(r);
                }
            }
        }

        private void DataGridAvoidedRanges_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ViewModel.SelectedAvoidedRanges.Clear();
            foreach (var item in ((System.Windows.Controls.DataGrid)sender).SelectedItems)
            {
                if (item is RangeFreq r)
                {
                    ViewModel.SelectedAvoidedRanges.Add(r);
                }
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // ToList gives Data new lists, so later changes to the view model's collections do not
            // reach it.
            Data.AllowedRanges = ViewModel.AllowedRanges.ToList();
            Data.AvoidedRanges = ViewModel.AvoidRanges.ToList();
            DialogResult = true;
            Close();
        }
    }
}
