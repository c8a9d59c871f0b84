/*
 * Drives a single-channel live-monitor tile for an MPR51Eng receiver in WPF. The constructor sets
 * up the AF and deviation bars with ProviderBar proxies. OnChannelDataChanged and Initialize copy
 * the Rx name, group/channel, frequency, squelch and NR setting into labels. StatusRefresh reads
 * the processor's Status, writes RSSI and deviation values into the proxies, and sets the LEDs,
 * battery display and PLL-lock highlight. InternalRefresh then clears this tile's area of the
 * shared background context and draws both bars into it, while SetStepSize switches fonts,
 * background image and canvas size for each zoom step.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using SeldeVo;
using SeldeVo.MPR51Eng;
using static Norberio.Protocol.NETv2Msg;
using static Norberio.Protocol.Msg;
using System.Globalization;
using System.ComponentModel;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MPR51_ENG
{
    /// <summary>
    /// Interaction logic for MPR51EngLive.xaml
    /// </summary>
    public partial class MPR51EngLive : LiveMonitorCtrl
    {
        TIProc _proc;
        Rx _rx;
        /// <summary>
        /// Maps each squelch-table index to its numeric value. Index 0 is always 0, whatever
        /// TIProc.SQUELCH_TAB holds at position 0.
        /// </summary>
        Dictionary<int, double> _squelchDict;
        /// <summary>
        /// Never assigned here, so it keeps the default 0.0, and the AF bar's minimum and initial
        /// squelch marker start at 0.
        /// </summary>
        double minbar;

        /// <summary>
        /// Caches the last displayed values so labels are rewritten only on change. BatterYCharge
        /// starts at -1, so the first valid battery reading with any other value is always shown.
        /// </summary>
        class Backup
        {
            public int BatterYCharge;
            public int SquelchLevel;
            public Backup()
            {
                BatterYCharge = -1;
                SquelchLevel = 0;
            }

        }
        Backup _backup;
        /// <summary>
        /// StatusRefresh writes the bar values into these objects, and the bars read them through
        /// their PropertyProxy.
        /// </summary>
        private ProviderBar _AfBarPropertyProxy;
        private ProviderBar _DevBarPropertyProxy;
        bool _isPllLocked = true;

        /// <summary>
        /// _proc is set with an "as" cast, so it is null when the device's MainProcessor is not a
        /// TIProc. The squelch table is built before the bars are configured.
        /// </summary>
        public MPR51EngLive(MPR51Eng device, Rx rx, Object deviceInterface, int index)
            : base(device, deviceInterface, index)
        {
            InitializeComponent();
            this._proc = device.MainProcessor as TIProc;
            this._rx = rx;

            InitSquelchTab();

            // Brush order handed to the AF bar is red, yellow, green.
            List<Brush> brushesList = new List<Brush>();
            brushesList.Add(Brushes.Red);
            brushesList.Add(Brushes.Yellow);
            brushesList.Add(Brushes.Green);
            barAf.BrushesList = brushesList;
            barAf.RenderRef = RenderLayer;
            // The AF bar scale runs from minbar (0) to 70, and the squelch marker sits at the
            // minimum until UpdateSquelchLevel moves it.
            barAf.Maximum = 70;
            barAf.Minimum = minbar;
            barAf.SquelchValue = minbar;
            barAf.ShowSquelchValue = true;
            barAf.PeakHeight = 100;
            barAf.IsMono = false;
            this._AfBarPropertyProxy = new ProviderBar();
            barAf.PropertyProxy = this._AfBarPropertyProxy;

            this._DevBarPropertyProxy = new ProviderBar();
            barDev.PropertyProxy = this._DevBarPropertyProxy;

            _backup = new Backup();
            // Hands the battery control to the base class through _batteryBar.
            _batteryBar = battery;
            // Starts the device-ID label with empty text and index -1.
            InitDeviceId(_lIDDev, "", -1, "");
        }

        /// <summary>
        /// The loop starts at 1, so table entry 0 is never parsed. Parsing uses the invariant
        /// culture, so entries need a '.' decimal separator on any system locale. A malformed entry
        /// throws out of the constructor.
        /// </summary>
        private void InitSquelchTab()
        {
            _squelchDict = new Dictionary<int, double>();
            var culture = CultureInfo.InvariantCulture;
            _squelchDict.Add(0, 0);
            for (int i = 1; i < TIProc.SQUELCH_TAB.Count(); i++)
            {
                _squelchDict.Add(i, Double.Parse(TIProc.SQUELCH_TAB[i], culture));
            }
        }

        protected override void _Init()
        {

        }

        protected override void _Loaded()
        {

        }

        void UpdateName(string name)
        {
            m_lTitle.Text = name;
        }

        void UpdateChGr(int ch, int gr)
        {
            _lGrCh.Content = LiveMonitorCtrl.FormatGrCh(gr, ch, _proc.SyncGroup);
        }

        void UpdateFreq(int freqHz)
        {
            _lFreq.Content = LiveMonitorCtrl.FormatFreq(freqHz);
        }


        /// <summary>
        /// A negative level hides the squelch marker and resets it to 0, so -1 gives no marker. Any
        /// level of 0 or more is shown as is, so 12 puts the marker at 12 on the 0–70 scale.
        /// </summary>
        void UpdateSquelchLevel(int level)
        {
            if (level < 0)
            {
                barAf.SquelchValue = 0;
                barAf.ShowSquelchValue = false;
            }
            else
            {
                barAf.SquelchValue = level;
                barAf.ShowSquelchValue = true;
            }
        }

        /// <summary>
        /// If WDevice.GetNrName throws for this value, the error is logged and the label reads
        /// "Unknown".
        /// </summary>
        void UpdateNr(NR nr)
        {
            try
            {
                _lEnr.Content = WDevice.GetNrName(nr);
            }
            catch (Exception ex)
            {
				Log.WriteStringToLog(ex, "UpdateNr");
                _lEnr.Content = "Unknown";
            }
        }

        /// <summary>
        /// When called off the UI thread, the method re-posts itself asynchronously with
        /// BeginInvoke and returns, so the switch only ever runs on the dispatcher thread. A sender
        /// that is not an Rx throws on the cast and is logged and handled.
        /// </summary>
        protected override void OnChannelDataChanged(object sender, DataChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    this.OnChannelDataChanged(sender, e);
                }));
                return;
            }

            try
            {
                Rx rx = (Rx)sender;
                TIProc proc = (TIProc)_device.MainProcessor;
                switch (e.Command)
                {
                    case (int)Cmd.NAME:
                        UpdateName(rx.Name.Value);
                        break;

                    // Only group/channel is refreshed here. The receiver is then asked to read
                    // back the tuned frequency, and the frequency label is updated in the
                    // TUNEFREQUENCY case.
                    case (int)Cmd.TUNECHANNEL:
                        UpdateChGr(rx.TunedChannel.Channel, rx.TunedChannel.Group);
                        rx.SendCmd_ReadTuneFreq();
                        break;

                    case (int)Cmd.TUNEFREQUENCY:
                        UpdateChGr(rx.TunedChannel.Channel, rx.TunedChannel.Group);
                        UpdateFreq(rx.TunedFreq.FreqHz);
                        break;

                    case (int)Cmd.SQUELCH:
                        UpdateSquelchLevel(rx.SquelchLevel);
                        break;

                    // Only subcommand 2 updates the NR label; other subcommands are ignored.
                    case (int)Cmd.NRSYSTEM:
                        if (e.SubCommand == 2)
                        {
                            UpdateNr(rx.SelectedExpander);
                        }
                        break;

                    case (int)Cmd.RXCONFIG:
                        UpdateFreq(rx.TunedFreq.FreqHz);
                        break;
                        
                    // LOCK notifications are accepted and deliberately produce no change.
                    case (int)Cmd.LOCK:
                        break;
                }

            }
            catch (Exception ex)
            {
				Log.WriteStringToLog(ex, "OnChannelDataChanged");
                ExceptionHandler.Handle(ex, true);
            }
        }

        /// <summary>
        /// Fills every label from the current channel state at once. Nothing happens when _ch is
        /// null.
        /// </summary>
        protected override void Initialize()
        {
            try
            {
                if (_ch != null)
                {
                    Rx rx = (Rx)_ch;
                    UpdateName(rx.Name.Value);
                    UpdateChGr(rx.TunedChannel.Channel, rx.TunedChannel.Group);
                    UpdateFreq(rx.TunedFreq.FreqHz);
                    UpdateSquelchLevel(rx.SquelchLevel);
                    UpdateNr(rx.SelectedExpander);
                }
            }
            catch (Exception ex)
            {
				Log.WriteStringToLog(ex, "Initialize");
                ExceptionHandler.Handle(ex, true);
            }
        }

        /// <summary>
        /// Clears the alarm flag on the owning ConnListCtrl. A _deviceInterface of any other type
        /// fails the cast and goes to the handler.
        /// </summary>
        private void BtnAlarm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_deviceInterface != null)
                {
                    ConnListCtrl connListIter = (ConnListCtrl)_deviceInterface;
                    connListIter.Alarm = false;
                }
            }
            catch (Exception ex)
            {
				Log.WriteStringToLog(ex, "BtnAlarm_Click");
                ExceptionHandler.Handle(ex, true);
            }
        }

        /// <summary>
        /// Opens the owner's context menu anchored to this tile on right-click.
        /// </summary>
        private void RootGrid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (_deviceInterface != null)
                {
                    ConnListCtrl connListIter = (ConnListCtrl)_deviceInterface;
                    ContextMenu menu = connListIter.GetContextMenu();
                    menu.PlacementTarget = this;
                    menu.IsOpen = true;
                }
            }
            catch (Exception ex)
            {
				Log.WriteStringToLog(ex, "RootGrid_PreviewMouseRightButtonUp");
                ExceptionHandler.Handle(ex, true);
            }
        }

        public void SetViewStatus(ViewStatus Status, bool ovr = false)
        {
            LiveMonitorCtrl.SetAlarmStatus(_btnAlarm, Status, ovr);
        }

        /// <summary>
        /// Unlike OnChannelDataChanged, this marshals with the blocking Invoke. A clicked tile gets
        /// a 2-pixel border.
        /// </summary>
        protected override void ShowClickedRect()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() => { this.ShowClickedRect(); }));
                return;
            }

            try
            {
                _rectClicked.StrokeThickness = _clicked ? 2 : 0;
                if (_deviceInterface != null)
                {
                    const int idx = 0; //single channel
                    // idx 0 builds the property name "Ch1_Clicked". If _deviceInterface has no
                    // such property, only the border changes.
                    PropertyDescriptor pdInterface = TypeDescriptor.GetProperties(_deviceInterface)[String.Format("Ch{0}_Clicked", idx + 1)];
                    if (pdInterface != null)
                    {
                        pdInterface.SetValue(_deviceInterface, _clicked);
                    }
                }
            }
            catch (Exception ex)
            {
				Log.WriteStringToLog(ex, "ShowClickedRect");
                ExceptionHandler.Handle(ex, true);
            }
        }

        protected override void OnRenderLayerSet()
        {
            barAf.RenderRef = _renderLayer;
            barDev.RenderRef = _renderLayer;
        }

        /// <summary>
        /// Each size unit is a quarter of the default size in 30-pixel columns and 48-pixel rows,
        /// and the size grows by that amount per step above 4. For a 240×192 default: (255/30)=8
        /// →/4=2 and (216/48)=4 →/4=1. At StepSize 5 this gives 240+60=300 by 192+48=240. At step 4
        /// it keeps the default size, and steps below 4 shrink. Steps other than 5 and 6 use the
        /// default fonts and the bckDef background.
        /// </summary>
        protected override void SetStepSize(bool updateChildren = true)
        {
            try
            {
                int sizeW = (int)((_defaultWidth + 15) / 30) / 4;
                int sizeH = (int)((_defaultHeight + 24) / 48) / 4;
                double newWidth = _defaultWidth + (StepSize - 4) * sizeW * 30;
                double newHeight = _defaultHeight + (StepSize - 4) * sizeH * 48;
                switch (StepSize)
                {
                    case 5:
                        m_lTitle.FontSize = 14;
                        _lFreq.FontSize = 17;
                        _lGrCh.FontSize = 9;
                        _lEnr.FontSize = 9;
                        _lBatt.FontSize = 13;
                        _lIDDev.FontSize = 11;
                        _btnAlarm.FontSize = 11;
                        battery.FontSize = 9;

                        bkgImg.Source = (ImageSource)this.Resources["bckStep1"];
                        RecalcCanvas(newWidth, newHeight, true);
                        break;

                    case 6:
                        m_lTitle.FontSize = 16;
                        _lFreq.FontSize = 19;
                        _lGrCh.FontSize = 11;
                        _lEnr.FontSize = 11;
                        _lBatt.FontSize = 15;
                        _lIDDev.FontSize = 13;
                        _btnAlarm.FontSize = 13;
                        battery.FontSize = 10;

                        bkgImg.Source = (ImageSource)this.Resources["bckStep2"];
                        RecalcCanvas(newWidth, newHeight, true);
                        break;

                    default:
                        m_lTitle.FontSize = 12;
                        _lFreq.FontSize = 14;
                        _lGrCh.FontSize = 7;
                        _lEnr.FontSize = 7;
                        _lBatt.FontSize = 11;
                        _lIDDev.FontSize = 9;
                        _btnAlarm.FontSize = 9;
                        battery.FontSize = 8;

                        bkgImg.Source = (ImageSource)this.Resources["bckDef"];
                        RecalcCanvas(newWidth, newHeight, true);
                        break;
                }
            }
            catch (Exception ex)
            {
				Log.WriteStringToLog(ex, "SetStepSize");
                ExceptionHandler.Handle(ex, true);
            }
        }

        /// <summary>
        /// Clears this tile's rectangle on the shared layer before the bars redraw, so the bars do
        /// not draw over old pixels. The position is taken relative to the AF bar's render layer.
        /// The last two FillRectangle arguments are the far corner (offset plus size), not a width
        /// and height. Nothing is drawn while bkgContext is null.
        /// </summary>
        protected override void InternalRefresh()
        {
            if (bkgContext != null)
            {
                Point relativePoint = this.TranslatePoint(new Point(0, 0), barAf.RenderRef);
                int xx = (int)relativePoint.X;
                int yy = (int)relativePoint.Y;

                bkgContext.FillRectangle(xx, yy, (int)(relativePoint.X + this.ActualWidth), (int)(relativePoint.Y + this.ActualHeight), Colors.Transparent);
                barAf.Refresh(bkgContext);
                barDev.Refresh(bkgContext);
            }
        }


        /// <summary>
        /// updateChildren is ignored; resizing is delegated entirely to _RecalcCanvas.
        /// </summary>
        protected override void RecalcCanvas(double newWidth, double newHeight, bool updateChildren = true)
        {
            _RecalcCanvas(RootGrid, bkgImg, newWidth, newHeight);
        }

        /// <summary>
        /// Returns without changes when the tile is hidden or the device port is closed.
        /// </summary>
        public override void StatusRefresh()
        {
            if (!IsVisible) return;
            if (!_device.IsPortOpened) return;

            SeldeVo.MPR51Eng.Status s = _proc.Status;

            // Background and tooltip change only when the lock state differs from the last one
            // stored in _isPllLocked, which starts as true.
            if (_isPllLocked != s.Common.PllLocked)
            {
                _isPllLocked = s.Common.PllLocked;

                if (!s.Common.PllLocked)
                {
                    _lFreq.Background = Brushes.Red;
                    _lFreq.ToolTip = "Pll not locked!";
                }
                else
                {
                    _lFreq.Background = Brushes.Transparent;
                    _lFreq.ToolTip = null;
                }
            }

            // RSSI A and B feed the left and right halves of the AF bar.
            this._AfBarPropertyProxy.LeftBarValue = s.Common.RssiA;
            this._AfBarPropertyProxy.RightBarValue = s.Common.RssiB;

            UpdateLed(ledOn, s.Common.LedOn);
            // The ledAudio indicator is driven by the LedRf state.
            UpdateLed(ledAudio, s.Common.LedRf);

            if (!s.Common.IsScanData)
            {
                // Each receiver LED is blue when its flag is true and black otherwise.
                ledRxA.LedColor = (s.NoScan.RxA == true) ? Colors.Blue : Colors.Black;
                ledRxB.LedColor = (s.NoScan.RxB == true) ? Colors.Blue : Colors.Black;

                if (s.NoScan.BatteryValid)
                {
                    // The value and label are rewritten only when the percentage differs from the
                    // cached one.
                    if (_backup.BatterYCharge != s.NoScan.TrasmitterBatteryPercentage)
                    {
                        battery.Value = s.NoScan.TrasmitterBatteryPercentage;
                        _lBatt.Content = s.NoScan.TrasmitterBatteryPercentage.ToString() + "%";
                        _backup.BatterYCharge = s.NoScan.TrasmitterBatteryPercentage;
                    }
                    // Below 26% the battery control is redrawn on every refresh, even without a
                    // value change.
                    if (battery.Value < 26)
                    {
                        battery.InvalidateVisual();
                    }
                    battery.Visibility = Visibility.Visible;
                    _lBatt.Visibility = Visibility.Visible;
                    battery.Valid = true;
                }
                else
                {
                    _lBatt.Visibility = Visibility.Collapsed;
                    battery.Visibility = Visibility.Collapsed;
                    battery.Valid = false;
                }

                _DevBarPropertyProxy.LeftBarValue = s.NoScan.AudioDevLevel;
                _DevBarPropertyProxy.LeftPeakBarValue = s.NoScan.AudioDevPeak;
            }
            else
            {
                // During a running scan the deviation bar is zeroed and the frequency label
                // follows the scan frequency. Scan data without a running scan leaves everything
                // as it was.
                if (s.Common.IsScanRunning)
                {
                    _DevBarPropertyProxy.LeftBarValue= 0;
                    _DevBarPropertyProxy.LeftPeakBarValue = 0;
                    UpdateFreq(s.Scan.Freq);
                }
            }
        }

        /// <summary>
        /// LedColor values other than the four handled leave the LED's current color unchanged.
        /// </summary>
        private void UpdateLed(Led led, LedColor color)
        {
            switch (color)
            {
                case LedColor.Off:
                    led.LedColor = Colors.Black;
                    break;

                case LedColor.Red:
                    led.LedColor = Colors.Red;
                    break;

                case LedColor.Green:
                    led.LedColor = Colors.Green;
                    break;

                case LedColor.Blue:
                    led.LedColor = Colors.Blue;
                    break;
            }

        }
    }
}
