/*
 * Binds one channel row to its view model on activation, showing its background, name and tuned
 * frequency, plus a frequency combo filled from the parent's frequency list. SelectedChannelIndex
 * decides which of the two frequency displays appears. A negative index shows the plain text and
 * hides the combo, and an index of zero or more shows the combo instead.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Wpf_SelvaVio.Intermodulation.ViewModels;

namespace Wpf_SelvaVio.Intermodulation
{
    /// <summary>
    /// Interaction logic for DeviceControllerChannel.xaml
    /// </summary>
    public partial class DeviceControllerChannel
    {
        public DeviceControllerChannel()
        {
            InitializeComponent();
            this.WhenActivated(
                d =>
                {
                    this.OneWayBind(ViewModel, vm => vm.BackgroundColor, view => view.borderMain.Background)
                        .DisposeWith(d);

                    this.OneWayBind(ViewModel, viewModel => viewModel.Name, view => view.txtName.Text).DisposeWith(d);
                    this.OneWayBind(ViewModel, viewModel => viewModel.TunedFrequency, view => view.txtFreq.Text).DisposeWith(d);
                    // Hidden is used rather than Collapsed, so the unseen element keeps its space.
                    // With index -1 the text shows, and with index 2 the combo shows.
                    this.OneWayBind(ViewModel, viewModel => viewModel.SelectedChannelIndex, view => view.txtFreq.Visibility, x => x<0?Visibility.Visible : Visibility.Hidden).DisposeWith(d);
                    this.OneWayBind(ViewModel, x => x.Parent.Frequencies, v => v.cmbFreq.ItemsSource).DisposeWith(d);
                    // The selected index points into Parent.Frequencies, the list bound as the
                    // combo's items on the line above.
                    this.Bind(ViewModel, x => x.SelectedChannelIndex, v => v.cmbFreq.SelectedIndex).DisposeWith(d);
                    this.OneWayBind(ViewModel, viewModel => viewModel.SelectedChannelIndex, view => view.cmbFreq.Visibility, x => x<0?Visibility.Hidden : Visibility.Visible).DisposeWith(d);
                });
        }
    }
}
