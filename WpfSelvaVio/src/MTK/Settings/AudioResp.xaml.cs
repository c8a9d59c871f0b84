/*
 * Drives a device settings page for a three-band equalizer with an on/off checkbox. The bands are
 * a bass shelf, a mid peaking band with Q, and a treble shelf. IntilizeControls fills the gain and
 * frequency controls from the device's tables, hooks their change events and builds the chart
 * once. UpdateParameters and device data events then copy device values into the controls. Every
 * control change redraws a response preview on a log-frequency chart, and Apply sends only the
 * values that differ from the device's, and only in master mode.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using MahApps.Metro.Controls;
using SeldeVo.MTK952;
using SeldeVo.MTK952.Mode;
using SeldeVo.MTK952.Preset;
using static Norberio.Protocol.Msg;
using static Norberio.Protocol.NETv2Msg;
using Wpf_SelvaVio.Plugin;
using Band = SeldeVo.MTK952.RfTx.Equalizer.Band;
using Param = SeldeVo.MTK952.RfTx.Equalizer.Param;

namespace Wpf_SelvaVio.MTK.Settings
{
    /// <summary>
    /// Interaction logic for AudioResp.xaml
    /// </summary>
    public partial class AudioResp : MTKDeviceSettings
    {
        /// <summary>
        /// X-axis frequencies built once by InitEqGraph; RedrawEqGraph evaluates every filter at
        /// each of these points.
        /// </summary>
        private double[] _eqFreqpoints;
        /// <summary>
        /// Total preview response, the sum of the three EQ bands plus the device's HPF and LPF,
        /// drawn as the filled series at chart index 1.
        /// </summary>
        private double[] _respFreqpoints;
        /// <summary>
        /// Sum of the three EQ bands only, without HPF and LPF, drawn as the outlined series at
        /// chart index 2; same length as the other two arrays.
        /// </summary>
        private double[] _respHpLpFreqpoints;

        public AudioResp()
        {
            InitializeComponent();
            // Stores the root grid in the inherited _gridMain field.
            _gridMain = gridMain;
        }

        protected override void IntilizeControls()
        {
            // Registered controls are refreshed by UpdateMasterEnabledControls, which runs when a
            // MASTER_SLAVE data change arrives.
            AddMasterEnabledControl(chkEqOn);

            AddMasterEnabledControl(updEqBassG);
            AddMasterEnabledControl(cbEqBassFr);
            AddMasterEnabledControl(updEqMidG);
            AddMasterEnabledControl(cbEqMidFr);
            AddMasterEnabledControl(cbEqMidQ);
            AddMasterEnabledControl(updEqTrebleG);
            AddMasterEnabledControl(cbEqTrebleFr);

            // Fills the combo boxes before any SelectedIndex is written, because
            // UpdateEqParameters selects items by the device's index into these lists.
            InitilizeEq();

            UpdatePresetLoaded();
        }

        private void InitilizeEq()
        {
            // Gain range of -12 to 12 dB in 1 dB steps matches the gain range passed to
            // InitEqGraph, so the curve stays inside the chart.
            updEqBassG.Minimum = -12;
            updEqBassG.Maximum = 12;
            updEqBassG.Interval = 1;
            updEqBassG.ValueChanged += Eq_ValueChanged;
            // Combo item order follows the device's frequency table, so a combo index equals the
            // device FreqIndex that Apply sends back.
            for (var i = 0; i < _tx.Eq.LowPass.Frequencies.Count(); i++)
            {
                cbEqBassFr.Items.Add(
                    new ComboBoxItem {Content = _tx.Eq.LowPass.Frequencies[i], Tag = _tx.Eq.LowPass.Frequencies[i]});
            }

            cbEqBassFr.SelectionChanged += CbEq_SelectionChanged;

            updEqMidG.Minimum = -12;
            updEqMidG.Maximum = 12;
            updEqMidG.Interval = 1;
            updEqMidG.ValueChanged += Eq_ValueChanged;
            for (var i = 0; i < _tx.Eq.BandPass.Frequencies.Count(); i++)
            {
                cbEqMidFr.Items.Add(
                    new ComboBoxItem {Content = _tx.Eq.BandPass.Frequencies[i], Tag = _tx.Eq.BandPass.Frequencies[i]});
            }

            // Q choices are listed in device table order, so the selected index is the QIndex
            // written by Apply.
            for (var i = 0; i < _tx.Eq.BandPass.Qs.Count(); i++)
            {
                cbEqMidQ.Items.Add(new ComboBoxItem {Content = _tx.Eq.BandPass.Qs[i], Tag = _tx.Eq.BandPass.Qs[i]});
            }

            cbEqMidFr.SelectionChanged += CbEq_SelectionChanged;
            cbEqMidQ.SelectionChanged += CbEq_SelectionChanged;

            updEqTrebleG.Minimum = -12;
            updEqTrebleG.Maximum = 12;
            updEqTrebleG.Interval = 1;
            updEqTrebleG.ValueChanged += Eq_ValueChanged;
            for (var i = 0; i < _tx.Eq.HighPass.Frequencies.Count(); i++)
            {
                cbEqTrebleFr.Items.Add(new ComboBoxItem
                    {Content = _tx.Eq.HighPass.Frequencies[i], Tag = _tx.Eq.HighPass.Frequencies[i]});
            }

            cbEqTrebleFr.SelectionChanged += CbEq_SelectionChanged;

            // Chart spans 10 Hz to 20000 Hz and -12 to 12 dB; InitEqGraph pads the gain axis by 3
            // dB on each side.
            InitEqGraph(10, 20000, -12, 12);
        }

        /// <summary>
        /// Builds a two-part frequency grid and configures the axes and series. From minFreqHz up
        /// to 300 Hz the points are 1 Hz apart; above that there are 700 evenly spaced points. For
        /// 10 and 20000 this gives 290 points from 10 to 299, then a step of 19700/700 = 28
        /// (integer division) giving 300, 328, ... up to 300 + 699*28 = 19872. That makes 990
        /// points in total. If minFreqHz is 300 or more, the low part is empty.
        /// </summary>
        private void InitEqGraph(int minFreqHz, int maxFreqHz, int minGaindB, int maxGaindB)
        {
            try
            {
                var numOverFreqsPoints = 700;
                var numUnderFreqspoints = 300;

                // Negative means minFreqHz is already above the fine-grained region, so no 1 Hz
                // points are added.
                var under = numUnderFreqspoints - minFreqHz;
                if (under < 0)
                    under = 0;
                _eqFreqpoints = new double[under + numOverFreqsPoints];
                _respFreqpoints = new double[under + numOverFreqsPoints];
                _respHpLpFreqpoints = new double[under + numOverFreqsPoints];

                for (var i = 0; i < under; i++)
                {
                    _eqFreqpoints[i] = minFreqHz + i;
                }

                // Integer division truncates the step, so the last grid point falls just below
                // maxFreqHz rather than on it.
                var freqIstep = (maxFreqHz - numUnderFreqspoints) / numOverFreqsPoints;
                for (var i = 0; i < numOverFreqsPoints; i++)
                {
                    _eqFreqpoints[i + under] = (i) * freqIstep + numUnderFreqspoints;
                }


                var yAxis = (NumericAxis) sciChart.YAxes[0];
                yAxis.DrawMinorTicks = false;
                yAxis.DrawMinorGridLines = false;
                yAxis.TextFormatting = "0";
                yAxis.AxisTitle = "dB";
                yAxis.Width = 50;
                // Padding by 3 dB gives a -15 to 15 range; RedrawEqGraph clamps curves at -15 so
                // they stop at the bottom edge.
                yAxis.VisibleRange =
                    new Abt.Controls.SciChart.DoubleRange(minGaindB - 3, maxGaindB + 3);

                var xAxis = (LogarithmicNumericAxis) sciChart.XAxes[0];
                xAxis.Height = 50;
                xAxis.LabelProvider = new NotationNumericLabelProvider();
                xAxis.DrawMinorTicks = false;
                xAxis.DrawMinorGridLines = false;
                xAxis.ScientificNotation = ScientificNotation.LogarithmicBase;
                xAxis.TextFormatting = "#.#E+0";
                // Visible X range runs from the first grid point to the last one, 19872 Hz in the
                // default case, rather than to maxFreqHz.
                xAxis.VisibleRange = new Abt.Controls.SciChart.DoubleRange(_eqFreqpoints[0],
                    _eqFreqpoints[_eqFreqpoints.Count() - 1]);
                xAxis.AxisTitle = "Hz";


                // Invisible series whose two points span the chart corners. Adding it first keeps
                // the two visible series at indices 1 and 2, which RedrawEqGraph addresses
                // directly.
                var dummySeries = new FastLineRenderableSeries();
                var dummyData = new XyDataSeries<double, double>();
                dummySeries.SeriesColor = Colors.Transparent;
                dummySeries.IsHitTestVisible = false;
                dummyData.Append(minFreqHz, minGaindB - 3);
                dummyData.Append(maxFreqHz, maxGaindB + 3);
                dummySeries.DataSeries = dummyData;

                // Filled yellow area for the total response; ZeroLineY at the axis bottom makes
                // the fill start from the lower edge.
                var renderSeries = new FastMountainRenderableSeries();
                renderSeries.SeriesColor = Color.FromArgb(255, 200, 200, 0);
                renderSeries.AreaBrush = new SolidColorBrush(Color.FromArgb(255, 200, 200, 0));
                renderSeries.IsHitTestVisible = false;
                renderSeries.ZeroLineY = minGaindB - 3;

                // Green outline with a fully transparent fill (alpha 0), showing only the EQ bands
                // on top of the total area.
                var renderFilteringSeries = new FastMountainRenderableSeries();
                renderFilteringSeries.SeriesColor = Color.FromArgb(255, 0, 150, 0);
                renderFilteringSeries.StrokeThickness = 2;
                renderFilteringSeries.AreaBrush = new SolidColorBrush(Color.FromArgb(00, 200, 200, 0));
                renderFilteringSeries.IsHitTestVisible = false;
                renderFilteringSeries.ZeroLineY = minGaindB - 3;


                sciChart.RenderableSeries.Add(dummySeries);
                sciChart.RenderableSeries.Add(renderSeries);
                sciChart.RenderableSeries.Add(renderFilteringSeries);
            }
            catch (Exception ex)
            {
                // Failures are logged and passed to the handler; the chart may then be left only
                // partly configured.
                Log.WriteStringToLog(ex, "InitEqGraph");
                ExceptionHandler.Handle(ex, true);
            }
        }

        protected override void UpdateParameters()
        {
            UpdateEqParameters();
        }

        private void UpdateEqParameters()
        {
            // The control setters run the hooked change handlers, and the explicit RedrawEqGraph
            // at the end draws the curve once every control holds the device value.
            updEqBassG.Value = _tx.Eq.LowPass.Gain;
            cbEqBassFr.SelectedIndex = _tx.Eq.LowPass.FreqIndex;

            updEqMidG.Value = _tx.Eq.BandPass.Gain;
            cbEqMidFr.SelectedIndex = _tx.Eq.BandPass.FreqIndex;
            cbEqMidQ.SelectedIndex = _tx.Eq.BandPass.QIndex;

            updEqTrebleG.Value = _tx.Eq.HighPass.Gain;
            cbEqTrebleFr.SelectedIndex = _tx.Eq.HighPass.FreqIndex;

            // Checkbox shows the inverse of the bypass flag: checked means EQ active.
            chkEqOn.IsChecked = !_tx.Eq.IsBypass;

            RedrawEqGraph();
        }

        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
            // Both an EQ change and a full EQ read refresh the controls. A preset change matters
            // only on load, and other commands are ignored.
            switch ((Cmd) e.Command)
            {
                case Cmd.EQ:
                    UpdateEqParameters();
                    break;
                case Cmd.RSP_READ_ALL_EQ:
                    UpdateEqParameters();
                    break;
                case Cmd.PRESET:
                    if (e.SubCommand == (int) SubCmd.PRESET_LOAD)
                        UpdatePresetLoaded();
                    break;
                case Cmd.MASTER_SLAVE:
                    UpdateMasterEnabledControls();
                    break;
            }
        }

        protected override void EvidenceChanges()
        {
            // Changed-value marking is done only in master mode; in other modes only the base
            // class runs.
            if (_tx.IsMasterMode)
            {
                DeviceSetting.CheckChanged(chkEqOn, !_tx.Eq.IsBypass);

                DeviceSetting.CheckChanged(updEqBassG, _tx.Eq.LowPass.Gain);
                DeviceSetting.CheckChanged(cbEqBassFr, _tx.Eq.LowPass.Freq);

                DeviceSetting.CheckChanged(updEqMidG, _tx.Eq.BandPass.Gain);
                DeviceSetting.CheckChanged(cbEqMidFr, _tx.Eq.BandPass.Freq);
                DeviceSetting.CheckChanged(cbEqMidQ, _tx.Eq.BandPass.Q);

                DeviceSetting.CheckChanged(updEqTrebleG, _tx.Eq.HighPass.Gain);
                DeviceSetting.CheckChanged(cbEqTrebleFr, _tx.Eq.HighPass.Freq);
            }

            base.EvidenceChanges();
        }

        /// <summary>
        /// Recomputes both preview curves from the controls' current values rather than from device
        /// values, so edits show before Apply. Each filter is evaluated at every grid point for a
        /// 48000 Hz sample rate, and the per-filter results are summed point by point. HPF and LPF
        /// text labels are rebuilt each time after clearing old annotations.
        /// </summary>
        private void RedrawEqGraph()
        {
            try
            {
                sciChart.Annotations.Clear();

                var arraySize = _respFreqpoints.Length;
                var basRespFreqpoints = new double[arraySize];
                var midRespFreqpoints = new double[arraySize];
                var trbRespFreqpoints = new double[arraySize];
                var lpfRespFreqpoints = new double[arraySize];
                var hpfRespFreqpoints = new double[arraySize];

                for (var i = 0; i < arraySize; i++)
                {
                    _respFreqpoints[i] = -12;
                    _respHpLpFreqpoints[i] = -12;
                }

                var hpfFreq = 0;
                var lpfFreq = 0;
                // Highest LPF cutoff in the device table; an LPF set below it still gets a label
                // even when its curve never drops below -12.
                var MaxFreqHz =
                    (int) _tx.OpModeData.LPF.ValuesTable[_tx.OpModeData.LPF.ValuesTable.Count() - 1];

                EqFilter bassFilter = null;
                EqFilter midFilter = null;
                EqFilter trebleFilter = null;

                // A band without a selection gets no filter, so its array stays all zeros and adds
                // nothing to the sums.
                if (cbEqBassFr.SelectedIndex >= 0)
                    bassFilter = EqFilter.LowShelf(48000, _tx.Eq.LowPass.Frequencies[cbEqBassFr.SelectedIndex], 0,
                        (float) updEqBassG.Value);
                if (cbEqMidFr.SelectedIndex >= 0 && cbEqMidQ.SelectedIndex >= 0)
                    midFilter = EqFilter.PeakingEQ(48000, _tx.Eq.BandPass.Frequencies[cbEqMidFr.SelectedIndex],
                        (float) _tx.Eq.BandPass.Qs[cbEqMidQ.SelectedIndex], (float) updEqMidG.Value.Value);
                if (cbEqTrebleFr.SelectedIndex >= 0)
                    trebleFilter = EqFilter.HighShelf(48000, _tx.Eq.HighPass.Frequencies[cbEqTrebleFr.SelectedIndex],
                        0,
                        (float) updEqTrebleG.Value);

                // HPF and LPF cutoffs come from the device's operating-mode data, not from
                // controls on this page, so they are shown here but not edited.
                if (_tx.OpModeData.HPF.IsEditable)
                    hpfFreq = Convert.ToInt32(_tx.OpModeData.HPF.Value);
                else
                    hpfFreq = Convert.ToInt32(_tx.OpModeData.HPF.Value);

                if (_tx.OpModeData.LPF.IsEditable)
                    lpfFreq = Convert.ToInt32(_tx.OpModeData.LPF.Value);
                else
                    lpfFreq = Convert.ToInt32(_tx.OpModeData.LPF.Value);

                var hpfFilter = EqFilter.HighPassFilter(48000, hpfFreq, 1);
                var lpfFilter = EqFilter.LowPassFilter(48000, lpfFreq, 1);

                // Null-conditional calls skip missing bands, leaving their zero-filled arrays in
                // place.
                bassFilter?.CalcMagnitude(_eqFreqpoints, 48000, ref basRespFreqpoints, 0, arraySize);
                midFilter?.CalcMagnitude(_eqFreqpoints, 48000, ref midRespFreqpoints, 0, arraySize);
                trebleFilter?.CalcMagnitude(_eqFreqpoints, 48000, ref trbRespFreqpoints, 0, arraySize);
                hpfFilter.CalcMagnitude(_eqFreqpoints, 48000, ref hpfRespFreqpoints, 0, arraySize);
                lpfFilter.CalcMagnitude(_eqFreqpoints, 48000, ref lpfRespFreqpoints, 0, arraySize);

                // Flags limit the chart to at most one HP label and one LP label per redraw.
                var isHpfLabelShowed = false;
                var isLpfLabelShowed = false;
                for (var i = 0; i < arraySize; i++)
                {
                    _respFreqpoints[i] = basRespFreqpoints[i] + midRespFreqpoints[i] + trbRespFreqpoints[i] +
                                         hpfRespFreqpoints[i] + lpfRespFreqpoints[i];

                    _respHpLpFreqpoints[i] = basRespFreqpoints[i] + midRespFreqpoints[i] + trbRespFreqpoints[i];

                    // HP label goes at the first grid point where the HPF curve rises above -12.
                    // The flag is set even when hpfFreq is 0, so in that case no label appears at
                    // all.
                    if (hpfRespFreqpoints[i] > -12f && !isHpfLabelShowed)
                    {
                        if (hpfFreq > 0)
                        {
                            var textAnnotation = new TextAnnotation();
                            textAnnotation.Text = "HP Filter";
                            textAnnotation.FontSize = 9;
                            textAnnotation.Foreground = Brushes.White;
                            textAnnotation.X1 = _eqFreqpoints[i];
                            textAnnotation.Y1 = -11;
                            sciChart.Annotations.Add(textAnnotation);
                        }

                        isHpfLabelShowed = true;
                    }

                    // LP label goes at the first point where the LPF curve falls below -12.
                    // Failing that, it goes at the last grid point when the cutoff is below
                    // MaxFreqHz. The right anchor keeps the text inside the chart at that edge.
                    if (lpfRespFreqpoints[i] < -12f || (i == arraySize - 1 && lpfFreq < MaxFreqHz))
                    {
                        if (!isLpfLabelShowed)
                        {
                            var textAnnotation = new TextAnnotation();
                            textAnnotation.Text = "LP Filter";
                            textAnnotation.FontSize = 9;
                            textAnnotation.HorizontalAnchorPoint = HorizontalAnchorPoint.Right;
                            textAnnotation.Foreground = Brushes.White;
                            textAnnotation.X1 = _eqFreqpoints[i];
                            textAnnotation.Y1 = -11;
                            sciChart.Annotations.Add(textAnnotation);
                            isLpfLabelShowed = true;
                        }
                    }

                    // Clamping to -15, the bottom of the visible Y range, keeps deep attenuation
                    // from pushing the curves below the plot.
                    if (_respFreqpoints[i] < -15)
                        _respFreqpoints[i] = -15;

                    if (_respHpLpFreqpoints[i] < -15)
                        _respHpLpFreqpoints[i] = -15;
                }


                // Fresh data series are built on every redraw and replace the previous ones;
                // indices 1 and 2 rely on the Add order in InitEqGraph.
                var chart1XyDataSeries = new XyDataSeries<double, double>();
                var chart2XyDataSeries = new XyDataSeries<double, double>();
                chart1XyDataSeries.Append(_eqFreqpoints, _respFreqpoints);
                chart2XyDataSeries.Append(_eqFreqpoints, _respHpLpFreqpoints);

                ((FastMountainRenderableSeries) sciChart.RenderableSeries[1]).DataSeries = chart1XyDataSeries;
                ((FastMountainRenderableSeries) sciChart.RenderableSeries[2]).DataSeries = chart2XyDataSeries;
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "RedrawEqGraph");
                ExceptionHandler.Handle(ex, true);
            }
        }

        /// <summary>
        /// Any gain change only redraws the preview; nothing is sent to the device until Apply.
        /// </summary>
        private void Eq_ValueChanged(object sender, RoutedEventArgs e)
        {
            RedrawEqGraph();
        }

        /// <summary>
        /// Frequency and Q selection changes redraw the preview the same way.
        /// </summary>
        private void CbEq_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RedrawEqGraph();
        }

        /// <summary>
        /// Bypass checkbox follows the EqBypass lock, while every band control shares the EqCurve
        /// lock; the mid Q control has no paired second control.
        /// </summary>
        private void UpdatePresetLoaded()
        {
            UpdatePresetLockParameter(lockEqOn, LoadLockParam.EqBypass, chkEqOn, null);
            UpdatePresetLockParameter(lockEq, LoadLockParam.EqCurve, updEqBassG, cbEqBassFr);
            UpdatePresetLockParameter(lockEq, LoadLockParam.EqCurve, updEqMidG, cbEqMidFr);
            UpdatePresetLockParameter(lockEq, LoadLockParam.EqCurve, cbEqMidQ, null);
            UpdatePresetLockParameter(lockEq, LoadLockParam.EqCurve, updEqTrebleG, cbEqTrebleFr);
        }

        /// <summary>
        /// In master mode, compares each control with the device value and sends one write per
        /// differing parameter, so unchanged values cause no traffic. Gains are sent as whole dB
        /// values, while frequencies and Q are sent as indices into the device tables.
        /// </summary>
        public override bool Apply()
        {
            var errors = false;
            if (_tx.IsMasterMode)
            {
                if (updEqBassG.Value != _tx.Eq.LowPass.Gain)
                    _tx.SendCmd_WriteEq(Band.Low, Param.Gain, (int) updEqBassG.Value.Value);
                if (cbEqBassFr.SelectedIndex != _tx.Eq.LowPass.FreqIndex)
                    _tx.SendCmd_WriteEq(Band.Low, Param.Freq, cbEqBassFr.SelectedIndex);

                if (updEqMidG.Value != _tx.Eq.BandPass.Gain)
                    _tx.SendCmd_WriteEq(Band.Medium, Param.Gain, (int) updEqMidG.Value.Value);
                if (cbEqMidFr.SelectedIndex != _tx.Eq.BandPass.FreqIndex)
                    _tx.SendCmd_WriteEq(Band.Medium, Param.Freq, cbEqMidFr.SelectedIndex);
                if (cbEqMidQ.SelectedIndex != _tx.Eq.BandPass.QIndex)
                    _tx.SendCmd_WriteEq(Band.Medium, Param.Q, cbEqMidQ.SelectedIndex);

                if (updEqTrebleG.Value != _tx.Eq.HighPass.Gain)
                    _tx.SendCmd_WriteEq(Band.High, Param.Gain, (int) updEqTrebleG.Value.Value);
                if (cbEqTrebleFr.SelectedIndex != _tx.Eq.HighPass.FreqIndex)
                    _tx.SendCmd_WriteEq(Band.High, Param.Freq, cbEqTrebleFr.SelectedIndex);

                // Checkbox state is inverted into the bypass flag before sending, mirroring
                // UpdateEqParameters.
                if (chkEqOn.IsChecked.Value != !_tx.Eq.IsBypass) _tx.SendCmd_WriteEqBypass(!chkEqOn.IsChecked.Value);
            }

            return errors;
        }
    }
}
