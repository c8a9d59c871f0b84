/*
 * Shows and edits the settings and live readings of one MPA221 device in a WPF user control,
 * working through the device's main processor cast to FSProc. On the first load it sets the
 * numeric ranges and builds the power-limit chart. On each load it subscribes to the processor's
 * DataChanged event and fills the labels and controls from the cached device model. A 500 ms
 * dispatcher timer highlights edited values, polls temperature and voltages, and redraws the
 * transmitter markers, while DataChanged replies update the matching controls under the _updating
 * flag. Apply sends only the changed lock and display values and then saves all parameters; Reset
 * copies the device values back.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Reflection;
using System.Security.Cryptography;
using System;
using SeldeVo;
using SeldeVo.MPA221;
using static Norberio.Protocol.NETv2Msg;
using static Norberio.Protocol.Msg;
using EventHandler = System.EventHandler;
using Norberio.Protocol;
using System.Collections.Generic;


using ListViewVirtualize;
using Microsoft.Win32;
using System.Threading;
using System.Linq;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using System.Windows.Threading;
using System.Xml.Serialization;

using Wpf_SelvaVio.MPA221;
using static System.Windows.Forms.Control;

namespace Wpf_SelvaVio.MPA221
{
    /// <summary>
    /// Interaction logic for NewMPA221DeviceParam.xaml
    /// </summary>
    public partial class NewMPA221DeviceParam :  UserControl, INotifyPropertyChanged, ISetting
    {
        #region INotifyPropertyChanged Members
        /// <summary>
        /// Raised through OnPropertyChanged by ParamChange, Advanced, ShowApplyReset and
        /// ShowIntest; the read-only width and height properties never raise it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The null check skips raising when nothing is subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        //**********************************************************************
        private bool _ParamChange = true;

        /// <summary>
        /// Stores the flag and raises PropertyChanged on every set, even when the value is
        /// unchanged.
        /// </summary>
        public bool ParamChange
        {
            get { return _ParamChange; }

            set
            {
                _ParamChange = value; OnPropertyChanged("ParamChange");
            }
        }

        /*********************************************************************/
        private bool _Advanced;

        /// <summary>
        /// The field is updated before MakeAdvanced runs, so that method sees the new value of
        /// _Advanced.
        /// </summary>
        public bool Advanced
        {
            get { return _Advanced; }

            set
            {
                _Advanced = value;
                MakeAdvanced();
                OnPropertyChanged("Advanced");
            }
        }

        /*********************************************************************/
        private bool _ShowApplyReset = true;

        /// <summary>
        /// Setting this shows or collapses the Apply and Reset buttons through ShowBtnApplyReset
        /// before notifying; the field's initial true is only stored, and the buttons change only
        /// when the setter runs.
        /// </summary>
        public bool ShowApplyReset
        {
            get { return _ShowApplyReset; }

            set
            {
                _ShowApplyReset = value;
                ShowBtnApplyReset(_ShowApplyReset);
                OnPropertyChanged("ShowApplyReset");
            }
        }

        /*********************************************************************/
        private bool _ShowIntest = true;

        /// <summary>
        /// Setting this widens or zeroes the caption column of every tree header through
        /// ShowAllIntest; as with ShowApplyReset, the initial true is only stored.
        /// </summary>
        public bool ShowIntest
        {
            get { return _ShowIntest; }

            set
            {
                _ShowIntest = value;
                ShowAllIntest(_ShowIntest);
                OnPropertyChanged("ShowIntest");
            }
        }

        /// <summary>
        /// Caption column width in pixels; ShowIntestItem gives child headers this value minus 20,
        /// so 140 becomes 120 when captions are shown.
        /// </summary>
        private int _intestWidth = 140;
        public int IntestWidth { get { return _intestWidth; } }

        /// <summary>
        /// Read-only fixed value with no setter, so it stays at 200.
        /// </summary>
        private int _paramWidth = 200;
        public int ParamWidth { get { return _paramWidth; } }

        private int _initialHeight = 200;
        public int InitialHeight { get { return _initialHeight; } }

        /*********************************************************************/
        public event EventHandler GlobalItemExpand;
        /*********************************************************************/
        #region PrivateFiellds

        private SeldeVo.MPA221.MPA221 _Device;
        /// <summary>
        /// Drives the periodic refresh; it is created and started in the constructor and stopped
        /// only from MainWindow_Closing.
        /// </summary>
        private DispatcherTimer _DifferenceTimer;
        /// <summary>
        /// Last transmitter frequencies in Hz and powers drawn on the chart by
        /// RefreshPowerProfiles; the markers are redrawn only when a current reading differs from
        /// these.
        /// </summary>
        private int _tx0precfreq;
        private int _tx1precfreq;
        /// <summary>
        /// Starts at -1, so a first power reading other than -1 counts as a change and the markers
        /// get drawn.
        /// </summary>
        private int _tx0precpwr = -1;
        private int _tx1precpwr = -1;
        /// <summary>
        /// True while OnMTK_DataChanged copies device data into the controls; Reset,
        /// EvidenceChanges and MonitorMeasure return at once while it is set.
        /// </summary>
        private bool _updating;
        /// <summary>
        /// Product title taken from the main window's assembly and used as the caption of error
        /// message boxes; it stays empty when the attribute is absent.
        /// </summary>
        private string ProductName;
        #endregion

        /*********************************************************************/
        private bool _firstTimeLoaded = false;
        /*********************************************************************/
        public NewMPA221DeviceParam(SeldeVo.MPA221.MPA221 Device, Window Wnd)
        {
            // The named XAML controls exist only after this call, so it must come before anything
            // touches them.
            InitializeComponent();

            _Device = Device;
            ProductName = String.Empty;

            // The attribute is read from the assembly of Application.Current.MainWindow's type, so
            // a main window must already be set when this control is built.
            object[] appTitleAttribs = Application.Current.MainWindow.GetType().Assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), true);
            if (null != appTitleAttribs && appTitleAttribs.Length > 0)
            {
                ProductName = (appTitleAttribs[0] as AssemblyProductAttribute).Product;
            }
            // Hooking the owner window's Closing event lets the timer be stopped when the window
            // closes; with a null window the timer is never stopped here.
            if (Wnd != null)
            {
                Wnd.Closing += this.MainWindow_Closing;
            }
            // ContextIdle priority runs ticks only after higher-priority dispatcher work such as
            // input and rendering. Binding to this.Dispatcher keeps the tick handler on the UI
            // thread.
            _DifferenceTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, this.Dispatcher);
            // A 500 ms period gives two highlight checks, two poll requests and possibly two chart
            // redraws per second.
            _DifferenceTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            _DifferenceTimer.Tick += HandleAnimationTick;
            _DifferenceTimer.Start();
        }

        /*********************************************************************/
        /*********************************************************************/
        private void HandleAnimationTick(object sender, EventArgs e)
        {
            // Order per tick: highlight edited controls, ask the device for temperature and
            // voltages (the answers arrive later through OnMTK_DataChanged), then redraw the
            // transmitter markers if their frequency or power moved.
            this.EvidenceChanges();
            this.MonitorMeasure();
            this.RefreshPowerProfiles();
        }
        /*********************************************************************/
        public void ExpandedItem(TreeViewItem item)
        {
            // Keeps top-level tree items with the same Name expanded or collapsed together: every
            // other item named like the given one copies its IsExpanded.
            try
            {
                for (int i = 0; i < treeParameters.Items.Count; i++)
                {
                    try
                    {
                        // Items that are not TreeViewItem throw on this cast; the inner catch logs
                        // it and the loop continues with the next item.
                        TreeViewItem itemp = (TreeViewItem)treeParameters.Items[i];
                        // Unnamed items never match, and the given item itself is skipped.
                        if ((itemp != item) && (itemp.Name != null) && (item.Name != null) && (itemp.Name == item.Name))
                        {
                            itemp.IsExpanded = item.IsExpanded;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /**********************************************************************/
        public void ShowBtnApplyReset(bool Show)
        {
            try
            {
                // Collapsed rather than Hidden, so the buttons also give up their layout space.
                if (Show)
                {
                    this.btnApply.Visibility = Visibility.Visible;
                    this.btnReset.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnApply.Visibility = Visibility.Collapsed;
                    this.btnReset.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /**********************************************************************/
        private void EvidenceChanges()
        {
            // The timer calls this on the UI thread. A call from another thread is re-sent
            // synchronously through Invoke, and the original call then returns.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() => EvidenceChanges());
                return;
            }

            FSProc mtk;
            SolidColorBrush Blue;
            SolidColorBrush Black;
            try
            {
                // Highlighting is skipped while device data is being written into the controls and
                // while the device is not opened.
                if (_updating)
                    return;

                if (!_Device.IsOpened)
                    return;

                mtk = (FSProc)_Device.MainProcessor;

                // New brushes are made each tick. DarkCyan marks a control whose value differs
                // from the device's; the normal look is a transparent background or black text.
                Blue = new SolidColorBrush(Colors.DarkCyan);
                Black = new SolidColorBrush(Colors.Black);

                // The check box must hold true or false here, because IsChecked.Value throws on
                // its null state; the catch below logs that.
                if (this.chLocked.IsChecked.Value != mtk.IsPanelLocked)
                    this.chLocked.Background = Blue;
                else
                    this.chLocked.Background = Brushes.Transparent;

                // The brightness editor is compared with Display.Contrast, the same pair that
                // Apply writes back.
                if (this.updDisBrightness.Value != mtk.Display.Contrast)
                    this.updDisBrightness.Foreground = Blue;
                else
                    this.updDisBrightness.Foreground = Black;

                if (this.updDisTimeout.Value != mtk.Display.Timeout)
                    this.updDisTimeout.Foreground = Blue;
                else
                    this.updDisTimeout.Foreground = Black;
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /**********************************************************************/
        private void MakeAdvanced()
        {
        }

        /**********************************************************************/
        private void ShowAllIntest(bool Show)
        {
            try
            {
                // Applies the caption column width to each top-level item and, recursively, to its
                // descendants.
                for (int i = 0; i < treeParameters.Items.Count; i++)
                {
                    TreeViewItem itemp = (TreeViewItem)treeParameters.Items[i];
                    ShowIntestItem(itemp, Show);
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }
        /**********************************************************************/
        private void ShowIntestItem(TreeViewItem Item, bool Show)
        {
            try
            {
                // Each child header is expected to be a Grid whose first column is the caption; a
                // child that is not throws and is logged without stopping the loop.
                for (int i = 0; i < Item.Items.Count; i++)
                {
                    try
                    {
                        TreeViewItem item = (TreeViewItem)Item.Items[i];
                        if ((item.Name == "itm_Mode") && (!Show))
                        {
                            item = (TreeViewItem)Item.Items[i];
                        }
                        Grid grid = (Grid)item.Header;

                        if (Show)
                        {
                            // With _intestWidth at 140, child captions get 120 px; a width of 0
                            // hides the column without removing it.
                            grid.ColumnDefinitions[0].Width = new GridLength(_intestWidth - 20);
                        }
                        else
                        {
                            grid.ColumnDefinitions[0].Width = new GridLength(0);
                        }

                        // Recurses only into children that have items of their own; leaves are
                        // handled by this loop alone.
                        if (item.Items.Count > 0)
                            ShowIntestItem(item, Show);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex);
                    }
                }
                try
                {
                    // The parent's own header is sized after its children, with a fixed 120 px
                    // instead of a value derived from _intestWidth.
                    Grid gridp = (Grid)Item.Header;

                    if (Show)
                    {
                        gridp.ColumnDefinitions[0].Width = new GridLength(120);
                    }
                    else
                    {
                        gridp.ColumnDefinitions[0].Width = new GridLength(0);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }
        /**********************************************************************/
        private void btnExpand_Click(object sender, RoutedEventArgs e)
        {
            // The toggle state drives both the button caption and the expansion of every node.
            if (btnExpand.IsChecked.Value)
                btnExpand.Content = "Collapse";
            else
                btnExpand.Content = "Expand";

            for (int i = 0; i < treeParameters.Items.Count; i++)
            {
                try
                {
                    TreeViewItem item = (TreeViewItem)treeParameters.Items[i];
                    // Expands or collapses the whole subtree of each top-level item.
                    ExpandNode(item, btnExpand.IsChecked.Value);
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }
            }
        }
        /**********************************************************************/
        private void ExpandNode(TreeViewItem Item, bool Expand)
        {
            // Depth-first: children are set before their parent, and a child that is not a
            // TreeViewItem is logged and skipped.
            for (int i = 0; i < Item.Items.Count; i++)
            {
                try
                {
                    TreeViewItem item = (TreeViewItem)Item.Items[i];
                    ExpandNode(item, Expand);
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                }
            }
            Item.IsExpanded = Expand;
        }

        /**********************************************************************/
        private void RefreshPowerProfiles()
        {
            try
            {
                // Needs an open port and at least three renderable series, because the last two
                // series are overwritten with the TX1 and TX2 markers below.
                if (_Device.IsPortOpened && sciChart.RenderableSeries.Count >= 3)
                {
                    // Redraws only when either transmitter's tuned frequency or output power
                    // differs from the cached values, so an unchanged device costs no chart work.
                    if (_tx0precfreq != _Device.GetTransmitter(FSProc.TX.TX1).TunedFreq.FreqHz ||
                        _tx1precfreq != _Device.GetTransmitter(FSProc.TX.TX2).TunedFreq.FreqHz ||
                        _tx0precpwr != _Device.GetTransmitter(FSProc.TX.TX1).RfTxPwr.Value ||
                        _tx1precpwr != _Device.GetTransmitter(FSProc.TX.TX2).RfTxPwr.Value)
                    {
                        // The cache is updated before drawing, so a failure while drawing is not
                        // retried until the values change again.
                        _tx0precfreq = _Device.GetTransmitter(FSProc.TX.TX1).TunedFreq.FreqHz;
                        _tx1precfreq = _Device.GetTransmitter(FSProc.TX.TX2).TunedFreq.FreqHz;
                        _tx0precpwr = _Device.GetTransmitter(FSProc.TX.TX1).RfTxPwr.Value;
                        _tx1precpwr = _Device.GetTransmitter(FSProc.TX.TX2).RfTxPwr.Value;

                        // All annotations are removed and rebuilt for both transmitters on every
                        // change.
                        this.sciChart.Annotations.Clear();

                        double Freq = 0;
                        {
                            XyDataSeries<double, double> dataSeries = new XyDataSeries<double, double>();
                            dataSeries.SeriesName = _Device.GetTransmitter(FSProc.TX.TX1).Name.Value;

                            // Converts Hz to MHz, rounded to 6 decimals (1 Hz steps), to match the
                            // MHz x axis; for example, 470250000 Hz becomes 470.25.
                            Freq = Math.Round((Convert.ToDouble(_tx0precfreq) / 1e6), 6);
                            dataSeries.Append(Freq, _tx0precpwr);
                            // The second-to-last series gets a single TX1 point. InitPowerProfiles
                            // inserts its profile series at index 0, which keeps the two marker
                            // series at the end.
                            this.sciChart.RenderableSeries[sciChart.RenderableSeries.Count - 2].DataSeries = dataSeries;
                        }
                        {
                            // A line at the transmitter frequency with bottom alignment, so it
                            // rises from the bottom of the chart to the power value.
                            VerticalLineAnnotation vertAnnotation = new VerticalLineAnnotation();
                            vertAnnotation.Stroke = Brushes.WhiteSmoke;
                            vertAnnotation.FontSize = 8;
                            vertAnnotation.ShowLabel = false;
                            vertAnnotation.VerticalAlignment = VerticalAlignment.Bottom;
                            vertAnnotation.X1 = Freq;
                            vertAnnotation.Y1 = _tx0precpwr;
                            this.sciChart.Annotations.Add(vertAnnotation);
                        }
                        {
                            TextAnnotation textAnnotation = new TextAnnotation();
                            textAnnotation.Foreground = Brushes.WhiteSmoke;
                            textAnnotation.FontSize = 12;
                            textAnnotation.Text = _Device.GetTransmitter(FSProc.TX.TX1).Name.Value;
                            textAnnotation.X1 = Freq;
                            textAnnotation.Y1 = _tx0precpwr;
                            // TX1's label is anchored by its right edge and TX2's by its left, so
                            // the two names sit on opposite sides of their lines when the
                            // frequencies are close.
                            textAnnotation.HorizontalAnchorPoint = HorizontalAnchorPoint.Right;
                            textAnnotation.VerticalAnchorPoint = VerticalAnchorPoint.Bottom;
                            this.sciChart.Annotations.Add(textAnnotation);
                        }

                        {
                            XyDataSeries<double, double> dataSeries = new XyDataSeries<double, double>();
                            dataSeries.SeriesName = _Device.GetTransmitter(FSProc.TX.TX2).Name.Value;

                            // Freq is reused for TX2, so the line and label below use TX2's
                            // frequency.
                            Freq = Math.Round((Convert.ToDouble(_tx1precfreq) / 1e6), 6);
                            dataSeries.Append(Freq, _tx1precpwr);
                            this.sciChart.RenderableSeries[sciChart.RenderableSeries.Count - 1].DataSeries = dataSeries;
                        }
                        {
                            VerticalLineAnnotation vertAnnotation = new VerticalLineAnnotation();
                            vertAnnotation.Stroke = Brushes.WhiteSmoke;
                            vertAnnotation.FontSize = 8;
                            vertAnnotation.VerticalAlignment = VerticalAlignment.Bottom;
                            vertAnnotation.ShowLabel = false;
                            vertAnnotation.X1 = Freq;
                            vertAnnotation.Y1 = _tx1precpwr;
                            this.sciChart.Annotations.Add(vertAnnotation);
                        }
                        {
                            TextAnnotation textAnnotation = new TextAnnotation();
                            textAnnotation.Foreground = Brushes.WhiteSmoke;
                            textAnnotation.FontSize = 12;
                            textAnnotation.Text = _Device.GetTransmitter(FSProc.TX.TX2).Name.Value;
                            textAnnotation.X1 = Freq;
                            textAnnotation.Y1 = _tx1precpwr;
                            textAnnotation.HorizontalAnchorPoint = HorizontalAnchorPoint.Left;
                            textAnnotation.VerticalAnchorPoint = VerticalAnchorPoint.Bottom;
                            this.sciChart.Annotations.Add(textAnnotation);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /**********************************************************************/
        private void InitPowerProfiles()
        {
            try
            {
                // Builds the static part of the chart: axis ranges from the device band and the
                // profile powers, then one filled step curve per power-limit profile.
                FSProc mtk = (FSProc)_Device.MainProcessor;
                double rangemin = 0;
                double rangemax = 0;
                double freqmin = mtk.DeviceConfig.MinFreqMHz;
                double freqmax = mtk.DeviceConfig.MaxFreqMHz;
                // One hertz expressed in MHz (0.000001), used to start each step just after the
                // previous frequency.
                double epsilon = Math.Round((1.0 / 1000000.0), 6);

                // The first pass finds the highest power among profile points inside the device
                // band; points outside the band are ignored.
                for (int p = 0; p < mtk.PowerLinit.Profiles.Count(); p++)
                {
                    for (int v = 0; v < mtk.PowerLinit.Profiles[p].Values.Count(); v++)
                    {
                        double freq = Math.Round((Convert.ToDouble(mtk.PowerLinit.Profiles[p].Values[v].FreqHz) / 1e6), 6);
                        if (freq >= freqmin && freq <= freqmax && rangemax < mtk.PowerLinit.Profiles[p].Values[v].Power)
                            rangemax = mtk.PowerLinit.Profiles[p].Values[v].Power;
                    }
                }

                NumericAxis y1axis = (NumericAxis)this.sciChart.YAxes[0];
                // The y axis runs from 0 to 10% above that peak, so a peak of 40 gives 0 to 44;
                // the x axis spans the device band.
                y1axis.VisibleRange = new DoubleRange(rangemin, rangemax * 1.1);
                NumericAxis x1axis = (NumericAxis)this.sciChart.XAxes[0];
                x1axis.VisibleRange = new DoubleRange(freqmin, freqmax);

                // Two points at opposite corners of the visible range go into series 0 so that it
                // covers the whole axis area; later inserts at index 0 move it back.
                XyDataSeries<double, double> dataSeries = new XyDataSeries<double, double>();
                dataSeries.Append(freqmin, rangemin);
                dataSeries.Append(freqmax, rangemax * 1.1);
                this.sciChart.RenderableSeries[0].DataSeries = dataSeries;

                for (int p = 0; p < mtk.PowerLinit.Profiles.Count(); p++)
                {
                    // For each profile, values maps each in-band frequency to a power, and
                    // freqkeys collects each frequency once for sorting.
                    Dictionary<double, double> values = new Dictionary<double, double>();
                    List<double> freqkeys = new List<double>();
                    for (int v = 0; v < mtk.PowerLinit.Profiles[p].Values.Count(); v++)
                    {
                        double freq = Math.Round((Convert.ToDouble(mtk.PowerLinit.Profiles[p].Values[v].FreqHz) / 1e6), 6);
                        if (freq >= freqmin && freq <= freqmax)
                        {
                            // When a frequency repeats, the lowest power among its entries is
                            // kept.
                            if (!values.ContainsKey(freq))
                            {
                                freqkeys.Add(freq);
                                if (rangemax < mtk.PowerLinit.Profiles[p].Values[v].Power)
                                    rangemax = mtk.PowerLinit.Profiles[p].Values[v].Power;
                                values.Add(freq, mtk.PowerLinit.Profiles[p].Values[v].Power);
                            }
                            else if (values[freq] > mtk.PowerLinit.Profiles[p].Values[v].Power)
                                values[freq] = mtk.PowerLinit.Profiles[p].Values[v].Power;
                        }
                    }
                    // Sorted ascending so the steps are appended from left to right.
                    freqkeys.Sort();
                    XyDataSeries<double, double> ds = new XyDataSeries<double, double>();
                    ds.SeriesName = (string)mtk.PowerLinit.Profiles[p].Name;

                    // A profile with no point inside the band gets no series.
                    if (freqkeys.Count > 0)
                    {
                        FastMountainRenderableSeries series = new FastMountainRenderableSeries();
                        series.SeriesColor = Colors.Green;
                        series.AreaBrush = Brushes.Green;
                        // Extends the first value back to the lower band edge.
                        if (freqkeys[0] > freqmin)
                            ds.Append(freqmin, values[freqkeys[0]]);
                        for (int f = 0; f < freqkeys.Count; f++)
                        {
                            // Each step ends at its key and starts 1 Hz after the previous key, so
                            // the value at a key holds over the span leading up to it. With band
                            // 470–790 and keys 500 (20) and 600 (30): (470,20), (500,20),
                            // (500.000001,30), (600,30), (600.000001,0), (790,0).
                            if (f > 0)
                                ds.Append(freqkeys[f - 1] + epsilon, values[freqkeys[f]]);
                            ds.Append(freqkeys[f], values[freqkeys[f]]);
                        }
                        // After the last key the curve drops to 0 and stays there up to the upper
                        // band edge.
                        if (freqkeys[freqkeys.Count - 1] < freqmax)
                        {
                            ds.Append(freqkeys[freqkeys.Count - 1] + epsilon, 0);
                            ds.Append(freqmax, 0);
                        }
                        series.DataSeries = ds;
                        // Inserted at index 0, so each profile sits before the series already
                        // present and the two transmitter marker series stay last.
                        this.sciChart.RenderableSeries.Insert(0, series);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /**********************************************************************/
        private void InitializeControls()
        {
            try
            {
                FSProc mtk = (FSProc)_Device.MainProcessor;
                // The profile curves are built once here; the transmitter markers are added later
                // by the timer.
                this.InitPowerProfiles();

                // Brightness 0–15 and timeout 5–120 both fit the byte casts that Apply uses when
                // writing the display.
                this.updDisBrightness.Minimum = 0;
                this.updDisBrightness.Maximum = 15;
                this.updDisBrightness.Step = 1.00;

                this.updDisTimeout.Minimum = 5;
                this.updDisTimeout.Maximum = 120;
                this.updDisTimeout.Step = 1.00;

                // Limits the text that btnSendMessage_Click sends to 12 typed characters.
                this.txtMessage.MaxLength = 12;
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
                // On failure, the user sees the message under a caption made of the device model
                // name and serial.
                MessageBox.Show(ex.Message, String.Format("{0} {1}", WDevice.GetDeviceModelName(_Device.DeviceModel), _Device.Serial.Value), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /*********************************************************************/
        private void cbParamValue_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Each ComboBoxItem holds in its Tag the control that edits that choice; only the
                // selected item's control is shown, and all others are collapsed.
                ComboBox combo = (ComboBox)sender;
                for (int i = 0; i < combo.Items.Count; i++)
                {
                    ComboBoxItem item = (ComboBoxItem)combo.Items[i];
                    // An item whose Tag is not a Control throws here; the catch logs it, and the
                    // remaining items are not processed.
                    Control control = (Control)item.Tag;
                    if (item == (ComboBoxItem)combo.SelectedItem)
                    {
                        control.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        control.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }
        /*********************************************************************/
        public DependencyObject FindChild(DependencyObject reference, string childName, Type childType)
        {
            // Depth-first search of the visual tree for the first element whose exact runtime type
            // is childType (subclasses do not match) and, when childName is non-empty, whose Name
            // equals it. Returns null when nothing matches or reference is null.
            DependencyObject foundChild = null;
            if (reference != null)
            {
                int childrenCount = VisualTreeHelper.GetChildrenCount(reference);
                for (int i = 0; i < childrenCount; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(reference, i);
                    // If the child is not of the request child type child
                    if (child.GetType() != childType)
                    {
                        // recursively drill down the tree
                        foundChild = FindChild(child, childName, childType);
                        if (foundChild != null)
                            break;
                    }
                    else if (!string.IsNullOrEmpty(childName))
                    {
                        // A child of the requested type with a different name is neither returned
                        // nor searched into.
                        var frameworkElement = child as FrameworkElement;
                        // If the child's name is set for search
                        if (frameworkElement != null && frameworkElement.Name == childName)
                        {
                            // if the child's name is of the request name
                            foundChild = child;
                            break;
                        }
                    }
                    else
                    {
                        // child element found.
                        foundChild = child;
                        break;
                    }
                }
            }
            return foundChild;
        }

        /*********************************************************************/
        private void MonitorMeasure()
        {
            // No requests are sent while _updating is set, so polling does not start during a data
            // update.
            if (_updating)
                return;

            try
            {
                FSProc mtk = (FSProc)_Device.MainProcessor;

                // Only sends the requests; the answers come back through DataChanged as TEMP and
                // V_MONITOR and are shown there.
                mtk.SendCmd_ReadTemp();
                mtk.SendCmd_ReadVoltages();
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /*********************************************************************/
        private object AddError(string sError)
        {
            // Builds an error row with two 120 px columns and the bold label in the second,
            // leaving the first empty where the caption column would be.
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            Label lbl = new Label();
            lbl.FontSize = 13.3;
            lbl.FontWeight = System.Windows.FontWeights.Bold;
            lbl.Height = 30;
            lbl.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;

            lbl.Content = sError;
            grid.Children.Add(lbl);
            Grid.SetColumn(lbl, 1);
            Grid.SetRow(lbl, 0);

            return grid;
        }

        /*********************************************************************/
        public void Refresh()
        {
            // Refresh and Reset do the same work: both reload the controls from the device's
            // cached values.
            Reset();
        }

        /*********************************************************************/
        public void Reset()
        {
            // Returns without any change while OnMTK_DataChanged is updating the controls.
            if (_updating)
                return;

            FSProc mtk = (FSProc)_Device.MainProcessor;

            // The labels are filled from values the device object already holds; nothing is
            // requested from the device here.
            this.lblIP.Content = _Device.ConnectionData.Eth.RemoteIP.ToString().Trim();
            this.lblSerial.Content = _Device.Serial.Value.Trim();
            this.lblOptions.Content = _Device.DeviceID.Option.ToString();
            this.lblHWrev.Content = _Device.DeviceID.HWRev.ToString();
            this.lblApp.Content = mtk.AppVersion.ToString();
            this.lblVersion.Content = _Device.ProductVer.ToString();
            // The boot loader version is shown only when known; otherwise the label keeps its
            // previous content.
            if (_Device.MainProcessor.DeviceData.BLVer != null)
                this.lblBoot.Content = _Device.MainProcessor.DeviceData.BLVer.ToString();

            this.lblRange.Content = String.Format("{0} - {1}", mtk.DeviceConfig.MinFreqMHz, mtk.DeviceConfig.MaxFreqMHz);
            this.lblBoards.Content = mtk.DeviceConfig.Boards.Value.ToString();

            this.lblMtkTempMicro.Content = mtk.DeviceTemp.Micro.ToString();
            this.lblMtkTempRfAmpli.Content = mtk.DeviceTemp.RfAmplifier.ToString();

            this.lblExtDCPri.Content = mtk.VoltMonitor.ExtDCPri.ToString();
            this.lblExtDCSec.Content = mtk.VoltMonitor.ExtDCSec.ToString();
            this.lblP12.Content = mtk.VoltMonitor.P12.ToString();
            this.lblP12F.Content = mtk.VoltMonitor.P12F.ToString();
            this.lblP3v3.Content = mtk.VoltMonitor.P3v3.ToString();
            this.lblP5.Content = mtk.VoltMonitor.P5.ToString();
            this.lblP8Tx1.Content = mtk.VoltMonitor.P8Tx1.ToString();
            this.lblP8Tx2.Content = mtk.VoltMonitor.P8Tx2.ToString();

            try
            {
                // The error list is rebuilt from scratch, and the branch is hidden when there is
                // no error data or no codes.
                this.TreeItemErrors.Items.Clear();
                if (mtk.Errors == null || mtk.Errors.Codes.Count == 0)
                {
                    this.TreeItemErrors.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.TreeItemErrors.Visibility = Visibility.Visible;
                }
                if (mtk.Errors != null)
                {
                    for (int i = 0; i < mtk.Errors.Codes.Count; i++)
                    {
                        this.TreeItemErrors.Items.Add(
                            new TreeViewItem() { Header = this.AddError(Errors.GetErrorDescr(mtk.Errors.Codes[i], null)) }
                            );
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
            // Writing the device values back discards any edits not yet applied, which is how the
            // Reset button reverts the form.
            this.chLocked.IsChecked = mtk.IsPanelLocked;
            this.updDisBrightness.Value = mtk.Display.Contrast;
            this.updDisTimeout.Value = mtk.Display.Timeout;
        }

        /*********************************************************************/
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree, so the one-time
            // chart and range setup is guarded by _firstTimeLoaded.
            if (!this._firstTimeLoaded)
            {
                this.InitializeWindow();
                this._firstTimeLoaded = true;
            }
            // Subscribed on every load; the matching Unloaded removes it again, so repeated loads
            // do not stack handlers.
            this.AttachEvents();
            this.Refresh();
        }
        /*********************************************************************/
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.DetachEvents();
        }

        /*********************************************************************/
        private void InitializeWindow()
        {
            InitializeControls();
        }

        /*********************************************************************/
        private void DeInitializeWindow()
        {
        }

        /*********************************************************************/
        private void AttachEvents()
        {
            // Subscribes to the processor's data updates; DetachEvents removes the same handler.
            FSProc mtk = (FSProc)_Device.MainProcessor;

            mtk.DataChanged += OnMTK_DataChanged;
        }

        /*********************************************************************/
        private void DetachEvents()
        {
            FSProc mtk = (FSProc)_Device.MainProcessor;

            mtk.DataChanged -= OnMTK_DataChanged;
        }

        /*********************************************************************/
        public void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // The timer is stopped only when the close goes ahead; a cancelled close leaves it
                // running.
                if (!e.Cancel)
                {
                    _DifferenceTimer.Stop();

                    this.DeInitializeWindow();
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
        }

        /*********************************************************************/
        private void OnMTK_DataChanged(object sender, DataChangedEventArgs e)
        {
            // The device may raise DataChanged off the UI thread, so the call is re-sent
            // synchronously to the dispatcher and the original call returns.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() => OnMTK_DataChanged(sender, e));
                return;
            }

            FSProc mtk = (FSProc)_Device.MainProcessor;
            // Power supply and current updates are ignored and do not touch _updating.
            if (((Cmd)e.Command == Cmd.PWR_SUPPLY) || ((Cmd)e.Command == Cmd.CURRENT))
                return;

            // While this is set, EvidenceChanges, MonitorMeasure and Reset return at once; it is
            // cleared after the switch.
            _updating = true;

            switch ((Cmd)e.Command)
            {
                // Same rebuild as in Reset: the list is emptied and refilled with one row per
                // error code.
                case Cmd.ERRORS:
                    {
                        try
                        {
                            this.TreeItemErrors.Items.Clear();
                            if (mtk.Errors == null || mtk.Errors.Codes.Count == 0)
                            {
                                this.TreeItemErrors.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                this.TreeItemErrors.Visibility = Visibility.Visible;
                            }
                            if (mtk.Errors != null)
                            {
                                for (int i = 0; i < mtk.Errors.Codes.Count; i++)
                                {
                                    this.TreeItemErrors.Items.Add(
                                        new TreeViewItem() { Header = this.AddError(Errors.GetErrorDescr(mtk.Errors.Codes[i], null)) }
                                        );
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteStringToLog(ex);
                        }
                    }
                    break;
                // Each case copies only the data group named by the command into its controls.
                case Cmd.CONFIG:
                    this.lblRange.Content = String.Format("{0} - {1}", mtk.DeviceConfig.MinFreqMHz, mtk.DeviceConfig.MaxFreqMHz);
                    this.lblBoards.Content = mtk.DeviceConfig.Boards.Value.ToString();
                    break;
                case Cmd.TEMP:
                    this.lblMtkTempMicro.Content = mtk.DeviceTemp.Micro.ToString();
                    this.lblMtkTempRfAmpli.Content = mtk.DeviceTemp.RfAmplifier.ToString();
                    break;
                case Cmd.V_MONITOR:
                    this.lblExtDCPri.Content = mtk.VoltMonitor.ExtDCPri.ToString();
                    this.lblExtDCSec.Content = mtk.VoltMonitor.ExtDCSec.ToString();
                    this.lblP12.Content = mtk.VoltMonitor.P12.ToString();
                    this.lblP12F.Content = mtk.VoltMonitor.P12F.ToString();
                    this.lblP3v3.Content = mtk.VoltMonitor.P3v3.ToString();
                    this.lblP5.Content = mtk.VoltMonitor.P5.ToString();
                    this.lblP8Tx1.Content = mtk.VoltMonitor.P8Tx1.ToString();
                    this.lblP8Tx2.Content = mtk.VoltMonitor.P8Tx2.ToString();
                    break;
                // Overwrites the editors with the device values, so a DISPLAY update discards
                // pending brightness and timeout edits.
                case Cmd.DISPLAY:
                    this.updDisBrightness.Value = mtk.Display.Contrast;
                    this.updDisTimeout.Value = mtk.Display.Timeout;
                    break;
                case Cmd.LOCK:
                    this.chLocked.IsChecked = mtk.IsPanelLocked;
                    break;
                // Save, message and any other commands change nothing on screen.
                case Cmd.SAVE_PARAM:
                    break;
                case Cmd.MESSAGE:
                    break;
                default:
                    break;
            }
            _updating = false;
        }

        /*********************************************************************/
        private void OnMTK_ErrorResponse(object sender, ErrorMsgEventArgs e)
        {
            // Uses the same dispatcher re-send as OnMTK_DataChanged.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() => OnMTK_ErrorResponse(sender, e));
                return;
            }

            string sMsg;

            // Without a parse error the response code is described; otherwise the parse error is,
            // and the text is shown under ProductName.
            if (e.ParseError == Norberio.Protocol.Msg.ParseError.NONE)
            {
                sMsg = Norberio.Protocol.NetMsg.GetResponseDescr(e.Code);
            }
            else
            {
                sMsg = Norberio.Protocol.Msg.GetParseErrorDescr(e.ParseError);
            }
            MessageBox.Show(sMsg, ProductName, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /*********************************************************************/
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            this.Apply("All", null);
        }

        /*********************************************************************/
        public void Apply(string sFilter, object value)
        {
            try
            {
                // Nothing is sent when the device is not opened; the message box caption shows the
                // model and serial.
                if (!_Device.IsOpened)
                {
                    MessageBox.Show("Communication Closed!", String.Format("{0} {1}", WDevice.GetDeviceModelName(_Device.DeviceModel), _Device.Serial.Value), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                FSProc mtk = (FSProc)_Device.MainProcessor;

                // The lock is written only when the check box differs from the device state.
                if (this.chLocked.IsChecked.Value != mtk.IsPanelLocked)
                    mtk.SendCmd_WriteRemoteLock(this.chLocked.IsChecked.Value);

                // Brightness and timeout go out in one command, so both are sent if either
                // differs, timeout first and brightness second. The byte casts hold because the
                // editors stop at 15 and 120.
                bool changedisplay = false;
                if (this.updDisBrightness.Value != mtk.Display.Contrast)
                    changedisplay = true;
                if (this.updDisTimeout.Value != mtk.Display.Timeout)
                    changedisplay = true;
                if (changedisplay)
                {
                    mtk.SendCmd_WriteDisplay((byte)this.updDisTimeout.Value, (byte)this.updDisBrightness.Value);
                }

                // Saving runs on every Apply, even when nothing was sent.
                mtk.SaveAllParameters();
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /*********************************************************************/
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            // Reverts the form by reloading it from the device values.
            Refresh();
        }

        private void btnSendMessage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FSProc mtk = (FSProc)_Device.MainProcessor;
                // Sends the trimmed text, or an empty string when only blanks were typed.
                if (this.txtMessage.Text.Trim().Length > 0)
                    mtk.SendCmd_WriteMessage(this.txtMessage.Text.Trim());
                else
                    mtk.SendCmd_WriteMessage("");
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
