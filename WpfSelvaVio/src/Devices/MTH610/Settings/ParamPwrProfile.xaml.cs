using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using Wpf_SelvaVio.Helper;
using SeldeVo.MTP61;
using Brarolio.Core.DataList;
using System.Collections.ObjectModel;
using SeldeVo;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MTH610.Settings
{
    /// <summary>
    /// Interaction logic for ParamPwrProfile.xaml
    /// </summary>
    public partial class ParamPwrProfile : MTH610DeviceSettings
    {
        /// <summary>
        /// Shared by the checkbox text and the device band line so each checkbox matches the colour
        /// of the series it toggles.
        /// </summary>
        private static readonly System.Windows.Media.Color DEVICE_BANDS_COLOR = Colors.Green;
        private static readonly System.Windows.Media.Color PWR_PROFILE_COLOR = Colors.Yellow;

        /// <summary>
        /// Profile currently drawn and listed, or null when none is selected; Graph_MouseMove reads
        /// it to limit the power shown under the cursor.
        /// </summary>
        private SeldeVo.MTP61.PwrProfile _pwrProfile = null;
        /// <summary>
        /// Height of the device band plateaus and the basis of the Y axis range; set in
        /// IntilizeControls before the graph is built.
        /// </summary>
        private int MaxPower;
        private FastLineRenderableSeries _deviceRangeData = new FastLineRenderableSeries();
        /// <summary>
        /// Reused for every profile selection: its DataSeries is replaced in UpdatePwrProfile and
        /// cleared in CmbPwrProfile_SelectionChanged.
        /// </summary>
        private FastLineRenderableSeries _profileData = new FastLineRenderableSeries();

        public ParamPwrProfile()
        {
            InitializeComponent();

            // Each routed command flips the visibility of one series, so the checkboxes can show
            // or hide the bands and the profile.
            this.CommandBindings.Add(new CommandBinding(ShowDeviceRange, ShowDeviceRange_Executed));
            this.CommandBindings.Add(new CommandBinding(ShowPwrProfile, ShowPwrProfile_Executed));

            _chkShowDeviceBands.Foreground = new System.Windows.Media.SolidColorBrush(DEVICE_BANDS_COLOR);
            _chkShowPwrProfile.Foreground = new System.Windows.Media.SolidColorBrush(PWR_PROFILE_COLOR);
        }

        protected override void IntilizeControls()
        {
            // Must be set before InitializeGraph, which uses it for the Y axis range and the band
            // heights.
            MaxPower = 100;
            InitializeGraph();
            InitializeLoadablePwrPrfofiles();
            // The combo box shows the profile held by the device and is not edited here.
            cmbPwrProfile.IsEnabled = false;
        }

        private void InitializeGraph()
        {
            double x1 = DataConverter.FreqHzToMHz(_proc.Config.Ranges[0].Min);
            double x2 = DataConverter.FreqHzToMHz(_proc.Config.Ranges[_proc.Config.Ranges.Count - 1].Max);

            // Rounds the span outward to whole 50 MHz steps, e.g. 433.92 becomes 400 and 868.3
            // becomes 900; an x2 that is already a multiple of 50, such as 900, still grows to
            // 950.
            x1 = x1 - x1 % 50;
            x2 = x2 + 50 - x2 % 50;

            //bottom axis
            Abt.Controls.SciChart.Visuals.Axes.NumericAxis axis = (Abt.Controls.SciChart.Visuals.Axes.NumericAxis)_graph.XAxes[0];
            axis.Height = 50;
            axis.ScientificNotation = Abt.Controls.SciChart.ScientificNotation.None;
            // A further 10 MHz margin on each side keeps the band edges clear of the axis ends.
            axis.VisibleRange = new Abt.Controls.SciChart.DoubleRange(x1 - 10, x2 + 10);
            axis.AxisTitle = "MHz";

            //left axis
            Abt.Controls.SciChart.Visuals.Axes.NumericAxis yAxis = (Abt.Controls.SciChart.Visuals.Axes.NumericAxis)_graph.YAxes[0];
            yAxis.ScientificNotation = Abt.Controls.SciChart.ScientificNotation.None;
            // With MaxPower at 100 the axis runs from 0 to 120 mW, leaving headroom above the
            // plateaus.
            yAxis.VisibleRange = new Abt.Controls.SciChart.DoubleRange(0, MaxPower * 1.2);
            yAxis.AxisTitle = "mW";

            //device range
            _deviceRangeData = new FastLineRenderableSeries();
            // Vertical edges put two points at the same X, and the points are appended in the
            // order of the ranges, so X order is not checked.
            XyDataSeries<double, double> devRange = new XyDataSeries<double, double>
            {
                AcceptsUnsortedData = true
            };

            _deviceRangeData.SeriesColor = DEVICE_BANDS_COLOR;
            _deviceRangeData.IsHitTestVisible = false;

            // Traces a step outline. For ranges 400–450 and 800–900 MHz it gives (400,0),
            // (400,100), (450,100), (450+step,0), (800,0), (800,100), (900,100), (900,0).
            devRange.Append(DataConverter.FreqHzToMHz(_proc.Config.Ranges[0].Min), 0);
            for (int i = 0; i < _proc.Config.Ranges.Count; i++)
            {
                devRange.Append(DataConverter.FreqHzToMHz(_proc.Config.Ranges[i].Min), MaxPower);
                devRange.Append(DataConverter.FreqHzToMHz(_proc.Config.Ranges[i].Max), MaxPower);

                if (i < _proc.Config.Ranges.Count - 1)
                {
                    // Between ranges the line falls to zero one PLL step past the range end and
                    // then runs flat until the next range starts.
                    devRange.Append(DataConverter.FreqHzToMHz(_proc.Config.Ranges[i].Max + _proc.Config.PllStep), 0);
                    devRange.Append(DataConverter.FreqHzToMHz(_proc.Config.Ranges[i + 1].Min), 0);
                }
            }
            devRange.Append(DataConverter.FreqHzToMHz(_proc.Config.Ranges[_proc.Config.Ranges.Count - 1].Max), 0);

            _deviceRangeData.DataSeries = devRange;
            _graph.RenderableSeries.Add(_deviceRangeData);
        }

        private void InitializeLoadablePwrPrfofiles()
        {
            cmbPwrProfile.Items.Clear();

            for (int i = 0; i < _proc.PwrProfiles.Count; i++)
            {
                if (_proc.PwrProfiles[i].IsValid && _proc.PwrProfiles[i].IsVisible)
                {
                    // Tag keeps the index into _proc.PwrProfiles and not the position in the combo
                    // box. Invalid or hidden profiles are skipped, so the two can differ, and the
                    // selection handler reads this index back.
                    cmbPwrProfile.Items.Add(new ComboBoxItem() { Content = _proc.PwrProfiles[i].Name, Tag = i });
                }
            }
        }

        public override void AttachEvents()
        {
            base.AttachEvents();

            // Every transmitter parameter is subscribed; Parameter_ValueChanged then keeps only
            // parameter 207. DetachEvents must remove the same handlers.
            foreach (Parameter parameter in _transmitter.Parameters.Values)
            {
                //it is necessary to subcribe value changed even for non mirror parameter to handle power profile
                //changing while the device is applying the power profile
                {
                    parameter.PropertyChanged += Parameter_ValueChanged;
                }
            }
        }

        public override void DetachEvents()
        {
            base.DetachEvents();

            foreach (Parameter parameter in _transmitter.Parameters.Values)
            {
                //it is necessary to subcribe value changed even for non mirror parameter to handle power profile
                //changing while the device is applying the power profile
                {
                    parameter.PropertyChanged -= Parameter_ValueChanged;
                }
            }
        }

        protected override void UpdateParameters()
        {
            UpdatePowerProfile();
        }

        private void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // PropertyChanged can arrive off the UI thread. The call is re-run synchronously on
            // the dispatcher and passes this check the second time.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() => { Parameter_ValueChanged(sender, e); });
                return;
            }

            Parameter param = sender as Parameter;

            // Any property change of parameter 207 in domain 0 refreshes the combo box, whatever
            // the property name.
            if (param != null && param.DomainId == 0 && param.ID == 207)
            {
                UpdatePowerProfile();
            }
        }

        protected override void EvidenceChanges()
        {
            // The parameter's double value is truncated to int before it is compared with the
            // combo box.
            DeviceSetting.CheckChanged(cmbPwrProfile, (int)_proc.Parameters[207].GetDoubleValue());
        }

        private void UpdatePowerProfile()
        {
            DeviceSetting.SetValue(cmbPwrProfile, (int)_proc.Parameters[207].GetDoubleValue());
        }

        /// <summary>
        /// Draws the profile as a step outline in the same way as the device bands, with each
        /// item's power as its height. Items[0] is read, so a non-null profile is expected to have
        /// at least one item. A null profile leaves an empty list and clears _pwrProfile.
        /// </summary>
        private void UpdatePwrProfile(PwrProfile pwrProfile)
        {
            ObservableCollection<PwrProfileItem> items = new ObservableCollection<PwrProfileItem>();
            if (pwrProfile != null)
            {
                XyDataSeries<double, double> profileData = new XyDataSeries<double, double>();

                _profileData.SeriesColor = PWR_PROFILE_COLOR;
                _profileData.IsHitTestVisible = false;

                profileData.Append(DataConverter.FreqHzToMHz(pwrProfile.Items[0].Range.Min), 0);
                for (int i = 0; i < pwrProfile.Items.Count; i++)
                {
                    profileData.Append(DataConverter.FreqHzToMHz(pwrProfile.Items[i].Range.Min), pwrProfile.Items[i].Power);
                    profileData.Append(DataConverter.FreqHzToMHz(pwrProfile.Items[i].Range.Max), pwrProfile.Items[i].Power);

                    items.Add(pwrProfile.Items[i]);
                }
                profileData.Append(DataConverter.FreqHzToMHz(pwrProfile.Items[pwrProfile.Items.Count - 1].Range.Max), 0);

                _profileData.DataSeries = profileData;
                _graph.RenderableSeries.Add(_profileData);
            }
            lvwPwrProfile.ItemsSource = items;
            lvwPwrProfile.Visibility = System.Windows.Visibility.Visible;
            _pwrProfile = pwrProfile;
        }

        private void CmbPwrProfile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Removes the previous profile's points and hides its list before the new selection is
            // loaded.
            if (_profileData.DataSeries != null)
            {
                _profileData.DataSeries.Clear();
                lvwPwrProfile.ItemsSource = null;
                lvwPwrProfile.Visibility = Visibility.Hidden;
            }
            ComboBoxItem item = cmbPwrProfile.SelectedItem as ComboBoxItem;
            // With no profile, the mouse readout falls back to MaxPower inside the device bands.
            _pwrProfile = null;

            if (item != null)
            {
                int index = (int)item.Tag;
                // A negative tag leaves nothing loaded.
                if (index < 0)
                {
                    return;
                }
                UpdatePwrProfile(_proc.PwrProfiles[index]);
            }
        }

        public static readonly RoutedCommand ShowDeviceRange = new RoutedCommand();
        public static readonly RoutedCommand ShowPwrProfile = new RoutedCommand();

        private void ShowDeviceRange_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _deviceRangeData.IsVisible = !_deviceRangeData.IsVisible;
        }

        private void ShowPwrProfile_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _profileData.IsVisible = !_profileData.IsVisible;
        }

        private void LvwPwrProfile_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            //pwrProfile listview directly doesn send the mouse wheel event to the grand parent
            //so, we need manually scroll to the grand parent(scrollveiwer)
            var scrollViewer = UI.TryFindParent<ScrollViewer>(lvwPwrProfile);
            if (scrollViewer != null)
            {
                // Delta is positive when the wheel turns away from the user, so subtracting it
                // scrolls up; one notch is usually 120.
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);

            }
            // Marking the event handled stops the ListView from swallowing the wheel itself.
            e.Handled = true;
        }

        private void Graph_MouseMove(object sender, MouseEventArgs e)
        {
            Point pt = e.GetPosition(_graph.GridLinesPanel as IInputElement);
            // Converts the cursor's pixel X into MHz through the axis' coordinate calculator and
            // rounds it to whole MHz. The value is then turned into Hz so it can be compared with
            // the range limits.
            double freqMHz = System.Math.Round(_graph.XAxes[0].GetCurrentCoordinateCalculator().GetDataValue(pt.X));
            int freqHz = DataConverter.FreqMHzToHz(freqMHz);

            // Power stays 0 outside every device range and is MaxPower inside one. A loaded
            // profile can then set the limit, but only inside a range. For example, at 433 MHz
            // inside a band with no profile, the text reads "433 MHz: max 100 mW".
            int power = 0;
            foreach (var range in _proc.Config.Ranges)
            {
                if ((freqHz >= range.Min) && (freqHz <= range.Max))
                {
                    power = MaxPower;
                    break;
                }
            }
            if (power != 0 && _pwrProfile != null)
            {
                power = _pwrProfile.GetMaxPowerOnFreq(freqHz);
            }
            txtMaxPwrOnFreq.Text = $"{freqMHz} MHz: max {power} mW";
        }

        public override bool Apply()
        {
            // Reports false without sending anything to the device.
            return false;
        }

        private void Graph_MouseLeave(object sender, MouseEventArgs e)
        {
            // The readout is blank while the cursor is off the chart.
            txtMaxPwrOnFreq.Text = string.Empty;
        }
    }
}
