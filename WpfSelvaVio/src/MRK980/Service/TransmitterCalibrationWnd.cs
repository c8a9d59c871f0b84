/*
 * Code-behind for a transmitter test window that connects a ReactiveUI view model to the window's
 * controls and manages the list of executed tests. The constructor creates the view model,
 * registers bindings that live only while the view is activated, gives the view model a
 * serial-filter callback, and attaches an empty XY series to the chart. When the window loads, the
 * device and chart are handed to the view model before it enters the page; when the window closes,
 * the view model leaves the page. Filtering by serial and sorting by column header both work on
 * the same default collection view of the test list.
 */
using System;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Abt.Controls.SciChart.Model.DataSeries;
using Aga.Controls.Tree;
using ReactiveUI;
using SeldeVo.MRK980;
using Wpf_SelvaVio.Helper;
using Wpf_SelvaVio.UC;

namespace Wpf_SelvaVio.MRK980.Service {
    /// <summary>
    /// Interaction logic for TransmitterCalibrationWnd.xaml
    /// </summary>
    public partial class TransmitterCalibrationWnd {

        /// <summary>
        /// The device is copied to the view model only in Window_Loaded, so it must be assigned
        /// before the window loads; assigning it afterwards does not reach the view model.
        /// </summary>
        public SeldeVo.MRK980.MRK980 Device { get; set; }

        public TransmitterCalibrationWnd() {
            InitializeComponent();
            // The view model must exist before the FilterTestBySerial assignment below, which
            // dereferences it right away rather than waiting for activation.
            ViewModel = new ServiceWndViewModel(this);

            // Every binding is registered inside WhenActivated and added to d, so the bindings
            // exist only while the view is activated and are disposed when it deactivates.
            this.WhenActivated(d => {
                // Service receiver
                this.OneWayBind(ViewModel, vm => vm.DeviceId, v => v.txtServiceDevice.Text).DisposeWith(d);
                // OneWayBind pushes view model values to the controls only; nothing typed in these
                // controls flows back.
                this.OneWayBind(ViewModel, vm => vm.Rx1Freq, v => v.txtRx1Freq.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.Rx2Freq, v => v.txtRx2Freq.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.Rx1Rssi, v => v.txtRx1Rssi.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.Rx2Rssi, v => v.txtRx2Rssi.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.Rx2RssiForeground, v => v.txtRx2Rssi.Foreground).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.Rx1Compander, v => v.txtRx1Compander.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.Rx2Compander, v => v.txtRx2Compander.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.Rx1Modulation, v => v.txtRx1Mod.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.Rx2Modulation, v => v.txtRx2Mod.Text).DisposeWith(d);

                // Device under test
                this.OneWayBind(ViewModel, vm => vm.IsDutSearchingWarningVisible, v => v.txtDutSearching.Visibility).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.IsDutDataVisible, v => v.gridDutData.Visibility).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.DutModel, v => v.txtDut.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.DutFwVersion, v => v.txtDutFw.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.DutFwForeground, v => v.txtDutFw.Foreground).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.DutHwRevision, v => v.txtDutHwRev.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.DutBand, v => v.txtDutBand.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.DutRange, v => v.txtDutRange.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.DutOptions, v => v.txtDutOptions.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.DutTunedFreq, v => v.txtDutFreq.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.DutModBw, v => v.txtDutMod.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.DutCompander, v => v.txtDutCompander.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.DutBatteryLevel, v => v.txtDutBattery.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.DutBatteryForeground, v => v.txtDutBattery.Foreground).DisposeWith(d);

