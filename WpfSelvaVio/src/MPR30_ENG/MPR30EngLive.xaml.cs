/*
 * A WPF live-monitor tile for one receiver channel that shows its name, group/channel, frequency,
 * squelch, NR setting, RSSI, LEDs, battery and audio deviation. Change notifications from the Rx
 * come through OnChannelDataChanged and are moved onto the UI thread before labels are updated.
 * StatusRefresh separately polls the main processor's status and feeds the two bars through their
 * ProviderBar proxies. SetStepSize picks fonts and a background image for the tile size and
 * resizes the canvas. InternalRefresh clears the tile's area of the shared render layer before the
 * bars redraw into it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Wpf_SelvaVio.Plugin;
using System.Globalization;
using System.Linq;
using SeldeVo.MPR30Eng;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace Wpf_SelvaVio.MPR30_ENG
{
    /// <summary>
    /// Logica di interazione per MPR30EngLive.xaml
    /// </summary>
    public partial class MPR30EngLive : LiveMonitorCtrl
    {
        /// <summary>
        /// Obtained with an "as" cast, so it is null when the main processor is not a TIProc;
        /// UpdateChGr and StatusRefresh dereference it without a check.
        /// </summary>
        private SeldeVo.MPR30Eng.TIProc _proc;
        private Rx _rx;
        /// <summary>
        /// Maps each squelch table index to its parsed numeric value, with index 0 fixed at 0.
        /// </summary>
        private Dictionary<int, double> _squelchDict;
        /// <summary>
        /// Never assigned here, so it keeps its default of 0.0, which becomes the AF bar's minimum
        /// and initial squelch value.
        /// </summary>
        double minbar;
        /// <summary>
        /// Remembers the battery percentage last written to the UI, so unchanged readings skip the
        /// update.
        /// </summary>
        Backup _backup;
        /// <summary>
        /// StatusRefresh writes values into these proxies and the bars read them when they refresh.
        /// </summary>
        ProviderBar _AfBarPropertyProxy;
        ProviderBar _DevBarPropertyProxy;

        private bool _isPllLocked = true;

        public MPR30EngLive(SeldeVo.MPR30Eng.MPR30Eng device, Rx rx, object deviceInterface, int index)
            : base(device, deviceInterface, index)
        {
            // InitializeComponent must run first, because the named controls used below are
            // created by it.
            InitializeComponent();
            _proc = device.MainProcessor as SeldeVo.MPR30Eng.TIProc;
            _rx = rx;
            InitSquelchTab();

            // The brushes are handed to the AF bar in the order red, yellow, green.
            List<System.Windows.Media.Brush> brushList = new List<System.Windows.Media.Brush>();
            brushList.Add(Brushes.Red);
            brushList.Add(Brushes.Yellow);
            brushList.Add(Brushes.Green);
            barAf.BrushesList = brushList;
            barAf.RenderRef = RenderLayer;
            // The AF bar spans minbar (0) to 70 and shows the squelch marker from the start.
            barAf.Maximum = 70;
            barAf.Minimum = minbar;
            barAf.SquelchValue = minbar;
            barAf.ShowSquelchValue = true;
            barAf.PeakHeight = 100;
            barAf.IsMono = false;

            _AfBarPropertyProxy = new ProviderBar();
            barAf.PropertyProxy = _AfBarPropertyProxy;

            _DevBarPropertyProxy = new ProviderBar();
            barDev.PropertyProxy = _DevBarPropertyProxy;

            _backup = new Backup();
            // Hands the battery control to the base class through its _batteryBar field.
            _batteryBar = battery;
            // Starts the device id label with empty strings and -1.
            InitDeviceId(_lIDDev, "", -1, "");
        }

        /// <summary>
        /// Inizializza tab per i corrispondenze squelch-value
        /// </summary>
        void InitSquelchTab()
        {
            _squelchDict = new Dictionary<int, double>();
            IFormatProvider fp = CultureInfo.InvariantCulture;
            _squelchDict.Add(0, 0);
            // The loop starts at 1, so entry 0 of SQUELCH_TAB is never parsed and the dictionary
            // holds 0 for it. The other entries are parsed with the invariant culture, and a
            // non-numeric entry throws a FormatException out of the constructor.
            for (int i = 1; i < TIProc.SQUELCH_TAB.Count(); ++i)
                _squelchDict.Add(i, Double.Parse(TIProc.SQUELCH_TAB[i], fp));
        }

        #region LiveMonitorCtrl_Methods

        protected override void _Init()
        {
        }

        protected override void _Loaded()
        {
        }

        #endregion

        #region New_Members

        void UpdateName(string name)
        {
            m_lTitle.Text = name;
        }

        void UpdateChGr(int ch, int gr)
        {
            // FormatGrCh takes group before channel, the reverse of this method's parameters, and
            // also gets the processor's SyncGroup.
            _lGrCh.Content = FormatGrCh(gr, ch, _proc.SyncGroup);
        }

        void UpdateFreq(int freqHz)
        {
            _lFreq.Content = FormatFreq(freqHz);
        }

        void UpdateSquelchLevel(int level)
        {           
            // A negative level hides the squelch marker and parks it at 0. For example, -1 hides
            // the marker and 12 shows it at 12.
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

        void UpdateNr(SeldeVo.NR nr)
        {
            // If GetNrName throws, the error is logged and the label shows "Unknown" instead of
            // failing the caller.
            try
            {
                _lEnr.Content = SeldeVo.WDevice.GetNrName(nr);
            }                    
            catch (Exception e) 
            { 
                Log.WriteStringToLog(e, "UpdateNr");
                _lEnr.Content = "Unknown";
            }
        }

        #endregion

        #region IDevice Members

        /// <summary>
        /// Notifica eventi relativi a variazione parametri canale
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnChannelDataChanged(object sender, Norberio.Protocol.Msg.DataChangedEventArgs e)
        {
            // Notifications can arrive on a non-UI thread. The call is re-queued asynchronously on
            // the dispatcher with the same arguments, and the return keeps this thread from
            // touching controls.
            if (!Dispatcher.CheckAccess()) 
            {
                Dispatcher.BeginInvoke(new System.Action(() => OnChannelDataChanged(sender, e)));
                return;
            }
 
            try
            {
                // A sender that is not an Rx throws here, and the catch below logs and handles it.
                Rx rx = (Rx)sender;
                TIProc proc = (TIProc)_device.MainProcessor;

                switch ((Norberio.Protocol.NETv2Msg.Cmd)e.Command)
                {
                    case Norberio.Protocol.NETv2Msg.Cmd.NAME:
                        UpdateName(rx.Name.Value);
                        break;

                    case Norberio.Protocol.NETv2Msg.Cmd.TUNECHANNEL:
                        UpdateChGr(rx.TunedChannel.Channel, rx.TunedChannel.Group);
                        // Tuning a channel does not bring the frequency with it, so a read is
                        // requested. The reply then arrives as a TUNEFREQUENCY notification, which
                        // updates the frequency label.
                        rx.SendCmd_ReadTuneFreq();
                        break;

                    case Norberio.Protocol.NETv2Msg.Cmd.TUNEFREQUENCY:
                        UpdateChGr(rx.TunedChannel.Channel, rx.TunedChannel.Group);
                        UpdateFreq(rx.TunedFreq.FreqHz);
                        break;

                    case Norberio.Protocol.NETv2Msg.Cmd.SQUELCH:
                        UpdateSquelchLevel(rx.SquelchLevel);
                        break;

                    case Norberio.Protocol.NETv2Msg.Cmd.NRSYSTEM:
                        // Only the select subcommand changes the NR label; other NRSYSTEM
                        // subcommands are ignored.
                        if(e.SubCommand == (int)Norberio.Protocol.NETv2Msg.SubCmd.NRSYSTEM_SELECT)
                            UpdateNr(rx.SelectedExpander);
                        break;

                    case Norberio.Protocol.NETv2Msg.Cmd.SCAN:
                        UpdateFreq(rx.TunedFreq.FreqHz);
                        break;

                    // MEMGROUP and any unlisted command change nothing on the tile.
                    case Norberio.Protocol.NETv2Msg.Cmd.MEMGROUP:
                    default:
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
        /// Init grafica dell'oggetto MPR30EngLive
        /// </summary>
        protected override void Initialize()
        {
            try
            {
                // With no channel attached, the tile keeps whatever its controls already show.
                // Otherwise every label is filled from the Rx's current values, the same updates
                // the individual notifications perform.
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
        #endregion

        #region Events
        private void BtnAlarm_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // Clearing the alarm goes through the owning ConnListCtrl; a device interface of
                // another type throws and is handled below.
                if (_deviceInterface != null)
                    ((ConnListCtrl)_deviceInterface).Alarm = false;
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "BtnAlarm_Click");
                ExceptionHandler.Handle(ex, true);
            }
        }
        private void RootGrid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (_deviceInterface != null)
                {
                    // The shared context menu comes from the ConnListCtrl and is opened anchored
                    // on this tile.
                    ContextMenu cm = ((ConnListCtrl)_deviceInterface).GetContextMenu();
                    cm.PlacementTarget = this;
                    cm.IsOpen = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "RootGrid_PreviewMouseRightButtonUp");
                ExceptionHandler.Handle(ex, true);
            }
        }
        #endregion

        #region Public members
        /// <summary>
        /// Aggiorna la visibilita' dell'oggetto in base allo stato dell'allarme
        /// </summary>
        /// <param name="Status"></param>
        public void SetViewStatus(ViewStatus Status, bool ovr = false)
        {
            // Alarm display is delegated to the base class, using the alarm button as the target.
            SetAlarmStatus(_btnAlarm, Status, ovr);
        }

        protected override void ShowClickedRect()
        {
            if (!Dispatcher.CheckAccess())
            {
                // Unlike OnChannelDataChanged, this uses the synchronous Invoke, so the calling
                // thread waits until the UI has been updated.
                Dispatcher.Invoke(new System.Action(() => ShowClickedRect()));
                return;
            }

            try
            {
                // The selection border is 2 pixels wide when clicked and disappears otherwise.
                _rectClicked.StrokeThickness = (_clicked) ? 2 : 0;

                if (_deviceInterface != null)
                {
                    // With i at 0, the property looked up is always "Ch1_Clicked". It is found by
                    // name through TypeDescriptor on the device interface; if no such property
                    // exists, nothing is set.
                    int i = 0;
                    System.ComponentModel.PropertyDescriptor pd = System.ComponentModel.TypeDescriptor.GetProperties(_deviceInterface)["Ch" + (i + 1).ToString() + "_Clicked"];
                    if (pd != null)
                        pd.SetValue(_deviceInterface, _clicked);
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
            // Both bars must draw into the same render layer that the base class has just set.
            barAf.RenderRef = _renderLayer;
            barDev.RenderRef = _renderLayer;
        }

        protected override void SetStepSize(bool updateChildren = true)
        {
            try
            {
                // The casts apply before the divisions, so these are integer steps. For example, a
                // default width of 225 gives (240/30)/4 = 2, and step size 6 then gives 225 +
                // 2*2*30 = 345. A default height of 168 gives (192/48)/4 = 1, so step size 5 gives
                // 168 + 1*1*48 = 216. Step size 4 leaves both defaults unchanged.
                int incW = (int)(_defaultWidth + 15) / 30 / 4;
                int incH = (int)(_defaultHeight + 24) / 48 / 4;
                double width = _defaultWidth + (this.StepSize - 4) * incW * 30;
                double height = _defaultHeight + (this.StepSize - 4) * incH * 48;

                // Only step sizes 5 and 6 have their own fonts and background. Every other step
                // size, including 4, gets the smallest fonts and the "bckDef" image.
                switch (this.StepSize)
                {
                    case 5:
                        m_lTitle.FontSize = 14;
                        _lFreq.FontSize = 17;
                        _lGrCh.FontSize = 9;
                        _lEnr.FontSize = 9;
                        _lBatt.FontSize = 13; /* Battery label */
                        _lIDDev.FontSize = 11;
                        _btnAlarm.FontSize = 11;
                        battery.FontSize = 9; /* Battery bar */

                        bkgImg.Source = (BitmapImage)this.Resources["bckStep1"];
                        RecalcCanvas(width, height, true);
                        break;
                    case 6:
                        m_lTitle.FontSize = 16;
                        _lFreq.FontSize = 19;
                        _lGrCh.FontSize = 11;
                        _lEnr.FontSize = 11;
                        _lBatt.FontSize = 15; /* Battery label */
                        _lIDDev.FontSize = 13;
                        _btnAlarm.FontSize = 13;
                        battery.FontSize = 10; /* Battery bar */

                        bkgImg.Source = (BitmapImage)this.Resources["bckStep2"];
                        RecalcCanvas(width, height, true);
                        break;
                    default:
                        m_lTitle.FontSize = 12;
                        _lFreq.FontSize = 14;
                        _lGrCh.FontSize = 7;
                        _lEnr.FontSize = 7;
                        _lBatt.FontSize = 11; /* Battery label */
                        _lIDDev.FontSize = 9;
                        _btnAlarm.FontSize = 9;
                        battery.FontSize = 8; /* Battery bar */

                        bkgImg.Source = (BitmapImage)this.Resources["bckDef"];
                        RecalcCanvas(width, height, true);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "SetStepSize");
                ExceptionHandler.Handle(ex, true);
            }
        }

        protected override void InternalRefresh()
        {
            // Without a background context nothing is drawn.
            if (bkgContext != null)
            {
                // The tile's top-left corner is translated into render-layer coordinates. That
                // rectangle is cleared to transparent first, so the bars redraw over an empty
                // area.
                var upLeft_Before = this.TranslatePoint(new Point(0, 0), barAf.RenderRef);
                bkgContext.FillRectangle((int)upLeft_Before.X, (int)upLeft_Before.Y, (int)(upLeft_Before.X + this.ActualWidth), (int)(upLeft_Before.Y + this.ActualHeight), Colors.Transparent);

                barAf.Refresh(bkgContext);
                barDev.Refresh(bkgContext);
            }
        }

        protected override void RecalcCanvas(double newWidth, double newHeight, bool updateChildren = true)
        {
            // The grid and background image are resized through the base helper; updateChildren is
            // not used here.
            _RecalcCanvas(RootGrid, bkgImg, newWidth, newHeight);
        }

        public override void StatusRefresh()
        {
            // A hidden tile or a closed port skips the whole refresh, so no status is read and the
            // UI keeps its last values.
            if (!IsVisible)
                return;

            if (!_device.IsPortOpened)
                return; 

            // One status snapshot is read per refresh, and every field below comes from it.
            SeldeVo.MPR30Eng.Status status = _proc.Status;

            // Brush and tooltip are changed only when the lock state flips. The field starts
            // true, so a first status with the PLL unlocked shows the warning.
            if (_isPllLocked != status.Common.PllLocked)
            {
                _isPllLocked = status.Common.PllLocked;
                if (!status.Common.PllLocked)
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

            // The AF bar shows RSSI of the A and B sides as its left and right values.
            _AfBarPropertyProxy.LeftBarValue = status.Common.RssiA;
            _AfBarPropertyProxy.RightBarValue = status.Common.RssiB;

            /* StatusLedOn RF leds */
            UpdateLed(ledOn, status.Common.LedOn);
            UpdateLed(ledAudio, status.Common.LedRf);


            // Non-scan status carries the receiver LEDs, battery and deviation. Scan status only
            // affects the deviation bar and frequency.
            if (status.Common.IsScanData == false)
            {
                /* RxA RxB leds */
                ledRxA.LedColor = status.NoScan.RxA ? Colors.Blue : Colors.Black;
                ledRxB.LedColor = status.NoScan.RxB ? Colors.Blue : Colors.Black;

                if (status.NoScan.BatteryValid)
                {
                    // The bar and label are rewritten only when the percentage changes. The stored
                    // value starts at -1, so the first valid reading is always shown; for example,
                    // 80 followed by 80 updates only once.
                    if (_backup.BatterYCharge != status.NoScan.TrasmitterBatteryPercentage)
                    {
                        battery.Value = status.NoScan.TrasmitterBatteryPercentage;
                        _lBatt.Content = status.NoScan.TrasmitterBatteryPercentage.ToString() + "%";
                        _backup.BatterYCharge = status.NoScan.TrasmitterBatteryPercentage;
                    }
                    // Below 26 percent the battery control is redrawn on every refresh, even when
                    // the value is unchanged.
                    if (battery.Value < 26)
                    {
                        battery.InvalidateVisual();
                    }
                    battery.Visibility =  System.Windows.Visibility.Visible;
                    _lBatt.Visibility = System.Windows.Visibility.Visible;
                    battery.Valid = true;
                }
                else
                {
                    // An invalid battery hides both controls but keeps the stored percentage. If
                    // the same value returns later, the label is not rewritten, only shown again.
                    _lBatt.Visibility = System.Windows.Visibility.Hidden;
                    battery.Visibility = System.Windows.Visibility.Hidden;
                    battery.Valid = false;
                }

                /* Audio deviation level */
                _DevBarPropertyProxy.LeftBarValue = status.NoScan.AudioDevLevel;
                _DevBarPropertyProxy.LeftPeakBarValue = status.NoScan.AudioDevPeak;
            }
            else
            {
                /* Local Scan status */
                if (status.Common.IsScanRunning)
                {
                    // While a scan runs, the deviation bar is zeroed and the label follows the
                    // scanned frequency. Scan data with no scan running changes nothing.
                    _DevBarPropertyProxy.LeftBarValue = 0;
                    _DevBarPropertyProxy.LeftPeakBarValue = 0;
                    UpdateFreq(status.Scan.Freq);
                }
            }
        }

        private void UpdateLed(Led led, LedColor color)
        {
            // Colours other than off, red and green leave the LED as it was.
            switch (color)
            {
                case LedColor.off: led.LedColor = Colors.Black; break;
                case LedColor.red: led.LedColor = Colors.Red; break;
                case LedColor.green: led.LedColor = Colors.Green; break;
                default: break;
            }
        }
        #endregion

        #region GestoreBackup
        /// <summary>
        /// Holds values last pushed to the UI so refreshes can skip redundant updates; a battery
        /// charge of -1 means nothing has been shown yet.
        /// </summary>
        private class Backup
        {
            public int BatterYCharge;
            public int SquelchLevel;

            public Backup()
            {
                BatterYCharge = -1;
                SquelchLevel = 0;
            }
        }
        #endregion
    }
}
