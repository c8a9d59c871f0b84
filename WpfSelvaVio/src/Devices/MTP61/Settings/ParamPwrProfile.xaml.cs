/*
 * Draws, in mW against MHz, the frequency bands allowed by the device config and the power profile
 * selected by parameter 208, and reports the maximum power under the mouse pointer.
 * IntilizeControls sets the axes, draws the green band trace from _proc.Config.Ranges and fills a
 * disabled combo with the valid, visible profiles. A change of parameter 208, or UpdateParameters,
 * hands its value to DeviceSetting.SetValue for that combo. The combo's selection handler clears
 * the yellow profile trace and redraws it with the profile's item list. Apply writes nothing back.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using Brarolio.Core.Data;
using Brarolio.Core.DataList;
using SeldeVo;
using SeldeVo.MTP61;
using Wpf_SelvaVio.Devices.MTP61;
using Wpf_SelvaVio.Helper;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MTP61.Settings
{
    /// <summary>
    /// Interaction logic for ParamPwrProfile.xaml
    /// </summary>
    public partial class ParamPwrProfile : MTP61DeviceSettings
    {
        /// <summary>
        /// Bound in the constructor, these commands toggle the visibility of the band trace and the
        /// profile trace.
        /// </summary>
        public static RoutedCommand ShowDeviceRange = new RoutedCommand();
        public static RoutedCommand ShowPwrProfile = new RoutedCommand();
        private static Color DEVICE_BANDS_COLOR = Colors.Green;
        private static Color PWR_PROFILE_COLOR = Colors.Yellow;

        private FastLineRenderableSeries _deviceRangeData = new FastLineRenderableSeries();
        private FastLineRenderableSeries _profileData = new FastLineRenderableSeries();
        private PwrProfile _pwrProfile;

        /// <summary>
        /// Height of each band plateau and the power reported for an in-band frequency when no
        /// profile is selected; the Y axis runs to 1.2 times it, so 100 gives 0–120.
        /// </summary>
        int MaxPower;

        public ParamPwrProfile() : base()
        {
            InitializeComponent();
            this.CommandBindings.Add(new CommandBinding(ShowDeviceRange, ShowDeviceRange_Executed));
            this.CommandBindings.Add(new CommandBinding(ShowPwrProfile, ShowPwrProfile_Executed));
            _chkShowDeviceBands.Foreground = new SolidColorBrush(DEVICE_BANDS_COLOR);
            _chkShowPwrProfile.Foreground = new SolidColorBrush(PWR_PROFILE_COLOR);
        }

        /// <summary>
        /// MaxPower must be set before InitializeGraph, which reads it for the Y range and the
        /// plateaus. The combo stays disabled, so its selection follows parameter 208 only.
        /// </summary>
        protected override void IntilizeControls()
        {
            MaxPower = 100;
            InitializeGraph();
            InitializeLoadablePwrPrfofiles();
            cmbPwrProfile.IsEnabled = false;
        }

        private void InitializeGraph()
        {
            double XMin = DataConverter.FreqHzToMHz(_proc.Config.Ranges[0].Min, 3);
            double XMax = DataConverter.FreqHzToMHz(_proc.Config.Ranges[_proc.Config.Ranges.Count - 1].Max, 3);
            // Rounds XMin down and XMax up to multiples of 50: 433.05 becomes 400 and 434.79
            // becomes 450. An XMax already on a multiple still gains 50, so 500 becomes 550.
            XMin = XMin - (XMin % 50);
            XMax = XMax + 50 - (XMax % 50);

            NumericAxis xAxis = (NumericAxis)_graph.XAxes[0];
            xAxis.Height = 50;
            xAxis.ScientificNotation = ScientificNotation.None;
            // Leaves a 10 MHz margin on each side of the rounded limits.
            xAxis.VisibleRange = new Abt.Controls.SciChart.DoubleRange(XMin - 10, XMax + 10);
            xAxis.AxisTitle = "MHz";

            NumericAxis yAxis = (NumericAxis)_graph.YAxes[0];
            yAxis.ScientificNotation = ScientificNotation.None;
            yAxis.VisibleRange = new Abt.Controls.SciChart.DoubleRange(0, MaxPower * 1.2);
            yAxis.AxisTitle = "mW";

            // Vertical edges repeat an X value, and a gap point at Max + PllStep can lie past the
            // next range's Min, so unsorted data is accepted.
            _deviceRangeData = new FastLineRenderableSeries();
            XyDataSeries<double, double> deviceRangeData = new XyDataSeries<double, double>();
            deviceRangeData.AcceptsUnsortedData = true;
            _deviceRangeData.SeriesColor = DEVICE_BANDS_COLOR;
            _deviceRangeData.IsHitTestVisible = false;

            // Builds a stepped outline. For ranges 400–410 and 420–430 MHz the points are (400,0),
            // (400,100), (410,100), (410+PllStep,0), (420,0), (420,100), (430,100), (430,0).
            deviceRangeData.Append(DataConverter.FreqHzToMHz(_proc.Config.Ranges[0].Min, 3), 0);
            for (int i = 0; i < _proc.Config.Ranges.Count; i++)
            {
                deviceRangeData.Append(DataConverter.FreqHzToMHz(_proc.Config.Ranges[i].Min, 3), MaxPower);
                deviceRangeData.Append(DataConverter.FreqHzToMHz(_proc.Config.Ranges[i].Max, 3), MaxPower);

                if (i < _proc.Config.Ranges.Count - 1)
                {
                    deviceRangeData.Append(DataConverter.FreqHzToMHz(_proc.Config.Ranges[i].Max + _proc.Config.PllStep, 3), 0);
                    deviceRangeData.Append(DataConverter.FreqHzToMHz(_proc.Config.Ranges[i+1].Min, 3), 0);
                }
            }

            deviceRangeData.Append(DataConverter.FreqHzToMHz(_proc.Config.Ranges[_proc.Config.Ranges.Count - 1].Max, 3), 0);

            _deviceRangeData.DataSeries = deviceRangeData;
            _graph.RenderableSeries.Add(_deviceRangeData);
        }

        /// <summary>
        /// Tag holds the index into _proc.PwrProfiles, not the combo position, because invalid or
        /// hidden profiles are skipped; the selection handler uses it to find the profile.
        /// </summary>
        private void InitializeLoadablePwrPrfofiles()
        {
            cmbPwrProfile.Items.Clear();

            for (int i = 0; i < _proc.PwrProfiles.Count; i++)
            {
                if (_proc.PwrProfiles[i].IsValid && _proc.PwrProfiles[i].IsVisible)
                {
                    cmbPwrProfile.Items.Add(new ComboBoxItem { Content = _proc.PwrProfiles[i].Name, Tag = i });
                }
            }
        }

        public override void AttachEvents()
        {
            base.AttachEvents();

            // DetachEvents removes these handlers with a new delegate, which matches because
            // delegates compare by target and method.
            foreach (Parameter param in _transmitter.Parameters.Values)
            {
                param.PropertyChanged += new PropertyChangedEventHandler(Parameter_ValueChanged);
            }
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
            foreach (Parameter param in _transmitter.Parameters.Values)
            {
                param.PropertyChanged -= new PropertyChangedEventHandler(Parameter_ValueChanged);
            }
        }

        protected override void UpdateParameters()
        {
            UpdatePowerProfile();
        }

        private void Parameter_ValueChanged(object sender, PropertyChangedEventArgs e)
        {
            // PropertyChanged can be raised off the UI thread, so the call is repeated
            // synchronously on the Dispatcher and the off-thread pass returns.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() => { Parameter_ValueChanged(sender, e); });
                return;
            }

            Parameter param = sender as Parameter;
            // Any property change of the parameter with domain 0 and ID 208 resyncs the combo;
            // other parameters are ignored.
            if (param != null && param.DomainId == 0 && param.ID == 208)
            {
                UpdatePowerProfile();
            }
        }

        protected override void EvidenceChanges()
        {
            // The parameter's double value is truncated to int before it is compared with the
            // combo.
            DeviceSetting.CheckChanged(cmbPwrProfile, (int)_proc.Parameters[208].GetDoubleValue());
        }

        private void UpdatePowerProfile()
        {
            DeviceSetting.SetValue(cmbPwrProfile, (int)_proc.Parameters[208].GetDoubleValue());
        }

        /// <summary>
        /// A non-null profile must have at least one item, since Items[0] and the last item are
        /// read. A null profile leaves the trace untouched and shows an empty list.
        /// </summary>
        private void UpdatePwrProfile(PwrProfile pwrProfile)
        {
            ObservableCollection<PwrProfileItem> listItems = new ObservableCollection<PwrProfileItem>();

            if (pwrProfile != null)
            {
                XyDataSeries<double, double> profileData = new XyDataSeries<double, double>();
                _profileData.SeriesColor = PWR_PROFILE_COLOR;
                _profileData.IsHitTestVisible = false;

                // Each item becomes a plateau at its Power. Adjacent items join directly from one
                // Max to the next Min, and the trace starts and ends at 0.
                profileData.Append(DataConverter.FreqHzToMHz(pwrProfile.Items[0].Range.Min, 3), 0);
                for (int i = 0; i < pwrProfile.Items.Count; i++)
                {
                    profileData.Append(DataConverter.FreqHzToMHz(pwrProfile.Items[i].Range.Min, 3), pwrProfile.Items[i].Power);
                    profileData.Append(DataConverter.FreqHzToMHz(pwrProfile.Items[i].Range.Max, 3), pwrProfile.Items[i].Power);
                    listItems.Add(pwrProfile.Items[i]);
                }

                profileData.Append(DataConverter.FreqHzToMHz(pwrProfile.Items[pwrProfile.Items.Count - 1].Range.Max, 3), 0);

                _profileData.DataSeries = profileData;
                _graph.RenderableSeries.Add(_profileData);
            }

            lvwPwrProfile.ItemsSource = listItems;
            lvwPwrProfile.Visibility = Visibility.Visible;
            _pwrProfile = pwrProfile;
        }

        /// <summary>
        /// The old trace data and list are cleared before loading, and _pwrProfile is reset so the
        /// mouse readout falls back to MaxPower when nothing is loaded.
        /// </summary>
        private void CmbPwrProfile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_profileData.DataSeries != null)
            {
                _profileData.DataSeries.Clear();
                lvwPwrProfile.ItemsSource = null;
                lvwPwrProfile.Visibility = Visibility.Hidden;
            }

            ComboBoxItem item = ((ComboBoxItem)cmbPwrProfile.SelectedItem);
            _pwrProfile = null;

            if (item != null)
            {
                int idx = (int)item.Tag;
                if (idx >= 0)
                {
                    UpdatePwrProfile(_proc.PwrProfiles[idx]);
                }
            }
        }

        private void ShowDeviceRange_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _deviceRangeData.IsVisible = !_deviceRangeData.IsVisible;
        }

        private void ShowPwrProfile_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _profileData.IsVisible = !_profileData.IsVisible;
        }

        /// <summary>
        /// Stops the list from using the wheel itself and scrolls the enclosing ScrollViewer
        /// instead. A positive Delta, wheel up, lowers the offset.
        /// </summary>
        private void LvwPwrProfile_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scv = UI.TryFindParent<ScrollViewer>(lvwPwrProfile);
            if (scv != null)
            {
                scv.ScrollToVerticalOffset(scv.VerticalOffset - e.Delta);
            }

            e.Handled = true;
        }

        private void Graph_MouseMove(object sender, MouseEventArgs e)
        {
            Point mouseCoordinate = e.GetPosition(_graph.GridLinesPanel as UIElement);

            // The pointer frequency is rounded to a whole MHz before the lookup.
            double freqMHz = Math.Round(_graph.XAxes[0].GetCurrentCoordinateCalculator().GetDataValue(mouseCoordinate.X));

            int freqHz = DataConverter.FreqMHzToHz(freqMHz);

            // Power is 0 outside every configured range. Inside a range it is MaxPower, or the
            // selected profile's maximum for that frequency. With a range of 400–410, a pointer at
            // 405.4 rounds to 405 and shows 100 mW when no profile is loaded.
            int power = 0;
            foreach (FreqRange range in _proc.Config.Ranges)
            {
                if (freqHz >= range.Min && freqHz <= range.Max)
                {
                    power = MaxPower;
                    break;
                }
            }

            if (power != 0 && _pwrProfile != null)
            {
                power = _pwrProfile.GetMaxPowerOnFreq(freqHz);
            }

            txtMaxPwrOnFreq.Text = string.Format("{0} MHz: max {1} mW", freqMHz, power);
        }

        /// <summary>
        /// Returns false because the profile comes from parameter 208 and this page has nothing to
        /// write.
        /// </summary>
        public override bool Apply()
        {
            // Action no needed
            return false;
        }

        private void Graph_MouseLeave(object sender, MouseEventArgs e)
        {
            txtMaxPwrOnFreq.Text = "";
        }
    }
}
