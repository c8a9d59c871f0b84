/*
 * Shows the live state of one receiver channel as a tile: name, group and channel, tuned
 * frequency, squelch marker, an RSSI bar for the two antennas and an audio deviation bar, plus
 * status LEDs. Channel events may come from any thread, so they are passed to the UI thread before
 * labels change, and Initialize fills the same labels from the channel's current values.
 * StatusRefresh reads the processor status to drive LEDs and bar values through the bar proxies.
 * InternalRefresh then clears this tile's area of the shared render bitmap and redraws both bars
 * there. SetStepSize picks fonts, background and size for the zoom step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Globalization;

using SeldeVo;
using static Norberio.Protocol.NETv2Msg;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;
using SeldeVo.MPR50Ifb;
using LedColor = SeldeVo.MPR50Iem.LedColor;

using Ionic.Zlib;

namespace Wpf_SelvaVio.MPR50_IFB
{
    /// <summary>
    /// Interaction logic for MPR50iFBLive.xaml
    /// </summary>
    public partial class MPR50IfbLive : LiveMonitorCtrl
    {

        /// <summary>
        /// Main processor of the device; StatusRefresh reads its Status and UpdateChGr its
        /// SyncGroup.
        /// </summary>
        SeldeVo.MPR50Ifb.TIProc _proc;
        SeldeVo.MPR50Ifb.RfRx _rx;


        /// <summary>
        /// Squelch table as numbers, keyed by table index, filled once by InitSquelchTab.
        /// </summary>
        Dictionary<int, double> _squelchDict;

        /// <summary>
        /// Never assigned here, so it keeps the default 0 used as the AF bar minimum and first
        /// squelch marker.
        /// </summary>
        double minbar;

        private Backup _backup;

        /// <summary>
        /// Proxies the bars read their values from; StatusRefresh writes to them and the bars draw
        /// the values on Refresh.
        /// </summary>
        private ProviderBar _AfBarPropertyProxy;
        private ProviderBar _DevBarPropertyProxy;


        /// <summary>
        /// Sets up the bars before any data arrives; barAf gets red, yellow and green brushes, a 0
        /// to 70 range and a two-sided display so RSSI A and B can show side by side.
        /// </summary>
        public MPR50IfbLive(SeldeVo.MPR50Ifb.MPR50Ifb device, SeldeVo.MPR50Ifb.RfRx rx, object deviceInterface, int index)
            : base(device, deviceInterface, index)
        {

            InitializeComponent();
            _proc = device.MainProcessor as SeldeVo.MPR50Ifb.TIProc;
            _rx = rx;

            InitSquelchTab();

            List<Brush> bl = new List<Brush>();
            bl.Add(Brushes.Red);
            bl.Add(Brushes.Yellow);
            bl.Add(Brushes.Green);

            barAf.BrushesList = bl;
            barAf.RenderRef = RenderLayer;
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



            InitDeviceId(_lIDDev);
        }

        void InitSquelchTab()
        {
            _squelchDict = new Dictionary<int, double>();
            var numfmt = CultureInfo.InvariantCulture;

            _squelchDict.Add(0, 0);
            // Index 0 of SQUELCH_TAB is not parsed; key 0 maps to 0 instead. Every other entry
            // must parse as an invariant-culture number, or double.Parse throws and construction
            // fails.
            for (int i = 1; i < SeldeVo.MPR50Ifb.TIProc.SQUELCH_TAB.Count(); i++)
            {
                double squelchValue = double.Parse(SeldeVo.MPR50Ifb.TIProc.SQUELCH_TAB[i], numfmt);
                _squelchDict.Add(i, squelchValue);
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

        void UpdateSquelchLevel(int level)
        {
            // A negative level hides the squelch marker and parks it at 0; for example -1 hides
            // it, while 12 draws the marker at 12 on the AF bar.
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

        protected override void OnChannelDataChanged(object sender, DataChangedEventArgs e)
        {
            // BeginInvoke queues the same call on the UI thread without blocking the caller,
            // because the controls may only be touched there.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() => OnChannelDataChanged(sender, e)));
                return;
            }

            try
            {
                // A sender that is not an RfRx throws here and ends up in the catch block, which
                // logs and hands the exception on.
                SeldeVo.MPR50Ifb.RfRx rf = (SeldeVo.MPR50Ifb.RfRx)sender;
                SeldeVo.MPR50Ifb.TIProc _proc = (SeldeVo.MPR50Ifb.TIProc)_device.MainProcessor;

                switch ((Cmd)e.Command)
                {

                    case Cmd.NAME: // read RF chan. name
                        UpdateName(rf.Name.Value);
                        break;

                    case Cmd.TUNECHANNEL: // read RF group/chan from tuner
                        UpdateChGr(rf.TunedChannel.Channel, rf.TunedChannel.Group);
                        // After a channel change the frequency label would be stale, so the tuned
                        // frequency is asked for again.
                        rf.SendCmd_ReadTuneFreq();

                        break;

                    case Cmd.TUNEFREQUENCY: // read tuned chan
                        UpdateChGr(rf.TunedChannel.Channel, rf.TunedChannel.Group);
                        UpdateFreq(rf.TunedFreq.FreqHz);
                        break;

                    case Cmd.SQUELCH: // read squelch level
                        UpdateSquelchLevel(rf.SquelchLevel);
                        break;

                    case Cmd.RXCONFIG: // read freq. Khz
                        UpdateFreq(rf.TunedFreq.FreqHz);
                        break;

                    case Cmd.MEMCHANNEL:
                        break;

                    default:
                        break;
                }


            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "OnChannelDataChanged");
                ExceptionHandler.Handle(ex);
            }
        }

        protected override void Initialize()
        {
            try
            {
                // With no channel attached the labels keep whatever they show now.
                if (this._ch != null)
                {
                    SeldeVo.MPR50Ifb.RfRx rf = (SeldeVo.MPR50Ifb.RfRx)this._ch;

                    UpdateName(rf.Name.Value);
                    UpdateChGr(rf.TunedChannel.Channel, rf.TunedChannel.Group);
                    UpdateFreq(rf.TunedFreq.FreqHz);
                    UpdateSquelchLevel(rf.SquelchLevel);
                }

            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "Initialize");
                ExceptionHandler.Handle(ex);
            }
        }

        private void BtnAlarm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears the alarm on the owning list control; the tile itself keeps no alarm
                // state.
                if (_deviceInterface != null)
                    ((ConnListCtrl)_deviceInterface).Alarm = false;
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "BtnAlarm_Click");
                ExceptionHandler.Handle(ex);
            }
        }

        private void RootGrid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (_deviceInterface != null)
                {
                    // Opens the owner's context menu placed at this tile instead of a menu of its
                    // own.
                    ContextMenu ctx = ((ConnListCtrl)_deviceInterface).GetContextMenu();
                    ctx.PlacementTarget = this;
                    ctx.IsOpen = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "RootGrid_PreviewMouseRightButtonUp");
                ExceptionHandler.Handle(ex);
            }
        }

        public void SetViewStatus(ViewStatus Status, bool ovr = false)
        {
            LiveMonitorCtrl.SetAlarmStatus(_btnAlarm, Status, ovr);
        }

        protected override void ShowClickedRect()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                // Invoke is synchronous here, unlike the BeginInvoke in OnChannelDataChanged, so
                // the caller waits until the frame and owner property are set.
                this.Dispatcher.Invoke(new Action(() => ShowClickedRect()));
                return;
            }

            try
            {
                _rectClicked.StrokeThickness = (_clicked) ? 2 : 0;
                if (_deviceInterface != null)
                {
                    int pId = 0;
                    // pId is 0, so this looks up the property named "Ch1_Clicked" on the owner by
                    // reflection; if the owner has no such property nothing is set.
                    System.ComponentModel.PropertyDescriptor pd = System.ComponentModel.TypeDescriptor.GetProperties(_deviceInterface)[String.Format("Ch{0}_Clicked", pId + 1)];
                    if (pd != null)
                        pd.SetValue(_deviceInterface, _clicked);
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "ShowClickedRect");
                ExceptionHandler.Handle(ex);
            }
        }

        protected override void OnRenderLayerSet()
        {
            barAf.RenderRef = _renderLayer;
            barDev.RenderRef = _renderLayer;
        }

        protected override void SetStepSize(bool updateChildren = true)
        {
            try
            {
                // Steps are whole multiples of 30 px in width and 48 px in height. For a default
                // size of 240 by 192: (255 / 30) = 8.5, cut to 8, / 4 gives stepW 2; (216 / 48) =
                // 4.5, cut to 4, / 4 gives stepH 1.
                int stepW = (int)((_defaultWidth + 15) / 30) / 4;
                int stepH = (int)((_defaultHeight + 24) / 48) / 4;

                // With those numbers StepSize 5 gives 300 by 240 and StepSize 6 gives 360 by 288,
                // while StepSize 4 keeps 240 by 192. Any step other than 5 or 6 uses the default
                // fonts and background but still this computed size.
                double newWidth = _defaultWidth + ((StepSize - 4) * stepW * 30);
                double newHeight = (_defaultHeight + ((StepSize - 4) * stepH * 48));

                switch (StepSize)
                {
                    case 5:
                        m_lTitle.FontSize = 14;
                        _lFreq.FontSize = 17;
                        _lGrCh.FontSize = 9;
                        _lIDDev.FontSize = 11;
                        _btnAlarm.FontSize = 11;
                        bkgImg.Source = (ImageSource)Resources["bckStep1"];
                        RecalcCanvas(newWidth, newHeight);
                        break;
                    case 6:
                        m_lTitle.FontSize = 16;
                        _lFreq.FontSize = 19;
                        _lGrCh.FontSize = 11;
                        _lIDDev.FontSize = 13;
                        _btnAlarm.FontSize = 13;
                        bkgImg.Source = (ImageSource)Resources["bckStep2"];
                        RecalcCanvas(newWidth, newHeight);
                        break;
                    default:
                        m_lTitle.FontSize = 12;
                        _lFreq.FontSize = 14;
                        _lGrCh.FontSize = 7;
                        _lIDDev.FontSize = 9;
                        _btnAlarm.FontSize = 9;
                        bkgImg.Source = (ImageSource)Resources["bckDef"];
                        RecalcCanvas(newWidth, newHeight);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "SetStepSize");
                ExceptionHandler.Handle(ex);
            }
        }

        protected override void RecalcCanvas(double newWidth, double newHeight, bool updateChildren = true)
        {
            _RecalcCanvas(RootGrid, bkgImg, newWidth, newHeight);
        }

        protected override void InternalRefresh()
        {
            if (bkgContext != null)
            {

                // Converts the tile's top-left corner into the render layer's coordinates, since
                // the bitmap is shared by every tile on that layer.
                Point p = this.TranslatePoint(new Point(0, 0), barAf.RenderRef);

                // Wipes the tile's own rectangle to transparent first so pixels from the last
                // frame's bar heights do not remain under the new ones.
                bkgContext.FillRectangle((int)p.X, (int)p.Y, (int)(p.X + this.ActualWidth), (int)(p.Y + this.ActualHeight), Colors.Transparent);

                barAf.Refresh(bkgContext);
                barDev.Refresh(bkgContext);
            }
        }

        public override void StatusRefresh()
        {
            // A hidden tile or a closed port leaves the display as it was rather than reading
            // status.
            if (!IsVisible)
                return;
            if (!_device.IsPortOpened)
                return;

            SeldeVo.MPR50Iem.Status status = _proc.Status;

            // Each antenna LED is blue when its flag is true and black otherwise.
            this.ledRxA.LedColor = (status.RxA == true) ? Colors.Blue : Colors.Black;
            this.ledRxB.LedColor = (status.RxB == true) ? Colors.Blue : Colors.Black;

            _AfBarPropertyProxy.LeftBarValue = status.RssiA;
            _AfBarPropertyProxy.RightBarValue = status.RssiB;


            UpdateLed(ledOn, status.LedOn);
            UpdateLed(ledAudio, status.LedAudio);
            UpdateLed(ledTop, status.LedTop);


            // In scan data there is no audio deviation, so the deviation bar and its peak drop to
            // 0 and the frequency label follows the scanned frequency.
            if (status.IsScanData)
            {
                _DevBarPropertyProxy.LeftBarValue = 0;
                _DevBarPropertyProxy.LeftPeakBarValue = 0;
                UpdateFreq(status.Scan.Freq);
            }
            else
            {
                _DevBarPropertyProxy.LeftBarValue = status.NoScan.AudioDevLevel;
                _DevBarPropertyProxy.LeftPeakBarValue = status.NoScan.AudioDevPeak;
            }

        }

        private void UpdateLed(Led led, LedColor color)
        {

            // A color not listed here leaves the LED as it was.
            switch (color)
            {
                case LedColor.Off:
                    led.LedColor = Colors.Black;
                    break;
                case LedColor.Red:
                    led.LedColor = Colors.Red;
                    break;
                case LedColor.Blue:
                    led.LedColor = Colors.Blue;
                    break;
                case LedColor.Green:
                    led.LedColor = Colors.Green;
                    break;
            }
        }

        /// <summary>
        /// Holds a squelch level that starts at 0.
        /// </summary>
        private class Backup
        {
            public int SquelchLevel;

            public Backup()
            {
                SquelchLevel = 0;
            }
        }
    }
}
