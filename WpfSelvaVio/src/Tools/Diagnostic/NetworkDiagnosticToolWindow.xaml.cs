/*
 * Shows a diagnostic window over the active devices, binding a view model's device list,
 * acquisition state, window-time choice, progress and response timeout to the controls, and wiring
 * buttons to its commands each time the window is activated. Filtering goes through an
 * interaction: the view model passes the allowed devices, the window opens a modal search dialog,
 * and the dialog's selection or null is sent back. Clicking a sortable column header moves that
 * column through ascending, descending and none. The comparer class then reorders the view model's
 * device collection in place. The last clicked header and its direction are kept between clicks,
 * so each click's result depends on the one before.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Aga.Controls.Tree;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Wpf_SelvaVio.Tools.Diagnostic.ViewModels;
using Wpf_SelvaVio.UC;

namespace Wpf_SelvaVio.Tools.Diagnostic
{
    /// <summary>
    /// Interaction logic for NetworkDiagnosticToolWindow.xaml
    /// </summary>
    public partial class NetworkDiagnosticToolWindow : ReactiveWindow<Wpf_SelvaVio.Tools.Diagnostic.ViewModels.NetworkDiagnosticToolViewModel>
    {
        /// <summary>
        /// Header of the column sorted last; it is reset to no direction when a different column is
        /// clicked.
        /// </summary>
        private SortedGridViewColumnHeader _lastHeaderClicked;
        /// <summary>
        /// Direction applied on the last successful click; only used when the same header is
        /// clicked again.
        /// </summary>
        private ListSort _lastSort;

        public NetworkDiagnosticToolWindow()
        {
            InitializeComponent();

            // The view model is created before activation so that the bindings registered in
            // WhenActivated already have a target.
            ViewModel = new Wpf_SelvaVio.Tools.Diagnostic.ViewModels.NetworkDiagnosticToolViewModel(DevicesManager.Instance.ActiveDevices);
            // Everything added to d is disposed when the window deactivates and set up again on
            // the next activation.
            this.WhenActivated(d =>
            {
                this.OneWayBind(ViewModel, vm => vm.Devices, v => v.lstDevices.ItemsSource).DisposeWith(d);
                // Start and Stop swap visibility on the same flag; Hidden rather than Collapsed
                // keeps their layout space reserved.
                this.OneWayBind(ViewModel, vm => vm.IsAcquisitionRunning, v => v.btnStart.Visibility, x => x ? Visibility.Hidden : Visibility.Visible).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.IsAcquisitionRunning, v => v.btnStop.Visibility, x => x ? Visibility.Visible : Visibility.Hidden).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.WindowTimeItems, v => v.cmbWindowTime.ItemsSource).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SelectedWindowTimeIndex, v => v.cmbWindowTime.SelectedIndex).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.IsAcquisitionRunning, v => v.cmbWindowTime.IsEnabled, x => !x).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.IsAcquisitionRunning, v => v.btnFilter.IsEnabled, x => !x).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.IsAcquisitionRunning, v => v.pbAnalisys.Visibility, x => x ? Visibility.Visible : Visibility.Hidden).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.AnalysisWindowPercentage, v => v.pbAnalisys.Value).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.CommonResponseTimeout, v => v.nudCommonResponseTimeout.Value).DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.FilterDevicesCommand, v => v.btnFilter).DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.SelectAllCommand, v => v.btnSelectAll).DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.DeselectAllCommand, v => v.btnDeselectAll).DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.StartAcquisitionCommand, v => v.btnStart).DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.StopAcquisitionCommand, v => v.btnStop).DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.ApplyResponseTimeoutToAllCommand, v => v.btnApplyResponseTimeoutToAll).DisposeWith(d);

                // Answers the view model's filter request with a modal dialog owned by this window
                // and centred on it.
                ViewModel.FilterDevicesInteraction.RegisterHandler(interaction =>
                {
                    DeviceSearchWnd dlg = new DeviceSearchWnd
                    {
                        AllowedDevices = interaction.Input,
                        Owner = this,
                        ShowInTaskbar = false,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };

                    if (dlg.ShowDialog() == true)
                    {
                        interaction.SetOutput(dlg.SelectedDevices);
                    }
                    else
                    {
                        // Any result other than true, such as cancel or closing the dialog,
                        // returns null instead of a selection.
                        interaction.SetOutput(null);
                    }
                });

                // Set after the bindings exist so that the two-way binding pushes the choice to
                // the combo box on each activation.
                ViewModel.SelectedWindowTimeIndex = 3;
            });
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // The view model is disposed once the window has closed; the null check covers a
            // window whose view model was never set.
            ViewModel?.Dispose();
        }

        private void DeviceList_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the preview event handled also stops the bubbling right-button-up, so the
            // list never gets the release of a right click.
            e.Handled = true;
        }

        /// Per evitare che lo scrollviewer scrolli in modo molto fastidioso durante la selezione di una riga che non è interamente visibile all'interno delusa
        /// dataGrid, blocco nel modo più semplice la chiamata al requestbringIntio del controllo attivo (la riga selezionata)
        protected void ScrollViewer_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }

        #region mostre colonne alkla WPF e implementara relativi metodi di ordinamento

        protected void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            // Only clicks routed through a ListView are handled.
            if (!(sender is ListView))
                return;

            // A click from any other element casts to null and is ignored by the check below.
            var headerClicked = e.OriginalSource as SortedGridViewColumnHeader;
            ListSort newSort;

            // exclude thumb column and non-clickable column
            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                // define the new sort column
                if (!ReferenceEquals(headerClicked, _lastHeaderClicked)) // column changed
                    newSort = ListSort.Ascending;
                else
                {
                    // Clicking the same header again cycles through Ascending, then Descending,
                    // then None, then Ascending.
                    switch (_lastSort)
                    {
                        case ListSort.Ascending: newSort = ListSort.Descending; break;
                        case ListSort.Descending: newSort = ListSort.None; break;
                        case ListSort.None: newSort = ListSort.Ascending; break;

                        // Any other stored value restarts the cycle from None.
                        default: newSort = ListSort.None; break;
                    } // switch
                } // if

                // sort the list
                var sortBy = GridViewColumnAttachedProperties.GetSortPropertyName(headerClicked);
                // A header without a sort property name does nothing, and the remembered state
                // stays unchanged.
                if (!String.IsNullOrEmpty(sortBy))
                {
                    // If sorting fails, the header and the remembered sort are not updated, so the
                    // next click on it tries the same direction again.
                    if (!Sort(sortBy, newSort, sender as ListView))
                        return;
                }
                else
                    return; // unknown sort column

                // reset info on the previous sorted column
                headerClicked.SortDirection = newSort;
                // Only one header shows a direction at a time; the previous one is cleared when
                // the column changes.
                if (_lastHeaderClicked != null && !ReferenceEquals(_lastHeaderClicked, headerClicked))
                    _lastHeaderClicked.SortDirection = ListSort.None;

                // remember this sort
                _lastHeaderClicked = headerClicked;
                _lastSort = newSort;
            } // if
        } // GridViewColumnHeaderClickedHandler

        /// <summary>
        /// Reorders ViewModel.Devices in place. It returns false only when an exception was caught
        /// and logged, and the listView argument is not used.
        /// </summary>
        private bool Sort(string sortBy, ListSort sort, ListView listView)
        {
            try
            {
                // None does not restore any earlier order: the rows keep whatever order they
                // already have.
                if (sort == ListSort.None)
                    return true; // no sorting

                // The items are copied to an array before the collection is cleared; sorting the
                // copy keeps the same instances to add back.
                var sortedArray = ViewModel.Devices.ToArray();
                Array.Sort(sortedArray, new MyDataItemComparer(sort, sortBy));

                // Clearing and re-adding in sorted order keeps the same collection instance that
                // is bound to the ListView.
                ViewModel.Devices.Clear();
                foreach (object o in sortedArray)
                    ViewModel.Devices.Add((DeviceUnderDiagnosticViewModel)o);
                
                return true;
            } // try
            catch (Exception exc)
            {
                Log.WriteStringToLog(exc, "Sort");
                return false;
            } // catch
        } // Sort

        #endregion
    } // NetworkDiagnosticToolWindow

    /// <summary>
    /// classe interna per comparare due DataItem a scopo di riordino delle righe della
    /// ListView.
    /// </summary>
    public class MyDataItemComparer : IComparer
    {
        /// <summary>
        /// Direction and property name are fixed for the comparer's lifetime; a new comparer is
        /// built for each sort.
        /// </summary>
        private ListSort _sort;
        private string _property;

        public MyDataItemComparer(ListSort sort, string property)
        {
            _sort = sort;
            _property = property;
        } // MyDataItemComparer

        public int Compare(object x, object y)
        {
            // With None every pair compares equal.
            if (_sort == ListSort.None)
                return 0;

            if (x is DeviceUnderDiagnosticViewModel device1)
            {
                if (y is DeviceUnderDiagnosticViewModel device2)
                {
                    return CompareDeviceProperty(device1, device2);
                }
            }

            // Any object that is not a DeviceUnderDiagnosticViewModel compares equal to
            // everything.
            return 0;
        } // Compare

        private int CompareDeviceProperty(DeviceUnderDiagnosticViewModel device1, DeviceUnderDiagnosticViewModel device2)
        {
            int result;
            switch (_property)
            {
                // The literal case names must match the SortPropertyName set on the column
                // headers, or the comparison returns 0.
                case "Serial": result = String.Compare(device1.ManagedDevice.Serial, device2.ManagedDevice.Serial, StringComparison.InvariantCulture); break;
                case "Model": result = String.Compare(device1.ManagedDevice.Model, device2.ManagedDevice.Model, StringComparison.InvariantCulture); break;
                // Both remote IPs and both ports are passed to the extension's Compare, so the
                // ordering is defined there.
                case "Link": result = Norberio.Common.Extensions.IPAddressExtensions.Compare(device1.ManagedDevice.ConnectionData.Eth.RemoteIP, device2.ManagedDevice.ConnectionData.Eth.RemoteIP, device1.ManagedDevice.ConnectionData.Eth.IpPort, device2.ManagedDevice.ConnectionData.Eth.IpPort); break;
                case "Minimum": result = device1.Statistic.Minimum.CompareTo(device2.Statistic.Minimum); break;
                case "Average": result = device1.Statistic.Mean.CompareTo(device2.Statistic.Mean); break;
                case "Maximum": result = device1.Statistic.Maximum.CompareTo(device2.Statistic.Maximum); break;
                case "StdDev": result = device1.Statistic.StandardDeviation.CompareTo(device2.Statistic.StandardDeviation); break;
                // These cases use nameof, so they follow the view model's property names; the
                // other cases are literal strings.
                case nameof(DeviceUnderDiagnosticViewModel.ConnectionsLost): result = device1.ConnectionsLost.CompareTo(device2.ConnectionsLost); break;
                case nameof(DeviceUnderDiagnosticViewModel.ResponseTimeout): result = device1.ResponseTimeout.CompareTo(device2.ResponseTimeout); break;
                case "Timeouts": result = device1.TimeoutCount.CompareTo(device2.TimeoutCount); break;
                // An unknown property returns 0 before direction is applied, so it is equal in
                // either direction.
                default: return 0; // unknown property
            } // switch
            // Example: Minimum values 5 and 8 give a negative result, so 5 sorts first in
            // ascending order; in descending order the result is negated to positive and 8 comes
            // first.
            if (_sort == ListSort.Ascending)
                return result;
            return -result;
        } // CompareDeviceProperty
    } // MyDataItemComparer
} // Wpf_SelvaVio.Tools.Diagnostic
