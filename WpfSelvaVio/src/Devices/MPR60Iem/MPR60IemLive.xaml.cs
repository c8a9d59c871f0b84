/*
 * Shows one receiver of an MPR60Iem device as a live WPF panel. The constructor sets up the AF and
 * deviation bars and subscribes to the tuned channel, the receiver name, the compander and squelch
 * parameters and the status LEDs. Each subscription goes into _disposable and is observed on the
 * main thread. StatusRefresh polls receiver status into the bar proxies and the Rx LEDs, and
 * InternalRefresh draws the bars into the shared background layer. The frequency box can be
 * switched into an edit mode that validates typed text and writes the channel and tune frequency.
 * The channel-lock icon is recomputed after tuning changes, after channel memory reads and on
 * load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SeldeVo;
using SeldeVo.MPR60Iem;
using SeldeVo.MPR60Iem.Data;
using Norberio.Common.Extensions;
using Led = Wpf_SelvaVio.Led;
using System.Reactive.Linq;
using System.Windows.Input;
using ReactiveUI.Wpf;
using ReactiveUI;
using Norberio.Common.Data;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MPR60Iem
{
    /// <summary>
    /// Logica di interazione per MPR60iemLive.xaml
    /// </summary>
    public partial class MPR60IemLive : LiveMonitorCtrl
    {
        /// <summary>
        /// The device's main processor, cast with as. The constructor reads its Parameters and
        /// Receiver right away, so the subscriptions below need it to be a Proc.
        /// </summary>
        private Proc _proc;
        private Receiver _rx;
        /// <summary>
        /// Each chunk of typed text is matched against this in _lFreq_PreviewTextInput. A chunk
        /// that does not match is marked handled and never reaches the box.
        /// </summary>
        private static Regex _reValFreq = new Regex(@"^[0-9]{0,3}\.|,?[0-9]{0,3}$");

        //Device correlated components
        private Dictionary<int, double> _squelchDict;
        /// <summary>
        /// Read by the constructor as both the AF bar's minimum and its starting squelch marker.
        /// </summary>
        private double minbar;
        // Status Backup
        private Backup _backup;
        /// <summary>
        /// StatusRefresh writes the live values into these proxies rather than into the bars. Each
        /// bar reads its values through its PropertyProxy and draws them in InternalRefresh.
        /// </summary>
        private ProviderBar _AfBarPropertyProxy;
        private ProviderBar _DevBarPropertyProxy;

        /// <summary>
        /// Subscriptions made here live until _disposable is disposed by the base control.
        /// ReactiveUI's WhenAnyValue emits the current value when subscribed, so labels and LEDs
        /// are filled as soon as the control is built.
        /// </summary>
        public MPR60IemLive(SeldeVo.MPR60Iem.MPR60Iem device, Receiver rx, object deviceInterface, int index) : base(device, deviceInterface, index)
        {
            InitializeComponent();
            _proc = device.MainProcessor as Proc;
            _rx = rx;
            // Must run before the squelch subscription below, which indexes _squelchDict on its
            // first emitted value.
            InitSquelchTab();

            // Init Brushes
            var brushList = new List<Brush>();
            {
                brushList.Add(Brushes.Red);
                brushList.Add(Brushes.Yellow);
                brushList.Add(Brushes.Green);
            }
            barAf.BrushesList = brushList;
            barAf.RenderRef = RenderLayer;
            // The AF bar spans minbar to 70, with its squelch marker visible from the start.
            barAf.Maximum = 70;
            barAf.Minimum = minbar;
            barAf.SquelchValue = minbar;
            barAf.ShowSquelchValue = true;
            barAf.PeakHeight = 100.0;
            barAf.IsMono = false;
            _AfBarPropertyProxy = new ProviderBar();
            barAf.PropertyProxy = _AfBarPropertyProxy;

            // The deviation bar gets its own proxy, which StatusRefresh fills from the audio
            // deviation level and peak.
            barDev.PropertyProxy = _DevBarPropertyProxy = new ProviderBar();
            _backup = new Backup();

            // init battery
            _batteryBar = battery;

            InitDeviceId(_lIDDev, "", -1, "");



            // reactive part
            _disposable.Add(this.WhenAnyValue(x => x._rx.TunedChannel.FreqHz)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(x => UpdateFreq(x)));

            // Combining both properties gives a tuple that fires when either channel or group
            // changes. The label and lock icon are then refreshed together.
            _disposable.Add(this.WhenAnyValue(x => x._rx.TunedChannel.Channel, x => x._rx.TunedChannel.Group)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => UpdateChGr(x.Item1, x.Item2)));

            _disposable.Add(this.WhenAnyValue(x => x._rx.NameParameter.Value)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => UpdateName(x)));

            // The compander label shows the enum value's description. Any exception while getting
            // it blanks the label instead of escaping the subscription.
            _disposable.Add((_proc.Parameters[ParameterId.AUDIO_COMPANDER] as EnumParameter<DL_Compander>)
                .WhenAnyValue(x => x.Value)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => { try { _lEnr.Content = x.GetDescription(); } catch { _lEnr.Content = ""; } })
            );

            // The enum value is cast to int to find its dB value in _squelchDict, and the double
            // is truncated to int. For example, level _46Db puts the marker at 46. A value with no
            // key in the table makes the lookup throw.
            _disposable.Add((_proc.Parameters[ParameterId.RF_SQUELCH_LEVEL] as EnumParameter<DL_SquelchLevel>)
                .WhenAnyValue(x => x.Value)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => UpdateSquelchLevel((int)_squelchDict[(int)x]))
            );

            // The three status LEDs each follow one LedColor property of the non-scan status,
            // mapped to a brush color by UpdateLed.
            _disposable.Add(this.WhenAnyValue(x => x._proc.Receiver.Status.NoScan.LedOnRf)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => UpdateLed(ledOn, x)));

            _disposable.Add(this.WhenAnyValue(x => x._proc.Receiver.Status.NoScan.LedAudio)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => UpdateLed(ledAudio, x)));

            _disposable.Add(this.WhenAnyValue(x => x._proc.Receiver.Status.NoScan.LedTop)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => UpdateLed(ledTop, x)));
        }

        private void InitSquelchTab()
        {
            _squelchDict = new Dictionary<int, double>()
            {
                {0, 0.0}
            };

            // Key 0 (Off) maps to 0.0. Each level from _0Db up to _46Db is added by parsing
            // its name, with "Db" removed and the first character dropped, as an invariant-culture
            // number. A name that does not parse makes the constructor throw.
            for (DL_SquelchLevel l = DL_SquelchLevel._0Db; (int)l <= (int)DL_SquelchLevel._46Db; l++)
            {
                // Worked trace: "_46Db" becomes "_46" after Replace, then "46" after Substring(1),
                // and parses to 46.0.
                string st = l.ToString().Replace("Db", "").Substring(1);
                _squelchDict.Add((int)l, Double.Parse(st, System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        protected override void _Init()
        {
        }

        protected override void AttachEvents()
        {
            base.AttachEvents();
            // Only processors that manage channel memory raise RdDone. DetachEvents removes the
            // same handler, so the two calls must stay paired to avoid double subscription.
            if (_proc is IChMemMgr) (_proc as IChMemMgr).RdDone += ChMemMgr_RdDone;
        }

        protected override void DetachEvents()
        {
            base.DetachEvents();
            if (_proc is IChMemMgr) (_proc as IChMemMgr).RdDone -= ChMemMgr_RdDone;
        }

        private void ChMemMgr_RdDone(object sender, ActivityDoneEventArgs e)
        {
            // Dispatcher.Invoke runs the lock check on the control's UI thread and blocks the
            // caller until it finishes.
            this.Dispatcher.Invoke(new Action(() =>
           {
               UpdateChLocked();
           }));
        }

        protected override void OnChannelDataChanged(object sender, Norberio.Protocol.Msg.DataChangedEventArgs e)
        {
        }

        protected override void _Loaded()
        {
            UpdateChLocked();
        }
         
        private void UpdateName(string name)
        {
            m_lTitle.Text = name;
        }

        private void UpdateChGr(int ch, int gr)
        {
            // The processor's sync and free group values are passed to the shared formatter
            // together with group and channel.
            _lGrCh.Content = LiveMonitorCtrl.FormatGrCh(gr, ch, _proc.SyncGroup, _proc.FreeGroup);
            UpdateChLocked();
        }

        private void UpdateFreq(int freqHz)
        {
            _lFreq.Text = FormatFreq(freqHz);
            UpdateChLocked(); 
        }

        private void UpdateSquelchLevel(int level)
        {
            if (level<0)
            {
                barAf.SquelchValue = 0.0;
                barAf.ShowSquelchValue = false;
            }
            else
            {
                barAf.SquelchValue = level;
                barAf.ShowSquelchValue = true;
            }
        }

        /// <summary>
        /// Shows the lock icon when the tuned group or the tuned channel is flagged locked. The
        /// index checks mean a group or channel beyond the memory tables shows no icon; for
        /// example, g equal to Groups.Count gives unlocked.
        /// </summary>
        private void UpdateChLocked()
        {
            int g = _rx.TunedChannel.Group;
            int c = _rx.TunedChannel.Channel;
            bool locked = false;

            if (_proc.ChMem != null
                && g < _proc.ChMem.Groups.Count
                && c < _proc.ChMem.Groups[g].Channels.Count)
            {
                locked = _proc.ChMem.Groups[g].IsLocked || _proc.ChMem.Groups[g].Channels[c].IsLocked;
            }

            imgChLocked.Visibility = locked ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Initialize Controls with values from receiver
        /// </summary>
        protected override void Initialize()
        {
            // The cast result is discarded. If _ch is not a Receiver, the InvalidCastException is
            // logged and passed to the handler.
            try
            {
                if (_ch != null)
                {
                    _ = (Receiver)_ch;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "Initialize");
                ExceptionHandler.Handle(ex, true);
            }
        }

        private void BtnAlarm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears the alarm on the owning connection list control.
                if (_deviceInterface != null)
                {
                    (_deviceInterface as ConnListCtrl).Alarm = false;
                }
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
                    // Opens the owning list control's context menu at this control on right-button
                    // release.
                    var menu = (_deviceInterface as ConnListCtrl).GetContextMenu();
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


        /// <summary>
        /// Applies the view status to the alarm button through the shared base helper.
        /// </summary>
        public void SetViewStatus(ViewStatus Status, bool ovr = false)
        {
            LiveMonitorCtrl.SetAlarmStatus(_btnAlarm, Status, ovr);
        }


        #region Gestione Selezione
        protected override void ShowClickedRect()
        {

            // Called off the UI thread, the method re-invokes itself through the dispatcher and
            // waits. On the UI thread it does the actual update.
            if (!Dispatcher.CheckAccess())
            {

                Dispatcher.Invoke(() =>
                { ShowClickedRect(); }
                );

            }
            else
            {
                try
                {
                    // A 2-pixel border marks the control as selected; 0 hides it.
                    _rectClicked.StrokeThickness = _clicked ? 2 : 0;
                    if (_deviceInterface != null)
                    {
                        // i is fixed at 0, so the property looked up is always "Ch1_Clicked". If
                        // the device interface has no such property, nothing is set.
                        int i = 0;
                        var propDesc = TypeDescriptor.GetProperties(_deviceInterface)[$"Ch{i + 1}_Clicked"];
                        if (propDesc != null)
                        {
                            propDesc.SetValue(_deviceInterface, _clicked);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex, "ShowClickedRect");
                    ExceptionHandler.Handle(ex, true);
                }


            }
        }
        #endregion

        protected override void OnRenderLayerSet()
        {
            // Both bars draw into the same render layer assigned by the base control.
            barAf.RenderRef = _renderLayer;
            barDev.RenderRef = _renderLayer;
        }

        #region Implementazione Ridimensionamento
        protected override void SetStepSize(bool updateChildren = true)
        {
            try
            {
                // Steps are whole quarters of the default size measured in 30 px (width) and 48 px
                // (height) cells. For example, default width 300 gives (300+15)/30 = 10 cells and
                // 10/4 = 2 by integer division, so stepX is 2. StepSize 5 then gives 300 + 1*2*30
                // = 360. StepSize 4 keeps the default size.
                double stepX = (double)(((int)((_defaultWidth + 15) / 30) / 4));
                double stepY = (double)(((int)((_defaultHeight + 24) / 48)) / 4);
                double newCustomWidth = (double)(_defaultWidth + ((StepSize) - 4) * (stepX * 30));
                double newCustomHeight = (double)(_defaultHeight + ((StepSize) - 4) * (stepY * 48));

                // Sizes 5 and 6 get larger fonts and their own background image. Every other size
                // uses the default fonts and background.
                switch (StepSize)
                {
                    case 5:
                        m_lTitle.FontSize = 14;
                        _lFreq.FontSize = 17;
                        _lEnr.FontSize = 12;
                        _lGrCh.FontSize = 9;
                        _lBatt.FontSize = 13;

                        _lIDDev.FontSize = 11;

                        _btnAlarm.FontSize = 11;

                        #region                         Impostazioni Periferiche
                        battery.FontSize = 9;
                        #endregion


                        #region Impostazioni Led

                        lblLedTop.FontSize = 9;

                        lblLedAudio.FontSize = 9;


                        #endregion


                        bkgImg.Source = (ImageSource)this.Resources["bckStep1"];
                        RecalcCanvas(newCustomWidth, newCustomHeight, true);
                        break;
                    case 6:
                        m_lTitle.FontSize = 16;
                        _lFreq.FontSize = 19;
                        _lEnr.FontSize = 14;
                        _lGrCh.FontSize = 11;
                        _lBatt.FontSize = 15;

                        _lIDDev.FontSize = 13;

                        _btnAlarm.FontSize = 13;

                        #region                         Impostazioni Periferiche
                        battery.FontSize = 10;
                        #endregion


                        #region Impostazioni Led

                        lblLedTop.FontSize = 10;

                        lblLedAudio.FontSize = 10;


                        #endregion

                        bkgImg.Source = (ImageSource)this.Resources["bckStep2"];
                        RecalcCanvas(newCustomWidth, newCustomHeight, true);
                        break;

                    default:
                        m_lTitle.FontSize = 12;
                        _lFreq.FontSize = 14;
                        _lEnr.FontSize = 10;
                        _lGrCh.FontSize = 7;
                        _lBatt.FontSize = 11;

                        _lIDDev.FontSize = 9;

                        _btnAlarm.FontSize = 9;

                        #region                         Impostazioni Periferiche
                        battery.FontSize = 8;
                        #endregion

                        #region Impostazioni Led

                        lblLedTop.FontSize = 8;

                        lblLedAudio.FontSize = 8;


                        #endregion
                        bkgImg.Source = (ImageSource)this.Resources["bckDef"];
                        RecalcCanvas(newCustomWidth, newCustomHeight, true);
                        break;
                }

            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "SetStepSize");
                ExceptionHandler.Handle(ex, true);
            }
        }

        protected override void RecalcCanvas(double newWidth, double newHeight, bool updateChildren = true)
        {
            // Resizing is delegated to the base helper, which scales the root grid and background
            // image.
            _RecalcCanvas(RootGrid, bkgImg, newWidth, newHeight);
        }
        #endregion


        protected override void InternalRefresh()
        {

            if (bkgContext != null)
            {

                // Translates the control's origin into render-layer coordinates so the cleared
                // rectangle covers exactly this control.
                Point pt = this.TranslatePoint(new Point(0.0d, 0.0d), barAf.RenderRef);
                // Clearing to transparent before the bars redraw removes the previous frame's bar
                // pixels.
                bkgContext.FillRectangle((int)pt.X, (int)pt.Y, (int)(pt.X + this.ActualWidth), (int)(pt.Y + this.ActualHeight), Colors.Transparent);
                barAf.Refresh(bkgContext);
                barDev.Refresh(bkgContext);
            }
        }

        public override void StatusRefresh()
        {
            // Nothing is updated while the control is hidden or the device port is closed.
            if (!IsVisible) return;
            if (!_device.IsPortOpened) return;

            var status = _proc.Receiver.Status;

       
            ledRxA.LedColor = status.NoScan.RxA ? Colors.Blue : Colors.Black;
            ledRxB.LedColor = status.NoScan.RxB ? Colors.Blue : Colors.Black;

            // RSSI entries 0 and 1 drive the AF bar's left and right halves.
            _AfBarPropertyProxy.LeftBarValue = status.Common.Rssi[0];
            _AfBarPropertyProxy.RightBarValue = status.Common.Rssi[1];

            // During scanning the deviation bar is zeroed and the frequency label shows the
            // scanned frequency. The next tuned-frequency change replaces that text.
            if (!status.Common.IsScanData)
            {
                _DevBarPropertyProxy.LeftBarValue = status.NoScan.AudioDevLevel;
                _DevBarPropertyProxy.LeftPeakBarValue = status.NoScan.AudioDevPeak;
            }
            else
            {
                _DevBarPropertyProxy.LeftBarValue = 0;
                _DevBarPropertyProxy.LeftPeakBarValue = 0;
                UpdateFreq(status.Scan.Freq);
            }

        }

        /// <summary>
        /// Colors not listed leave the LED as it was.
        /// </summary>
        private void UpdateLed(Led led, LedColor color)
        {
            switch (color)
            {
                case LedColor.Off: led.LedColor = Colors.Black; break;
                case LedColor.Red: led.LedColor = Colors.Red; break;
                case LedColor.Green: led.LedColor = Colors.Green; break;
                case LedColor.Blue: led.LedColor = Colors.Blue; break;
                default: break;
            }
        }

        #region Tx Frequency Adj
        private void _lFreq_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Editing is only entered when channel memory has a free group; otherwise FreqEditMode
            // just restores the display.
            FreqEditMode(true);
        }

        private async void _lFreq_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits the typed frequency and Escape discards it. Both leave edit mode.
            switch (e.Key)
            {
                case Key.Enter:
                    UpdateTunedFrequency();
                    break;
                case Key.Escape:
                    FreqEditMode(false);
                    break;
            }
        }

        private void FreqEditMode(bool enter)
        {
            // When enter is true but there is no free group, the else branch runs, so the box
            // stays read-only.
            if (enter && _proc.ChMem.HasFreeGroup)
            {
                _lFreq.IsReadOnly = false;
                _lFreq.Background = (Brush)Application.Current.Resources["LiveControlForegroundBrush"];
                _lFreq.Foreground = Brushes.Black;
                _lFreq.SelectAll();
            }
            else
            {
                _lFreq.IsReadOnly = true;
                _lFreq.Background = Brushes.Transparent;
                _lFreq.Foreground = (Brush)Application.Current.Resources["LiveControlForegroundBrush"];
                // Leaving edit mode overwrites any typed text with the receiver's current tuned
                // frequency.
                UpdateFreq(_rx.TunedChannel.FreqHz); //to restore original value
                _lFreq.Select(0, 0);
            }
        }

        private void _lFreq_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !_reValFreq.IsMatch(e.Text);
        }

        private async void UpdateTunedFrequency()
        {
            int g = _rx.TunedChannel.Group;
            int c = _rx.TunedChannel.Channel;

            // Commas are turned into dots so input like "470,125" parses with the invariant
            // culture.
            string text = _lFreq.Text.Replace(',', '.');

            // edit not allowed when receiver is tuned on SYNC Group
            if (g == _proc.ChMem.SyncGroupIndex)
            {
                MyMessageBox.Show("Receiver is tuned on SYNC channel." + Environment.NewLine + "Please select a memory channel before change tuned frequency.", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            double val;
            // AllowDecimalPoint alone rejects signs, exponents and thousands separators.
            // Unparsable text just leaves edit mode.
            if (!double.TryParse(text, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out val))
            {
                FreqEditMode(false);
                return;
            }
            // Rounding to three decimals keeps kHz resolution. For example, 470.125 stays 470.125
            // before conversion to Hz.
            val = Math.Round(val, 3);
            int f = DataConverter.FreqMHzToHz(val);
            // Range is checked before step, and each failure shows its own warning instead of
            // writing anything.
            if ((_proc as IChMemMgr).ChMemValidationData.IsFrequencyValid(f))
            {
                if ((_proc as IChMemMgr).ChMemValidationData.IsFrequencyMultipleOfStep(f))
                {
                    // The box returns to read-only and shows the current tuned frequency until the
                    // receiver reports the new one.
                    FreqEditMode(false);

                    byte flags;
                    // Indices inside the memory tables write to the tuned channel unless it or its
                    // group is locked. In that case the write is redirected to the free group at
                    // this control's Index.
                    if (g < _proc.ChMem.Groups.Count)
                    {
                        flags = _proc.ChMem.Groups[g].Channels[c].Flags;
                        if (_proc.ChMem.Groups[g].IsLocked || _proc.ChMem.Groups[g].Channels[c].IsLocked)
                        {
                            // channel or group is locked !
                            g = _proc.ChMem.FreeGroupIndex;
                            c = this.Index;
                            flags = 3;
                        }
                    }
                    else
                    {
                        // virtual channel
                        flags = 3;
                    }

                    //first write the channel with its flags
                    _proc.SendCmd_WriteCh(g, c, flags, val);
                    // The await yields the UI thread for 100 ms between the two commands instead
                    // of blocking it.
                    await System.Threading.Tasks.Task.Delay(100);

                    //then rewrite freq with proper frequency
                    _rx.SendCmd_WriteTuneFreq(val);
                    if (g == _proc.ChMem.FreeGroupIndex)
                    {
                        _rx.SendCmd_WriteTuneCh(g, c); // this works only for the free group
                    }
                }
                else
                {
                    // The tuning step shown comes from the processor's PLL step, converted from Hz
                    // to kHz with three decimals.
                    MyMessageBox.Show($"Required frequency {val.ToString("F3")} MHz is not multiple of tuning step [{DataConverter.FreqHzToKHz(_proc.Config.PllStep, 3)} KHz].", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                var sb = new System.Text.StringBuilder();
                sb.AppendLine($"Required frequency {val.ToString("F3")} MHz is not compatible with device tuning range.");
                sb.AppendLine("Device range is:");

                {
                    // KHz ranges pass through DataConverter.FreqMHzToHz before Formatter.FreqMHz,
                    // while MHz ranges are formatted directly. Other units add no line.
                    if (_proc.Config.Ranges.Count > 0)
                    {
                        foreach (var range in _proc.Config.Ranges)
                        {
                            switch (range.UnitMeasure)
                            {
                                case FreqRange.Unit.KHz:
                                    sb.AppendLine("  [" + Formatter.FreqMHz(DataConverter.FreqMHzToHz(range.Min)) + "-" + Formatter.FreqMHz(DataConverter.FreqMHzToHz(range.Max)) + "] MHz");
                                    break;
                                case FreqRange.Unit.MHz:
                                    sb.AppendLine("  [" + Formatter.FreqMHz(range.Min) + "-" + Formatter.FreqMHz(range.Max) + "] MHz");
                                    break;
                            }
                        }
                    }
                    else
                    {
                        sb.AppendLine("  not configured");
                    }
                }
                MyMessageBox.Show(sb.ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Live validation while typing turns the text red when it is out of range or off the step
        /// grid and black otherwise. It runs only in edit mode, and any exception is swallowed.
        /// </summary>
        private void _lFreq_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_lFreq.IsReadOnly) return;
            if (_proc == null) return;
            if (string.IsNullOrEmpty(_lFreq.Text)) return;
            try
            {
                double val;
                if (!double.TryParse(_lFreq.Text.Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out val))
                {
                    // Unparsable text such as a lone separator ends edit mode at once, restoring
                    // the tuned frequency.
                    FreqEditMode(false);
                    return;
                }
                val = Math.Round(val, 3);
                int f = DataConverter.FreqMHzToHz(val);
                if (!(_proc as IChMemMgr).ChMemValidationData.IsFrequencyValid(f))
                {
                    _lFreq.Foreground = Brushes.Red;
                    return; // not a valid frequency
                }
                if (!(_proc as IChMemMgr).ChMemValidationData.IsFrequencyMultipleOfStep(f))
                {
                    _lFreq.Foreground = Brushes.Red;
                    return; // frequency is not multiple of step
                }
                _lFreq.Foreground = Brushes.Black;
            }
            catch { }
        }

        private void _lFreq_LostFocus(object sender, RoutedEventArgs e)
        {
            // Moving focus away discards uncommitted text, the same as Escape.
            FreqEditMode(false);
        }
        #endregion

        /// <summary>
        /// Holds a battery charge and squelch level snapshot. The constructor defaults are -1 for
        /// the charge and 0 for squelch.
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

    }
}
