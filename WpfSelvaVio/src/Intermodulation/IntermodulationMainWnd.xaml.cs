/*
 * Code-behind for the intermodulation window. It builds the view model and a chart manager on
 * construction, then keeps the combo boxes and the view model's data in step in both directions.
 * It runs the solution calculation on a background thread and adds each result as a new solutions
 * table. Solutions dragged from those tables can be dropped onto connected devices to assign
 * channels. The values MainWindow restores must be set through the public properties before the
 * window loads, because Window_Loaded reads them once. SaveControls must run before MainWindow
 * reads them back. Range, frequency, scan and coordination dialogs send their results to the
 * SolutionRangeManager, the view model's collections or the chart.
 */
using DynamicData;
using DynamicData.Binding;
using Path = System.IO.Path;
using Serilog;
using Splat;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.Intermodulation.Models;
using Wpf_SelvaVio.Intermodulation.ViewModels;
using Wpf_SelvaVio.UC;
using Xceed.Wpf.Toolkit;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using ColorPicker = Xceed.Wpf.Toolkit.ColorPicker;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using Wpf_SelvaVio.Frequency_Tool;


namespace Wpf_SelvaVio.Intermodulation
{
    /// <summary>
    /// Wpf_SelvaVio.Intermodulation.IntermodulationMainWnd 的交互逻辑
    /// </summary>
    public partial class IntermodulationMainWnd : ReactiveUI.ReactiveWindow<Wpf_SelvaVio.Intermodulation.ViewModels.IntermodulationMainWndViewModel>
    {
        /// <summary>
        /// Drag-and-drop format of solutions dragged from a solutions table (FrequencyDragData).
        /// </summary>
        public const string DRAG_ASSIGN_FREQ = "DRAG_ASSIGN_FREQ"; // layout not in the code: the format name is the constant's name
        /// <summary>
        /// Rebuilt on each TV channels click as a single entry keyed by the selected region's name,
        /// holding the region's channel ranges.
        /// </summary>
        private Dictionary<String, List<RangeFreq>> _ChannelsFreq;
        /// <summary>
        /// Exclusion list last accepted in FreqInclusionRangeWnd, handed back to it on the next
        /// opening; null until the first accepted dialog, when an empty list is passed instead.
        /// </summary>
        private List<RangeFreq> _AvoidEditRange;
        /// <summary>
        /// Frequencies of the latest successful calculation, converted from the solutions' Hz
        /// values by DataConverter.FreqHzToMHz; its count is shown in the status line.
        /// </summary>
        private List<double> ListFreqFoundMhz;
        private int _SpuriousSelValue;
        /// <summary>
        /// Index into ProtectionLevelItems; SaveControls stores -1 when the selected level is not
        /// in the list, and Window_Loaded then leaves the selection unchanged.
        /// </summary>
        private int _ProtectionSelValue;
        private int _ChCenterSelValue;
        private int _ChIncrValue;
        /// <summary>
        /// ChCenterIndex stores its value in this field. _CenterChIndex below is a separate field,
        /// so writing one never changes the other.
        /// </summary>
        private int _ChCenterIndex;
        /// <summary>
        /// Window_Loaded maps this pair to DigitalTvIntergap: Only when this is set, otherwise
        /// First when _IntergFirst is set, otherwise No.
        /// </summary>
        private bool _IntergOnly;
        private bool _IntergFirst;
        private bool _CenterCh;
        /// <summary>
        /// Counts successful calculations only, so a failed run does not use up a number in the
        /// status text.
        /// </summary>
        private int _itercount = 0 ;
        /// <summary>
        /// Kept so that a click while this thread is still alive is ignored instead of starting a
        /// second calculation.
        /// </summary>
        private Thread _threadRunCalculation;
        /// <summary>
        /// Engine of the most recently started calculation; replaced on every calculate click.
        /// </summary>
        private Intermodulation _ActiveInterm = null;
        private int _CenterChIndex;
        private int _CenterChIncr;
        /// <summary>
        /// Inclusion list shared by both range dialogs: btnRanges_Click replaces it, and
        /// btnTvChannels_Click passes it in and replaces it as well.
        /// </summary>
        List<RangeFreq> RetSolutionsRanges;
        /// <summary>
        /// Set only by btnRanges_Click; the TV channels dialog uses _AvoidEditRange instead.
        /// </summary>
        List<RangeFreq> RetAvoidRanges;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The event is raised only when at least one handler is attached; with none, the call does
        /// nothing.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        private DispatcherTimer _tmrInitDevices;
        private WindowOpenData _wodTvChannels = null;
        private WindowOpenData _wodUserRanges = null;
        private WindowOpenData _wodCustomProtectionLevel = null;
        
