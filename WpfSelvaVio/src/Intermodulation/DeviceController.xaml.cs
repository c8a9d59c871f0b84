/*
 * Binds a device controller view to its view model each time the view is activated. The bindings
 * cover the border and background styling, three command buttons, the device-range popup, the
 * device checkbox, the channel list, the group name and group selection, and an info line that
 * gives way to a write-progress bar. Each binding is registered with the activation disposable, so
 * deactivation tears it down.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ReactiveUI;
using Wpf_SelvaVio.Intermodulation.ViewModels;

namespace Wpf_SelvaVio.Intermodulation
{
    /// <summary>
    /// Interaction logic for DeviceController.xaml
    /// </summary>
    public partial class DeviceController
    {
        /// <summary>
        /// InitializeComponent must run first because every binding below reaches into named XAML
        /// elements such as borderMain and cmbGroups.
        /// </summary>
        public DeviceController()
        {
            InitializeComponent();

            // The callback runs on each activation, and the bindings are disposed through d on
            // deactivation, so activating the view again does not stack duplicate subscriptions.
            this.WhenActivated(
                d =>
                {
                    this.OneWayBind(ViewModel, vm => vm.BorderColor, v => v.borderMain.BorderBrush)
                        .DisposeWith(d);
                    this.OneWayBind(ViewModel, vm => vm.BorderThickness, v => v.borderMain.BorderThickness)
                        .DisposeWith(d);
                    this.OneWayBind(ViewModel, vm => vm.BackgroundColor, v => v.borderInner.Background)
                        .DisposeWith(d);

                    this.BindCommand(ViewModel, vm => vm.RemoveAssignmentCommand, v => v.btnRemoveAssignment)
                        .DisposeWith(d);
                    this.BindCommand(ViewModel, vm => vm.ShowHideDeviceRangeCommand, v => v.btnDeviceInfo)
                        .DisposeWith(d);
                    this.BindCommand(ViewModel, vm => vm.RemoveDeviceFromListCommand, v => v.btnRemoveFromList)
                        .DisposeWith(d);

                    // This binding is two-way, so a change to the popup's IsOpen flows back into
                    // IsRangePopupVisible as well as the reverse.
                    this.Bind(ViewModel, vm => vm.IsRangePopupVisible, v => v.popDeviceRange.IsOpen)
                        .DisposeWith(d);

                    this.OneWayBind(ViewModel, vm => vm.DeviceRangeInfo, v => v.txtDeviceRange.Text)
                        .DisposeWith(d);
                    this.OneWayBind(ViewModel, vm => vm.DeviceInfo, v => v.chkDeviceModel.Content)
                        .DisposeWith(d);
                    // This binding is two-way: toggling the checkbox sets IsActive, which also
                    // drives the panel visibility and inner background bound just below.
                    this.Bind(ViewModel, vm => vm.IsActive, v => v.chkDeviceModel.IsChecked)
                        .DisposeWith(d);
                    this.OneWayBind(ViewModel, vm => vm.IsActive, v => v.gridPanel.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed)
                        .DisposeWith(d);
                    this.OneWayBind(ViewModel, vm => vm.IsActive, v => v.borderInner.Background, x => x ? Brushes.Transparent : Brushes.LightGray)
                        .DisposeWith(d);
                    this.OneWayBind(ViewModel, vm => vm.Channels, v => v.lstChannels.ItemsSource)
                        .DisposeWith(d);
                    this.Bind(ViewModel, vm => vm.GroupName, v => v.txtGroupName.Text)
                        .DisposeWith(d);
                    // SelectedIndex is two-way and indexes into GroupIndexes, which is bound as
                    // the combo's items two lines down.
                    this.Bind(ViewModel, vm => vm.SelectedGroupIndex, v => v.cmbGroups.SelectedIndex)
                        .DisposeWith(d);
                    this.OneWayBind(ViewModel, vm => vm.GroupIndexes, v => v.cmbGroups.ItemsSource)
                        .DisposeWith(d);
                    this.OneWayBind(ViewModel, vm => vm.InfoMessage, v => v.txtInfo.Text)
                        .DisposeWith(d);
                    this.OneWayBind(ViewModel, vm => vm.InfoForeground, v => v.txtInfo.Foreground)
                        .DisposeWith(d);
                    // The two converters here and below are opposites, so the info text and the
                    // progress bar never show together: while writing, txtInfo is collapsed and
                    // pbWriting is visible.
                    this.OneWayBind(ViewModel, vm => vm.IsProgressBarVisible, v => v.txtInfo.Visibility, x => x ? Visibility.Collapsed : Visibility.Visible)
                        .DisposeWith(d);
                    this.OneWayBind(ViewModel, vm => vm.IsProgressBarVisible, v => v.pbWriting.Visibility, x => x?Visibility.Visible : Visibility.Collapsed)
                        .DisposeWith(d);
                    // With Maximum taken from TotalCommandsToWrite and Value from WrittenCommands,
                    // 40 total and 10 written fills a quarter of the bar.
                    this.OneWayBind(ViewModel, vm => vm.TotalCommandsToWrite, v=> v.pbWriting.Maximum)
                        .DisposeWith(d);
                    this.OneWayBind(ViewModel, vm => vm.WrittenCommands, v => v.pbWriting.Value)
                        .DisposeWith(d);
                });
        }
    }
}