                // Frequency response
                this.OneWayBind(ViewModel, vm => vm.FreqRespTestData.ResultState, v => v.txtTestFreqRespResult.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.FreqRespTestData.ResultColor, v => v.txtTestFreqRespResult.Foreground).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.FreqRespTestData.IsEnabled, v => v.chkTestFreqResp.IsEnabled).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.FreqRespTestData.IsSelected, v => v.chkTestFreqResp.IsChecked).DisposeWith(d);

                // Distortion
                this.OneWayBind(ViewModel, vm => vm.DistortionTestData.ResultState, v => v.txtTestDistorsionResult.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.DistortionTestData.ResultColor, v => v.txtTestDistorsionResult.Foreground).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.DistortionTestData.IsEnabled, v => v.chkTestDistorsion.IsEnabled).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.DistortionTestData.IsSelected, v => v.chkTestDistorsion.IsChecked).DisposeWith(d);

                // Not weighted S/N
                this.OneWayBind(ViewModel, vm => vm.NotWeightedSNTestData.ResultState, v => v.txtTestNotWeightedSNResult.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.NotWeightedSNTestData.ResultColor, v => v.txtTestNotWeightedSNResult.Foreground).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.NotWeightedSNTestData.IsEnabled, v => v.chkTestNotWeightedSN.IsEnabled).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.NotWeightedSNTestData.IsSelected, v => v.chkTestNotWeightedSN.IsChecked).DisposeWith(d);

                // Sub carrier modulation
                this.OneWayBind(ViewModel, vm => vm.SubCarrierModulationTestData.ResultState, v => v.txtTestSubCarrierModulationResult.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.SubCarrierModulationTestData.ResultColor, v => v.txtTestSubCarrierModulationResult.Foreground).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.SubCarrierModulationTestData.IsEnabled, v => v.chkTestSubCarrierModulation.IsEnabled).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierModulationTestData.IsSelected, v => v.chkTestSubCarrierModulation.IsChecked).DisposeWith(d);

                // Sub carrier calibration
                this.OneWayBind(ViewModel, vm => vm.SubCarrierCalibrationTestData.ResultState, v => v.txtTestSubCarrierCalibrationResult.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.SubCarrierCalibrationTestData.ResultColor, v => v.txtTestSubCarrierCalibrationResult.Foreground).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.SubCarrierCalibrationTestData.IsEnabled, v => v.chkTestSubCarrierCalibration.IsEnabled).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationTestData.IsSelected, v => v.chkTestSubCarrierCalibration.IsChecked).DisposeWith(d);
                // The frequency and deviation boxes are bound two ways, so values the user types
                // are written into SubCarrierCalibrationTestData and changes made by the view
                // model show up in the boxes.
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationTestData.SubCarrierFreq1, v => v.txtTestSubCarrierCalibrationFreq1.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationTestData.SubCarrierDev1, v => v.txtTestSubCarrierCalibrationDev1.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationTestData.SubCarrierFreq2, v => v.txtTestSubCarrierCalibrationFreq2.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationTestData.SubCarrierDev2, v => v.txtTestSubCarrierCalibrationDev2.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationTestData.SubCarrierFreq3, v => v.txtTestSubCarrierCalibrationFreq3.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationTestData.SubCarrierDev3, v => v.txtTestSubCarrierCalibrationDev3.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationTestData.SubCarrierFreq4, v => v.txtTestSubCarrierCalibrationFreq4.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationTestData.SubCarrierDev4, v => v.txtTestSubCarrierCalibrationDev4.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationTestData.SubCarrierFreq5, v => v.txtTestSubCarrierCalibrationFreq5.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationTestData.SubCarrierDev5, v => v.txtTestSubCarrierCalibrationDev5.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationTestData.SubCarrierFreq6, v => v.txtTestSubCarrierCalibrationFreq6.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationTestData.SubCarrierDev6, v => v.txtTestSubCarrierCalibrationDev6.Text).DisposeWith(d);

                // Sub carrier calibration verification
                this.Bind(ViewModel, vm => vm.SubCarrierModulationTestData.SubCarrierFreq1, v => v.txtTestSubCarrierCalVerFreq1.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierModulationTestData.SubCarrierDev1, v => v.txtTestSubCarrierCalVerDev1.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierModulationTestData.SubCarrierColor1, v => v.txtTestSubCarrierCalVerDev1.Foreground).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierModulationTestData.SubCarrierFreq2, v => v.txtTestSubCarrierCalVerFreq2.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierModulationTestData.SubCarrierDev2, v => v.txtTestSubCarrierCalVerDev2.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierModulationTestData.SubCarrierColor2, v => v.txtTestSubCarrierCalVerDev2.Foreground).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierModulationTestData.SubCarrierFreq3, v => v.txtTestSubCarrierCalVerFreq3.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierModulationTestData.SubCarrierDev3, v => v.txtTestSubCarrierCalVerDev3.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierModulationTestData.SubCarrierColor3, v => v.txtTestSubCarrierCalVerDev3.Foreground).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierModulationTestData.SubCarrierFreq4, v => v.txtTestSubCarrierCalVerFreq4.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierModulationTestData.SubCarrierDev4, v => v.txtTestSubCarrierCalVerDev4.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierModulationTestData.SubCarrierColor4, v => v.txtTestSubCarrierCalVerDev4.Foreground).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierModulationTestData.SubCarrierFreq5, v => v.txtTestSubCarrierCalVerFreq5.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierModulationTestData.SubCarrierDev5, v => v.txtTestSubCarrierCalVerDev5.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierModulationTestData.SubCarrierColor5, v => v.txtTestSubCarrierCalVerDev5.Foreground).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierModulationTestData.SubCarrierFreq6, v => v.txtTestSubCarrierCalVerFreq6.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierModulationTestData.SubCarrierDev6, v => v.txtTestSubCarrierCalVerDev6.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierModulationTestData.SubCarrierColor6, v => v.txtTestSubCarrierCalVerDev6.Foreground).DisposeWith(d);

                // Sub carrier calibration (un)
                this.OneWayBind(ViewModel, vm => vm.SubCarrierCalibrationUnTestData.ResultState, v => v.txtTestSubCarrierCalibrationUnResult.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.SubCarrierCalibrationUnTestData.ResultColor, v => v.txtTestSubCarrierCalibrationUnResult.Foreground).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.SubCarrierCalibrationUnTestData.IsEnabled, v => v.chkTestSubCarrierCalibrationUn.IsEnabled).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationUnTestData.IsSelected, v => v.chkTestSubCarrierCalibrationUn.IsChecked).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationUnTestData.SubCarrierFreq1, v => v.txtTestSubCarrierCalibrationUnFreq1.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationUnTestData.SubCarrierDev1, v => v.txtTestSubCarrierCalibrationUnDev1.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationUnTestData.SubCarrierColor1, v => v.txtTestSubCarrierCalibrationUnDev1.Foreground).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationUnTestData.SubCarrierFreq2, v => v.txtTestSubCarrierCalibrationUnFreq2.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationUnTestData.SubCarrierDev2, v => v.txtTestSubCarrierCalibrationUnDev2.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationUnTestData.SubCarrierColor2, v => v.txtTestSubCarrierCalibrationUnDev2.Foreground).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationUnTestData.SubCarrierFreq3, v => v.txtTestSubCarrierCalibrationUnFreq3.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationUnTestData.SubCarrierDev3, v => v.txtTestSubCarrierCalibrationUnDev3.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationUnTestData.SubCarrierColor3, v => v.txtTestSubCarrierCalibrationUnDev3.Foreground).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationUnTestData.SubCarrierFreq4, v => v.txtTestSubCarrierCalibrationUnFreq4.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationUnTestData.SubCarrierDev4, v => v.txtTestSubCarrierCalibrationUnDev4.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationUnTestData.SubCarrierColor4, v => v.txtTestSubCarrierCalibrationUnDev4.Foreground).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationUnTestData.SubCarrierFreq5, v => v.txtTestSubCarrierCalibrationUnFreq5.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationUnTestData.SubCarrierDev5, v => v.txtTestSubCarrierCalibrationUnDev5.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationUnTestData.SubCarrierColor5, v => v.txtTestSubCarrierCalibrationUnDev5.Foreground).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationUnTestData.SubCarrierFreq6, v => v.txtTestSubCarrierCalibrationUnFreq6.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationUnTestData.SubCarrierDev6, v => v.txtTestSubCarrierCalibrationUnDev6.Text).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SubCarrierCalibrationUnTestData.SubCarrierColor6, v => v.txtTestSubCarrierCalibrationUnDev6.Foreground).DisposeWith(d);

                // Commands and test list
                this.BindCommand(ViewModel, vm => vm.StartStopTests, v => v.btnStartTests).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.TestStartStopText, v => v.btnStartTests.Content).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.AreDutTestsAllowed, v => v.btnStartTests.IsEnabled).DisposeWith(d);
                // ExecutedTests becomes the list's ItemsSource. FilterTestsBySerial and Sort both
                // act on the default collection view of this source, so a filter and a sort can be
                // applied together.
                this.OneWayBind(ViewModel, vm => vm.ExecutedTests, v => v.lvwTests.ItemsSource).DisposeWith(d);
            });

            // The view model can filter the list through this delegate without referring to the
            // ListView itself.
            ViewModel.FilterTestBySerial = FilterTestsBySerial;

            // A new empty double/double series replaces the data series of the chart's first
            // renderable series, so the chart must already define at least one. The same chart is
            // later handed to the view model in Window_Loaded.
            var dataSeries = new XyDataSeries<double, double>();
            _graph.RenderableSeries[0].DataSeries = dataSeries;
        }

        #region Private_Methods
        /// <summary>
        /// The last clicked header and its sort state are kept across clicks so that a repeated
        /// click on the same header can step to the next sort direction.
        /// </summary>
        private SortedGridViewColumnHeader _lastHeaderClicked = null;
        private ListSort _lastSort = ListSort.None;
        /// <summary>
        /// This holds the current filter text that UserFilter reads each time the view re-evaluates
        /// its items.
        /// </summary>
        private string _serial;
        //=====================================================================
        //
        private void FilterTestsBySerial(string serial) {
            // The serial is stored first, and then UserFilter is installed on the default view and
            // the view is refreshed. If the list has no source yet, the view is null and only the
            // serial is kept; nothing is filtered until this runs again after the source is set.
            // Any exception is logged and not rethrown.
            try {
                _serial = serial;
                var view = (CollectionView)CollectionViewSource.GetDefaultView(lvwTests.ItemsSource);
                if (view != null) {
                    view.Filter = UserFilter;
                    // Refresh makes the view run UserFilter again over every item, which picks up
                    // the new _serial. Calling this repeatedly only reinstalls the same predicate.
                    CollectionViewSource.GetDefaultView(lvwTests.ItemsSource).Refresh();
                }
            } catch (Exception error) { Log.WriteStringToLog(error, "FilterTestsBySerial"); }
        }

        /// <summary>
        /// A null or empty serial lets every item through. Otherwise an item passes when its Serial
        /// contains the filter text anywhere, ignoring case: for example, filter "ab12" keeps a
        /// record whose Serial is "XAB123". Items are treated as TestExecutionRecord.
        /// </summary>
        private bool UserFilter(object item) {
            if (string.IsNullOrEmpty(_serial))
                return true;
            else
                return (item as TestExecutionRecord).Serial.IndexOf(_serial, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Returns Visible for true and Collapsed for false. Collapsed elements take no layout
        /// space, unlike Hidden ones.
        /// </summary>
        private Visibility ViewModelToViewTestVisibilityConverterFunction(bool visible) {
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region Interface_Methods
        /// <summary>
        /// The device and chart must be handed to the view model before EnterPage runs, so this
        /// assignment order matters.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            ViewModel.Device = Device;
            ViewModel.Graph = _graph;
            ViewModel.EnterPage();
        }

        /// <summary>
        /// The view model is told to leave the page whenever closing starts. Nothing here cancels
        /// the close.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e) {
            ViewModel.ExitPage();
        }

        /// <summary>
        /// The list would otherwise handle the wheel itself. Instead, the wheel delta is forwarded
        /// to the ScrollViewer that UI.TryFindParent finds from lvwTests. For example, a notch up
        /// with Delta 120 lowers the vertical offset by 120, which moves the view up. The event is
        /// marked handled even when no ScrollViewer is found.
        /// </summary>
        private void LvwTests_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            var scrollViewer = UI.TryFindParent<ScrollViewer>(lvwTests);
            scrollViewer?.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }
        #endregion

        #region GridViewSorting
        /// <summary>
        /// Clicking a header sorts the list in a fixed cycle. A header different from the last one
        /// clicked starts at Ascending. Clicking the same header again steps None to Ascending,
        /// Ascending to Descending, and Descending back to None. Clicks on the padding header after
        /// the last column are ignored.
        /// </summary>
        protected void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e) {
            // Only clicks raised by a ListView are handled; any other sender returns without
            // changing any state.
            if (!(sender is ListView listView))
                return;

            ListSort sort = ListSort.None;
            SortedGridViewColumnHeader headerClicked =
              e.OriginalSource as SortedGridViewColumnHeader;

            if ((headerClicked != null) &&
              (headerClicked.Role != GridViewColumnHeaderRole.Padding)) {
                if (headerClicked != _lastHeaderClicked) {
                    sort = ListSort.Ascending;
                } else {
                    switch (_lastSort) {
                    case ListSort.None:
                        sort = ListSort.Ascending;
                        break;

                    case ListSort.Ascending:
                        sort = ListSort.Descending;
                        break;

                    case ListSort.Descending:
                        sort = ListSort.None;
                        break;
                    }
                }

                // The sort property name comes from the column's DisplayMemberBinding path when
                // there is one. If the binding exists but its path string is null, the header text
                // is used instead. Columns without such a binding use the SortPropertyName
                // attached property on the header.
                Binding columnBinding = headerClicked.Column.DisplayMemberBinding as Binding;
                string sortBy = null;


                if (columnBinding != null && columnBinding.Path != null) {
                    if (columnBinding.Path.Path != null)
                        sortBy = columnBinding.Path.Path;
                    else
                        sortBy = (string)headerClicked.Column.Header;
                } else {
                    // Get the sort column attached property.
                    sortBy = headerClicked.GetValue(GridViewColumnAttachedProperties.SortPropertyNameProperty) as string;
                }

                // If no name is found, or if Sort fails, the method returns before updating any
                // header or stored state. The arrow and _lastSort then stay as they were, and the
                // next click computes its direction from that old state.
                if (!string.IsNullOrEmpty(sortBy)) {
                    if (!Sort(sortBy, sort, sender as ListView))
                        return;

                } else {
                    // No sort property is set so don't sort.
                    return;
                }

                // The direction is shown on the clicked header, and the previously clicked header
                // is reset to None, so at most one header shows a direction at a time.
                headerClicked.SortDirection = sort;

                if ((_lastHeaderClicked != null) && (_lastHeaderClicked != headerClicked)) {
                    _lastHeaderClicked.SortDirection = ListSort.None;
                }

                // These are stored only after a successful sort so that the next click cycles from
                // the state actually applied.
                _lastHeaderClicked = headerClicked;
                _lastSort = sort;
            }
        }

        /// <summary>
        /// Existing sort descriptions are always cleared first, so only one column sorts at a time,
        /// and None leaves the view in source order. For example, sortBy "Serial" with Ascending
        /// leaves exactly one SortDescription("Serial", Ascending). Because this is the same
        /// default view that FilterTestsBySerial uses, any active serial filter stays in place.
        /// Exceptions are logged and reported as false.
        /// </summary>
        private bool Sort(string sortBy, ListSort sort, ListView listView) {
            try {
                ICollectionView dataView =
                  CollectionViewSource.GetDefaultView(listView.ItemsSource);
                dataView.SortDescriptions.Clear();
                if (sort != ListSort.None)
                    dataView.SortDescriptions.Add(new SortDescription(sortBy,
                        sort == ListSort.Ascending ?
                        ListSortDirection.Ascending : ListSortDirection.Descending));
                // Refresh reapplies both the new sort descriptions and the view's current filter
                // in a single pass.
                dataView.Refresh();
                return true;
            } catch (Exception error) { Log.WriteStringToLog(error, "Sort"); return false; }
        }
        #endregion

    }
}