        private FrequencyDragAdorner _dragAdorner;
        private AdornerLayer _layer;
        /// <summary>
        /// Overwritten on every DragOver and Drop with the FrequencyDragData carried by the drag,
        /// or null when the drag carries another format.
        /// </summary>
        private FrequencyDragData _dragData;
        /// <summary>
        /// Channel under the pointer from DropTarget; null when the pointer is over a device but
        /// not over one of its channels.
        /// </summary>
        private DeviceControllerChannelViewModel _dragTargetChannel;
        private System.Windows.Point _startReorderDragPosition;
        private Abt.Controls.SciChart.IViewportManager _viewportManager;
        /// <summary>
        /// Display name of the selected region, used as the TV channels dialog's key; empty until a
        /// region is selected, and the TV channels button does nothing while it is empty.
        /// </summary>
        private string SelRegion;

        public IntermodulationMainWnd()
        {
            InitializeComponent();
            // The same instance serves as both DataContext and ViewModel, so XAML bindings and the
            // code here work on one view model.
            DataContext = ViewModel = new IntermodulationMainWndViewModel();

            // The chart manager draws on the window's two surfaces and answers the solutions'
            // noise level from the loaded scan.
            var chartManager = new SciChartManager(sciChart, sciOverview) { ViewModel = ViewModel };
            ViewModel.ChartManager = chartManager;
            // Registers this window's chart manager as the INoiseLevelOnScanGetter constant in
            // Splat's locator.
            Locator.CurrentMutable.RegisterConstant<INoiseLevelOnScanGetter>(chartManager);
            // ChartInit runs after the manager's ViewModel is assigned in the initializer above.
            chartManager.ChartInit();

            // Any change to Calculations (an added result or a removed one) rebuilds the whole
            // tables panel.
            ViewModel.Calculations.CollectionChanged += (s, e) => UpdateCalculationsView();
        }

        /// <summary>
        /// Applies the values MainWindow restored (protection level, TV intergap), shows the
        /// settings, the calculation ranges and the connected devices.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IInterModulationData data = ViewModel.Data;
            // The bounds check skips -1 from SaveControls and any restored index that no longer
            // fits the list.
            if (_ProtectionSelValue >= 0 && _ProtectionSelValue < data.ProtectionLevelItems.Count)
                data.SelectedProtectionLevel = data.ProtectionLevelItems[_ProtectionSelValue];
            // When both flags are set, Only takes precedence over First.
            data.DigitalTvIntergap = _IntergOnly ? DigitalTvIntergap.Only : (_IntergFirst ? DigitalTvIntergap.First : DigitalTvIntergap.No);

            // Setting cmbRegion.SelectedItem here raises cmbRegion_SelectionChanged when the item
            // changes, which loads and draws the region's TV channels.
            ShowSettings();
            ViewModel.SolutionRangeManager.UpdateWorkRange(ViewModel.WorkingRangeMinimum, ViewModel.WorkingRangeMaximum);
            RefreshDevices();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Iterating over a ToList copy lets RemoveMe change Devices without breaking the loop.
            foreach (DeviceControllerViewModel device in ViewModel.Devices.ToList())
                ViewModel.RemoveMe(device);
        }

        /// <summary>
        /// The selections that have no binding of their own follow the data (also after a
        /// coordination file is loaded).
        /// </summary>
        private void ShowSettings()
        {
            IInterModulationData data = ViewModel.Data;
            // The profile combo lists its items one position ahead of the enum value, so index =
            // value + 1; for example, value 2 selects the third item.
            // cmbDeviceProfile_SelectionChanged subtracts the 1 again.
            cmbDeviceProfile.SelectedIndex = (int)data.DeviceConstraint + 1;
            // In these two combos the item index equals the enum value.
            cmbTvIntergap.SelectedIndex = (int)data.DigitalTvIntergap;
            cmbScanYAxis.SelectedIndex = (int)data.ScanYAxis;
            // Falls back to the first region when none matches SelectedRegion, and to null when
            // the list is empty.
            cmbRegion.SelectedItem = data.AvailableRegions.FirstOrDefault(x => x.Region.Region == data.SelectedRegion) ?? data.AvailableRegions.FirstOrDefault();
        }

        /// <summary>
        /// Called by MainWindow when the window closes, before it reads the values below back:
        /// the protection level and the TV intergap go into them; the others keep what was given.
        /// </summary>
        public void SaveControls()
        {
            IInterModulationData data = ViewModel.Data;
            // IndexOf returns -1 when the selected level is not among the items.
            _ProtectionSelValue = data.ProtectionLevelItems.IndexOf(data.SelectedProtectionLevel);
            _IntergOnly = data.DigitalTvIntergap == DigitalTvIntergap.Only;
            _IntergFirst = data.DigitalTvIntergap == DigitalTvIntergap.First;
        }

        #region Settings

        private void cmbDeviceProfile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 while nothing is selected, and that case is skipped.
            if (cmbDeviceProfile.SelectedIndex >= 0)
                ViewModel.Data.DeviceConstraint = (DeviceConstraint)(cmbDeviceProfile.SelectedIndex - 1);
        }

        private void cmbTvIntergap_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbTvIntergap.SelectedIndex >= 0)
                ViewModel.Data.DigitalTvIntergap = (DigitalTvIntergap)cmbTvIntergap.SelectedIndex;
        }

        private void cmbScanYAxis_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbScanYAxis.SelectedIndex >= 0)
            {
                ViewModel.Data.ScanYAxis = (ScanYAxis)cmbScanYAxis.SelectedIndex;
                // The chart's y view is switched right away to the new axis mode.
                ViewModel.ChartManager.SetYView(ViewModel.Data.ScanYAxis);
            }
        }

        /// <summary>
        /// The region's TV channels are the ones the calculation may use (a deselected channel is
        /// avoided) and limit it to the region's allowed ranges.
        /// </summary>
        private void cmbRegion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbRegion.SelectedItem is RegionViewModel region)
            {
                // The data keeps the region identifier, while SelRegion below keeps the display
                // name.
                ViewModel.Data.SelectedRegion = region.Region.Region;
                SelRegion = region.Name;
                // The channels are updated before they are drawn, so ShowTvChannels draws the new
                // region's channels.
                ViewModel.SolutionRangeManager.UpdateTvChannels(region.Region);
                ShowTvChannels();
            }
        }

        private void chkShowTvChannels_Click(object sender, RoutedEventArgs e)
        {
            ShowTvChannels();
        }

        private void ShowTvChannels()
        {
            // Existing channels are always removed first, so turning the option off clears them
            // and turning it on never draws them twice.
            ViewModel.ChartManager.RemoveTvChannels();
            if (ViewModel.Data.ShowTvChannels)
            {
                // Each channel is drawn across the chart's full y-axis span.
                foreach (TvChViewModel channel in ViewModel.SolutionRangeManager.TvChannels.Items)
                    ViewModel.ChartManager.AddTvChannel(channel, ViewModel.ChartManager.YAxisMin, ViewModel.ChartManager.YAxisMax);
            }
        }

        private void chkShowSolutionFrequency_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ChartManager.ShowSolutionFrequency(ViewModel.Data.ShowSolutionFrequency);
        }

        #endregion

        #region Calculation

        /// <summary>
        /// Calculates the frequencies of the device profile in the calculation ranges, off the UI
        /// thread; the result is shown as a new calculation.
        /// </summary>
        private void btnCalculate_Click(object sender, RoutedEventArgs e)
        {
            // A click while a calculation thread is still running is ignored; the button is also
            // disabled until ShowCalculation runs.
            if (_threadRunCalculation != null && _threadRunCalculation.IsAlive)
                return;

            IInterModulationData data = ViewModel.Data;
            // With a custom protection level, the custom criteria are reset before the calculation
            // reads its thresholds.
            if (data.SelectedProtectionLevel?.Level == ProtectionLevel.Custom)
                data.ResetCustomFrequencyCriteria();

            DeviceConstraint profile = data.DeviceConstraint;
            // Each group holds 4 frequencies plus the spares; for example, SpareSolutions 2 gives
            // groups of 6.
            int groupSize = 4 + data.SpareSolutions;
            // With the MCR54 profile the count is units times group size, so 3 units with groups
            // of 6 ask for 18 frequencies. NONE uses RequiredNoneProfileSolutions, and any other
            // profile uses DesiredSolutions.
            int count = profile == DeviceConstraint.MCR54_32MHz ? data.NumberOfMcr54 * groupSize
                : (profile == DeviceConstraint.NONE ? data.RequiredNoneProfileSolutions : data.DesiredSolutions);
            // Ranges are given in MHz and the engine works in kHz, so 470 to 790 MHz becomes
            // 470000 to 790000 kHz.
            List<RangeFreq> rangesKHz = ViewModel.SolutionRangeManager.CalculationRanges
                .Select(r => new RangeFreq(r.Name, r.StartFreq * 1000.0, r.StopFreq * 1000.0)).ToList();
            // Step in kHz; for example, 0.025 MHz becomes 25 kHz.
            double stepKHz = ViewModel.FrequencyStep * 1000.0;
            // The loaded scan (dBµV, as loaded) copied for the calculation thread.
            double[] scanMHz = ViewModel.ChartManager.RawScanData?.XValues.ToArray();
            double[] scanLevels = ViewModel.ChartManager.RawScanData?.YValues.ToArray();

            _ActiveInterm = new Intermodulation
            {
                Spread_Ch32 = data.InterMod2Tx,
                Spread_Ch33 = data.InterMod3Tx,
                CarrierSpacing = data.OtherCarrier,
                AvoidCarrier = data.AvoidCarrier,
                ScanLevel = scanMHz == null || scanMHz.Length == 0 ? null : (Func<double, double?>)(fKHz => ScanLevelAt(scanMHz, scanLevels, fKHz / 1000.0)),
                ExclusionThreshold = data.GetExclusionThreshold_dBuV()
            };
            // Imposed and avoided frequencies are registered on the engine before the thread
            // starts.
            foreach (FrequencyViewModel imposed in ViewModel.ImposedFrequencies)
                _ActiveInterm.AddSolution(imposed.FrequencyKHz);
            foreach (FrequencyViewModel avoided in ViewModel.AvoidedFrequencies)
                _ActiveInterm.AddAvoided(avoided.FrequencyKHz);

            // The thread captures this local, so a later click that replaces _ActiveInterm does
            // not change the running calculation.
            Intermodulation interm = _ActiveInterm;
            btnCalculate.IsEnabled = false;
            txtStatus.Text = "Calculating...";
            _threadRunCalculation = new Thread(() =>
            {
                SolutionsCalculation calculation = null;
                Exception error = null;
                try
                {
                    // Any exception from CalcSolutions is caught and carried to the UI instead of
                    // escaping the thread.
                    calculation = interm.CalcSolutions(profile, rangesKHz, stepKHz, count, groupSize);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                // ShowCalculation touches controls, so it is posted to the window's Dispatcher
                // rather than called from this thread.
                Dispatcher.BeginInvoke(new Action(() => ShowCalculation(calculation, error, count)));
            })
            { IsBackground = true, Name = "Intermodulation calculation" };
            _threadRunCalculation.Start();
        }

        /// <summary>
        /// The scan level at a frequency, interpolated between its two nearest points as
        /// SciChartManager.GetNoiseLevelOnFrequency does; null outside the scan.
        /// </summary>
        private static double? ScanLevelAt(double[] xMHz, double[] levels, double fMHz)
        {
            // BinarySearch needs xMHz in ascending order; a non-negative result is an exact match.
            int i = Array.BinarySearch(xMHz, fMHz);
            if (i >= 0)
                return levels[i];
            // The complement gives the index of the first point above fMHz.
            i = ~i;
            // A frequency below the first point or above the last one has no neighbour on one
            // side.
            if (i == 0 || i == xMHz.Length)
                return null;
            // Linear interpolation: with points 100 and 101 MHz at 20 and 30, f = 100.25 gives
            // (20·0.75 + 30·0.25) / 1 = 22.5.
            return (levels[i - 1] * (xMHz[i] - fMHz) + levels[i] * (fMHz - xMHz[i - 1])) / (xMHz[i] - xMHz[i - 1]);
        }

        private void ShowCalculation(SolutionsCalculation calculation, Exception error, int count)
        {
            // The button is re-enabled on both the error path and the success path.
            btnCalculate.IsEnabled = true;
            if (error != null)
            {
                Log.WriteStringToLog(error, "Intermodulation calculation");
                txtStatus.Text = error.Message;
                return;
            }

            // Incremented only after a successful run, so failed runs leave the numbering
            // unchanged.
            _itercount++;
            ListFreqFoundMhz = calculation.Solutions.Select(x => DataConverter.FreqHzToMHz(x.Frequency, 3)).ToList();
            var calculationViewModel = new SolutionCalculationViewModel(ViewModel);
            calculationViewModel.UpdateSolutions(calculation);
            // Double-clicking a solution highlights its frequency, in MHz, on the chart.
            calculationViewModel.SolutionDoubleClicked += (s, solution) =>
                ViewModel.ChartManager.HighlightSolution(DataConverter.FreqHzToMHz(solution.Solution.Frequency, 3));
            // Adding to Calculations raises CollectionChanged, which rebuilds the tables panel
            // through UpdateCalculationsView.
            ViewModel.Calculations.Add(calculationViewModel);
            ViewModel.ChartManager.AddFoundedSolutionsToGraph(calculationViewModel.Solutions.ToList());
            // For example: "Calculation 2: 15 of 18 frequencies found.", where 18 is the requested
            // count.
            txtStatus.Text = $"Calculation {_itercount}: {ListFreqFoundMhz.Count} of {count} frequencies found.";
        }

        /// <summary>
        /// One solutions table a calculation, with its commands.
        /// </summary>
        private void UpdateCalculationsView()
        {
            // The panel is rebuilt from scratch on every change, so each table control and its
            // buttons are created again.
            pnlCalculations.Children.Clear();
            foreach (SolutionCalculationViewModel calculation in ViewModel.Calculations)
            {
                // Since C# 5 each foreach iteration has its own loop variable, so each table's
                // handlers and buttons reach their own calculation.
                var table = new IntermFreqTableCtrl { ViewModel = calculation, ShowContextMenu = true };
                table.CopyRequired += (s, e) => calculation.CopyRequiredHandler();
                table.DeleteSelectedRequired += (s, e) => calculation.DeleteSelectedRequired();
                // Clearing selections goes to the window's view model, not to the single
                // calculation.
                table.ClearSelectedRequired += (s, e) => ViewModel.ClearSelectedRequired();
                table.FrequencyDoubleClicked += (s, solution) => calculation.FireSolutionDoubleClick(s, solution);

                var buttons = new WrapPanel();
                buttons.Children.Add(new Button { Content = "Assign selected", Command = calculation.AssignFrequenciesCommand, Margin = new Thickness(0, 0, 4, 4), Padding = new Thickness(4, 1, 4, 1) });
                buttons.Children.Add(new Button { Content = "Show/Hide", Command = calculation.ShowHideCommand, Margin = new Thickness(0, 0, 4, 4), Padding = new Thickness(4, 1, 4, 1) });
                buttons.Children.Add(new Button { Content = "Remove", Command = calculation.RemoveFromListCommand, Margin = new Thickness(0, 0, 4, 4), Padding = new Thickness(4, 1, 4, 1) });

                var header = new TextBlock { Text = calculation.Name, FontWeight = FontWeights.Bold };
                var panel = new DockPanel { Width = 280, Margin = new Thickness(0, 4, 8, 0) };
                // Header and buttons dock to the top; the table is added last and, with
                // DockPanel's default LastChildFill, takes the remaining space.
                DockPanel.SetDock(header, Dock.Top);
                DockPanel.SetDock(buttons, Dock.Top);
                panel.Children.Add(header);
                panel.Children.Add(buttons);
                panel.Children.Add(table);
                pnlCalculations.Children.Add(panel);
            }
        }

        /// <summary>
        /// Checks the solutions of every calculation, and the imposed frequencies, for
        /// intermodulation conflicts (MainWindow.ControlSolutions, with the spreads in use).
        /// </summary>
        private void btnCheckConflicts_Click(object sender, RoutedEventArgs e)
        {
            IInterModulationData data = ViewModel.Data;
            if (data.SelectedProtectionLevel?.Level == ProtectionLevel.Custom)
                data.ResetCustomFrequencyCriteria();
            // Solution frequencies are divided by 1000 to give kHz and merged with the imposed kHz
            // values. Distinct drops exact duplicates, so an imposed 600000 kHz and a solution at
            // 600000000 Hz are checked once.
            List<double> solKhz = ViewModel.Calculations.SelectMany(x => x.Solutions)
                .Select(x => x.Solution.Frequency / 1000.0)
                .Concat(ViewModel.ImposedFrequencies.Select(x => (double)x.FrequencyKHz))
                .Distinct().ToList();
            (Owner as MainWindow)?.ControlSolutions(solKhz, this);
        }

        #endregion

        #region Devices

        private void btnRefreshDevices_Click(object sender, RoutedEventArgs e)
        {
            RefreshDevices();
        }

        /// <summary>
        /// A device controller for each connected tunable unit with a channel memory.
        /// </summary>
        private void RefreshDevices()
        {
            // Existing controllers are removed first, so refreshing never lists a device twice.
            foreach (DeviceControllerViewModel device in ViewModel.Devices.ToList())
                ViewModel.RemoveMe(device);
            try
            {
                foreach (SeldeVo.WDevice device in new PluginDeviceDataExchange().GetConnectedDevices(PluginMgr.GetTunableDevices()))
                {
                    // A device is kept only when its main processor implements both channel-memory
                    // interfaces and its channel memory and validation data are present.
                    if (device.MainProcessor is SeldeVo.IChMemMgr chMemMgr && device.MainProcessor is SeldeVo.IChMemProcessor
                        && chMemMgr.ChMem != null && chMemMgr.ChMemValidationData != null)
                    {
                        ViewModel.Devices.Add(new DeviceControllerViewModel(ViewModel, device));
                    }
                }
            }
            catch (Exception ex)
            {
                // After a failure, the devices added before the exception remain listed.
                Log.WriteStringToLog(ex, "Intermodulation devices");
            }
        }

        /// <summary>
        /// Writes the assignments of the active devices into their channel memory.
        /// </summary>
        private void btnWriteDevices_Click(object sender, RoutedEventArgs e)
        {
            // Inactive devices are skipped.
            foreach (DeviceControllerViewModel device in ViewModel.Devices.Where(x => x.IsActive))
                device.DeployAssignments();
        }

        /// <summary>
        /// The device (and the channel) under the pointer while solutions dragged from a solutions
        /// table (DRAG_ASSIGN_FREQ) pass over the devices.
        /// </summary>
        private DeviceControllerViewModel DropTarget(DragEventArgs e, out DeviceControllerChannelViewModel channel)
        {
            var source = e.OriginalSource as DependencyObject;
            // Searches upward from the element under the pointer. A channel's own parent device is
            // preferred, then the nearest device control; the result is null outside any device.
            channel = Util.FindAncestor<DeviceControllerChannel>(source)?.ViewModel;
            return channel?.Parent ?? Util.FindAncestor<DeviceController>(source)?.ViewModel;
        }

        private void ClearDropChannels()
        {
            foreach (DeviceControllerViewModel device in ViewModel.Devices)
                device.SelectDropChannels(0, device.Channels.Count, false, null);
        }

        /// <summary>
        /// Marks the channels a drop would assign: one solution goes to the channel under the
        /// pointer, several to the device's channels from the first (DeviceControllerViewModel.AssignFrequencies).
        /// </summary>
        private void lstDevices_DragOver(object sender, DragEventArgs e)
        {
            // Marks are cleared on every DragOver, so only the current target's channels stay
            // highlighted.
            ClearDropChannels();
            _dragData = e.Data.GetData(DRAG_ASSIGN_FREQ) as FrequencyDragData;
            DeviceControllerViewModel device = _dragData == null ? null : DropTarget(e, out _dragTargetChannel);
            // A drop is accepted only on an active device; otherwise the cursor shows no effect.
            e.Effects = device != null && device.IsActive ? DragDropEffects.Copy : DragDropEffects.None;
            if (e.Effects == DragDropEffects.Copy)
            {
                // A single record over a channel starts at that channel's Id. Otherwise the start
                // is 0: three records over channel 5 pass start 0 and count 3.
                bool single = _dragData.Records.Count == 1 && _dragTargetChannel != null;
                device.SelectDropChannels(single ? _dragTargetChannel.Id : 0, _dragData.Records.Count, true, Brushes.LightSkyBlue);
            }
            // The event is marked handled so it stops here.
            e.Handled = true;
        }

        private void lstDevices_DragLeave(object sender, DragEventArgs e)
        {
            ClearDropChannels();
        }

        private void lstDevices_Drop(object sender, DragEventArgs e)
        {
            ClearDropChannels();
            _dragData = e.Data.GetData(DRAG_ASSIGN_FREQ) as FrequencyDragData;
            DeviceControllerViewModel device = _dragData == null ? null : DropTarget(e, out _dragTargetChannel);
            if (device == null || !device.IsActive)
                return;
            // Each dragged record becomes a tuple of its frequency, row background brush and
            // solution name.
            var frequencies = _dragData.Records.Select(x => Tuple.Create(x.Solution.Frequency, (Brush)x.Background, x.Solution.Name)).ToList();
            // Assignment starts at the first record; AssignFrequencies receives the index by
            // reference.
            int index = 0;
            // The target channel is null when the drop lands on a device outside its channels.
            device.AssignFrequencies(frequencies, ref index, _dragTargetChannel);
            e.Handled = true;
        }

        #endregion

        #region Scan, ranges and frequencies

        private async void btnLoadScan_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog { Filter = "Scan file (*.csv)|*.csv|All files (*.*)|*.*" };
            if (dlg.ShowDialog(this) != true)
                return;
            // Awaited on the UI thread; a null result means the file yielded no scan.
            var scan = await ViewModel.ChartManager.LoadCsvScanFile(dlg.FileName);
            if (scan == null)
            {
                MessageBox.Show(this, "The file holds no scan.", "Load scan", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // The scan name is the file name without its folder.
            ViewModel.LoadCoordinationScanData(scan, Path.GetFileName(dlg.FileName));
        }

        private void UpdateUserRanges(List<RangeFreq> allowed, List<RangeFreq> avoided)
        {
            ViewModel.SolutionRangeManager.UpdateUserRanges(new UserRangesData { AllowedRanges = allowed, AvoidedRanges = avoided });
        }

        /// <summary>
        /// The ranges to calculate in and to avoid (FreqSingleInclusionRangeWnd).
        /// </summary>
        private void btnRanges_Click(object sender, RoutedEventArgs e)
        {
            // The dialog gets new RangeFreq objects built from the current user ranges, and the
            // manager is changed only when the dialog returns true.
            var wnd = new FreqSingleInclusionRangeWnd
            {
                Owner = this,
                StartFreq = (double)DefValuesRanges.SCAN_MIN_FREQ_MHZ,
                StopFreq = (double)DefValuesRanges.SCAN_MAX_FREQ_MHZ,
                StepFreq = ViewModel.FrequencyStep,
                RetSolutionsRanges = ViewModel.SolutionRangeManager.AllowedUserRanges.Items.Select(x => new RangeFreq(x)).ToList(),
                RetAvoidRanges = ViewModel.SolutionRangeManager.AvoidedUserRanges.Items.Select(x => new RangeFreq(x)).ToList()
            };
            if (wnd.ShowDialog() == true)
            {
                RetSolutionsRanges = wnd.RetSolutionsRanges;
                RetAvoidRanges = wnd.RetAvoidRanges;
                // ToList hands the manager new lists instead of the dialog's own.
                UpdateUserRanges(RetSolutionsRanges.ToList(), RetAvoidRanges.ToList());
            }
        }

        /// <summary>
        /// The ranges with the region's TV channels (FreqInclusionRangeWnd): the channels and
        /// ranges chosen are the ones to calculate in and to avoid.
        /// </summary>
        private void btnTvChannels_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(SelRegion))
                return;
            // The dialog receives only the selected region's channels, keyed by SelRegion.
            _ChannelsFreq = new Dictionary<string, List<RangeFreq>>
            {
                { SelRegion, ViewModel.SolutionRangeManager.TvChannels.Items.Select(x => new RangeFreq(x.Range)).ToList() }
            };
            var wnd = new FreqInclusionRangeWnd
            {
                Owner = this,
                ChannelsFreq = _ChannelsFreq,
                SelRegion = SelRegion,
                StartFreq = (double)DefValuesRanges.SCAN_MIN_FREQ_MHZ,
                StopFreq = (double)DefValuesRanges.SCAN_MAX_FREQ_MHZ,
                StepFreq = ViewModel.FrequencyStep,
                FreqInclusionList = RetSolutionsRanges ?? new List<RangeFreq>(),
                FreqExclusionList = _AvoidEditRange ?? new List<RangeFreq>()
            };
            if (wnd.ShowDialog() == true)
            {
                RetSolutionsRanges = wnd.FreqInclusionList;
                _AvoidEditRange = wnd.FreqExclusionList;
                // The dialog's result ranges go to the manager, while its inclusion and exclusion
                // lists are kept for the next opening.
                UpdateUserRanges(wnd.RetRanges.ToList(), wnd.RetRangesAvoid.ToList());
            }
        }

        private void btnUserRanges_Click(object sender, RoutedEventArgs e)
        {
            var wnd = new UserRangesWindow(new UserRangesData
            {
                AllowedRanges = ViewModel.SolutionRangeManager.AllowedUserRanges.Items.ToList(),
                AvoidedRanges = ViewModel.SolutionRangeManager.AvoidedUserRanges.Items.ToList()
            })
            { Owner = this };
            // The manager is updated only when the dialog returns true.
            if (wnd.ShowDialog() == true)
                ViewModel.SolutionRangeManager.UpdateUserRanges(wnd.Data);
        }

        /// <summary>
        /// The imposed frequencies (kept by every calculation) and the avoided ones.
        /// </summary>
        private void btnFrequencies_Click(object sender, RoutedEventArgs e)
        {
            var given = new FrequenciesData
            {
                ImposedFrequencies = ViewModel.ImposedFrequencies.ToList(),
                AvoidedFrequencies = ViewModel.AvoidedFrequencies.ToList()
            };
            var wnd = new FrequenciesWindow(given) { Owner = this };
            wnd.ShowDialog();
            // A null Data or the very object that was passed in counts as no change, and the
            // collections are then left as they were.
            if (wnd.Data != null && wnd.Data != given)
            {
                // The collections are cleared and refilled in place rather than replaced, and the
                // chart is redrawn from them afterwards.
                ViewModel.ImposedFrequencies.Clear();
                ViewModel.AvoidedFrequencies.Clear();
                foreach (FrequencyViewModel frequency in wnd.Data.ImposedFrequencies)
                    ViewModel.ImposedFrequencies.Add(frequency);
                foreach (FrequencyViewModel frequency in wnd.Data.AvoidedFrequencies)
                    ViewModel.AvoidedFrequencies.Add(frequency);
                ViewModel.ChartManager.UpdatedImposedAvoidedFrequencies(ViewModel.ImposedFrequencies.ToList(), ViewModel.AvoidedFrequencies.ToList());
            }
        }

        #endregion

        #region Coordination file and export

        private async void btnOpenCoordination_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog { Filter = $"Coordination file (*.{CoordinationFile.EXTENSION})|*.{CoordinationFile.EXTENSION}" };
            if (dlg.ShowDialog(this) != true)
                return;
            try
            {
                // ShowSettings runs after loading so the unbound combos follow the loaded data.
                await new CoordinationFile(ViewModel).LoadAsync(dlg.FileName);
                ShowSettings();
            }
            catch (Exception ex)
            {
                // A failure is logged and shown, and the window stays open.
                Log.WriteStringToLog(ex, "Open coordination file");
                MessageBox.Show(this, ex.Message, "Open coordination", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void btnSaveCoordination_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.SaveFileDialog { Filter = $"Coordination file (*.{CoordinationFile.EXTENSION})|*.{CoordinationFile.EXTENSION}" };
            if (dlg.ShowDialog(this) != true)
                return;
            try
            {
                // The current scan name is saved along with the coordination.
                await new CoordinationFile(ViewModel).SaveAsync(dlg.FileName, ViewModel.ScanName);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "Save coordination file");
                MessageBox.Show(this, ex.Message, "Save coordination", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Exports the selected solutions (all when none is selected) in the format chosen.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            var solutions = ViewModel.Calculations.SelectMany(x => x.Solutions).ToList();
            // When any solution is selected only the selected ones are exported; otherwise all of
            // them are.
            if (solutions.Any(x => x.IsSelected))
                solutions = solutions.Where(x => x.IsSelected).ToList();
            // With no calculations, or none holding solutions, the export stops before any dialog
            // opens.
            if (solutions.Count == 0)
                return;
            var formatWnd = new ExportTxtFormatWindow { Owner = this };
            if (formatWnd.ShowDialog() != true)
                return;
            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Filter = formatWnd.SelectedFormat == TxtExportFormat.WorkBench
                    ? "WB - Custom group solution folder (*.cug)|*.cug"
                    : "Solutions text file (*.txt)|*.txt"
            };
            if (dlg.ShowDialog(this) != true)
                return;
            try
            {
                // The solutions' frequencies are passed unconverted, in the same units as
                // Solution.Frequency.
                IntermodulationMainWndViewModel.ExportTxtFormat(dlg.FileName, formatWnd.SelectedFormat, solutions.Select(x => x.Solution.Frequency));
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "Export solutions");
                MessageBox.Show(this, ex.Message, "Export", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        /// <summary>
        /// This only exposes the _viewportManager field. There is no setter, so the manager cannot
        /// be replaced through this property.
        /// </summary>
        public Abt.Controls.SciChart.IViewportManager ViewportManager
        {
            get { return _viewportManager; }
        }

        /// <summary>
        /// Region has no field of its own. It reads and writes SelRegion, so the two names always
        /// hold the same value.
        /// </summary>
        public string Region
        {
            get
            {
                return SelRegion;
            }
            set
            {
                SelRegion = value;
            }
        }
        /// <summary>
        /// This setter and the ones below only store the value. None of them raises
        /// PropertyChanged.
        /// </summary>
        public int SpuriousSelValue
        {
            get
            {
                return _SpuriousSelValue;
            }
            set
            {
                _SpuriousSelValue = value;
            }
        }
        /// <summary>
        /// Window_Loaded reads this once, so it takes effect only when set before the window loads;
        /// after SaveControls it holds the selected index or -1.
        /// </summary>
        public int ProtectionSelValue
        {
            get
            {
                return _ProtectionSelValue;
            }
            set
            {
                _ProtectionSelValue = value;
            }
        }
        /// <summary>
        /// This writes _ChCenterIndex, not _CenterChIndex.
        /// </summary>
        public int ChCenterIndex
        {
            get
            {
                return _ChCenterIndex;
            }
            set
            {
                _ChCenterIndex = value;
            }
        }
        public int ChCenterSelValue
        {
            get
            {
                return _ChCenterSelValue;
            }
            set
            {
                _ChCenterSelValue = value;
            }
        }
        public int ChIncrValue
        {
            get
            {
                return _ChIncrValue;
            }
            set
            {
                _ChIncrValue = value;
            }
        }
        /// <summary>
        /// IntergOnly and IntergFirst are independent flags here. Nothing in this class stops both
        /// from being true at once.
        /// </summary>
        public bool IntergOnly
        {
            get
            {
                return _IntergOnly;
            }
            set
            {
                _IntergOnly = value;
            }
        }
        /// <summary>
        /// Window_Loaded ignores this flag whenever IntergOnly is true.
        /// </summary>
        public bool IntergFirst
        {
            get
            {
                return _IntergFirst;
            }
            set
            {
                _IntergFirst = value;
            }
        }
        public bool CenterCh
        {
            get
            {
                return _CenterCh;
            }
            set
            {
                _CenterCh = value;
            }
        }
    }
}
