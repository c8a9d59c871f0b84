/*
 * Shows one receiver channel of an MRK920 device as a resizable WPF tile with a title, frequency,
 * group/channel, LEDs, an RF level bar, a deviation bar, a battery gauge and an alarm button. Data
 * arrives by two paths. DataChanged events from the Rx object are marshalled to the UI thread and
 * update the name, channel, frequency and lock icon. StatusRefresh, when called, copies the Rx
 * AutoRun, Status and Squelch values into the LEDs, bars, battery, PLL colour and squelch marker.
 * The event subscription needs both a receiver from Init and Monitored set by the Loaded handler;
 * Unloaded and Dispose remove it. Resizing runs SizeProposed, then StepSize, then SetStepSize,
 * then RecalcCanvas.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

using SeldeVo.MRK920;
using Norberio.Protocol;

using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.Devices;

using System.Windows.Media.Animation;


namespace Wpf_SelvaVio.MRK920
{
    /// <summary>
    /// Interaction logic for MRK920_ChCtrl.xaml
    /// </summary>
    public partial class MRK920_ChCtrl : UserControl, IChannelInterface, IDisposable
    {
        /// <summary>
        /// Value holders that the AF and deviation bars read from. StatusRefresh writes the
        /// incoming RF and deviation readings here rather than into the bars themselves.
        /// </summary>
        ProviderBar _AfBarPropertyProxy, _DevBarPropertyProxy;
        public string DeviceName = "";
        /// <summary>
        /// Last colour name written to each LED. StatusRefresh compares against these before
        /// assigning State, so an LED is touched only when its colour changes. The empty start
        /// value makes the first refresh set every LED.
        /// </summary>
        string _LineLedState = "", _ComLedState = "", _GpiLedState="";
        string _AFLeftLedState = "", _AFRightLedState = "", _DevLedState="", _tsqLedState = "", _detLedState = "";
        /// <summary>
        /// Last squelch level applied to the AF bar marker. Starting at -1 makes the first
        /// StatusRefresh differ from any non-negative level the receiver reports, so the marker is
        /// set at least once.
        /// </summary>
        int _squelchLevel=-1;
        private int _IDDev = -1;

        /// <summary>
        /// Maps the receiver's battery level code 0..7 to the percentage shown, in steps of about
        /// 12.5. For example, level 3 gives 50 and level 0 gives 12. Any other code makes the
        /// dictionary indexer throw; StatusRefresh catches and logs that.
        /// </summary>
        Dictionary<int, int> batteryLevels = new Dictionary<int, int>() { { 0, 12 }, { 1, 25 }, { 2, 37 }, { 3, 50 }, { 4, 62 }, { 5, 75 }, { 6, 87 }, { 7, 100 } };

        /// <summary>
        /// Last size passed to SizeProposed. The -1 start keeps the first proposal from being
        /// rejected as a repeat.
        /// </summary>
        double _precProposedWidth = -1, _precProposedHeight = -1;
        /// <summary>
        /// Current size step. 4 is the default size, and 5 and 6 are the two larger layouts built
        /// by SetStepSize.
        /// </summary>
        int _StepSize = 4;
        /// <summary>
        /// Base tile size. SizeProposed scales it by 1.25 and 1.5 for its thresholds, and
        /// SetStepSize derives the larger step sizes from it.
        /// </summary>
        double _DefaultWidth = 118, _DefaultHeight = 191;
        const double Div_Not_4_12 = (1.0 / (16.0 * 256.0));
        public SeldeVo.MRK920.MRK920 _Device;
        public SeldeVo.MRK920.Rx _TxRx;
        string _TunedFreq, _TunedChannel;

        public event EventHandler ResizeEvent;
        /// <summary>
        /// PLL lock state seen on the previous refresh. It starts true, so the frequency label
        /// turns red only once an unlocked state is actually reported.
        /// </summary>
        bool PllLockedPrevValue;
        private bool _DisplayDevDb;
        /// <summary>
        /// Shared by every instance and filled once by the static constructor. It maps a squelch
        /// level index to the value drawn as the squelch marker on the AF bar.
        /// </summary>
        private static Dictionary<int, double> _SquelchDict = null;
        
        private bool _Attached;
        private double minbar;

        protected BatteryBar _batteryBar;
        private bool disposedValue;

        public bool DisplayDevDb
        {
            set { _DisplayDevDb = value; }
            get { return _DisplayDevDb; }
        }

        /// <summary>
        /// Setting the ID rewrites the ID label as the number, a space, and the device model name
        /// when a device is known. Any failure is logged instead of being thrown to the caller.
        /// </summary>
        public int IDDev
        {
            get { return _IDDev; }
            set
            {
                _IDDev = value;
                try
                {
                    this._lIDDev.Content = IDDev.ToString() + " ";
                    if (_Device != null)
                        this._lIDDev.Content += SeldeVo.WDevice.GetDeviceModelName(_Device.DeviceModel);
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex, "IDDev");
                }
            }
        }

        public bool Attached { get { return _Attached; } }
        
        /// <summary>
        /// Builds the squelch lookup table once per process before any instance is used.
        /// </summary>
        static MRK920_ChCtrl()
        {
            _SquelchDict = new Dictionary<int, double>();
            var culture = CultureInfo.InvariantCulture;
            _SquelchDict.Add(0, 0.0);
            // The loop starts at 1 because key 0 is fixed to 0.0, so entry 0 of SQUELCH_TAB is
            // never parsed. Invariant culture makes "." the decimal separator whatever the machine
            // locale. A parse failure here surfaces as a TypeInitializationException the first
            // time the type is used.
            for (int i = 1; i < SeldeVo.MRK920.Rx.SquelchData.SQUELCH_TAB.Count(); i ++)
                _SquelchDict.Add(i, double.Parse(SeldeVo.MRK920.Rx.SquelchData.SQUELCH_TAB[i], culture));
        }
        object _DeviceInterface;

        private object DeviceInterface
        {
            get { return _DeviceInterface; }
        }

        private static double[] _BufferDbInt = new double[] { 2920.0, 3022.0, 3129.0, 3239.0, 3353.0, 3470.0, 3592.0, 3719.0, 3849.0, 3985.0, 4125.0, 4270.0, 4420.0, 4575.0, 4736.0, 4902.0, 5075.0, 5253.0, 5437.0, 5629.0, 5826.0, 6031.0, 6243.0, 6463.0, 6690.0, 6925.0, 7168.0, 7420.0, 7681.0, 7951.0, 8230.0, 8519.0, 8819.0, 9129.0, 9450.0, 9782.0, 10125.0, 10481.0, 10850.0, 11231.0, 11626.0, 12034.0, 12457.0, 12895.0, 13348.0, 13817.0, 14303.0, 14805.0, 15326.0, 15864.0, 16422.0, 16999.0, 17596.0, 18215.0, 18855.0, 19518.0, 20203.0, 20913.0, 21648.0, 22409.0, 23197.0, 24012.0, 24856.0, 25729.0, 26634.0, 27569.0, 28538.0, 29541.0, 30579.0, 31654.0, 32765.0 };

        /// <summary>
        /// Wires up the bars and labels but does not set the receiver. Init must supply it before
        /// StatusRefresh or the event handlers can do anything.
        /// </summary>
        public MRK920_ChCtrl(SeldeVo.MRK920.MRK920 Device, Rx TxRx, object deviceInterface, int index)
        {
            InitializeComponent();

            _Device = Device;
            _DeviceInterface = deviceInterface;
            this.Index = index;


            _AfBarPropertyProxy = new ProviderBar();
            _DevBarPropertyProxy = new ProviderBar();

            // Brushes given to the AF bar, in the order red, yellow, green.
            List<Brush> brushesList = new List<Brush>();

            brushesList.Add(Brushes.Red);
            brushesList.Add(Brushes.Yellow);
            brushesList.Add(Brushes.Green);

            DeviceName = "MRK920 Rx";
            this.barAf.BrushesList = brushesList;
            this.barAf.RenderRef = RenderLayer;
            // The AF bar spans 0..70 and the deviation bar 0..125. The values StatusRefresh pushes
            // through the proxies are drawn against these ranges.
            this.barAf.Maximum = 70;
            this.barAf.Minimum = minbar;
            this.barAf.SquelchValue = minbar;
            this.barAf.ShowSquelchValue = true;
            this.barAf.PeakHeight = 100;

            this.barDev.RenderRef = RenderLayer;
            this.barDev.Maximum = 125.0;
            this.barDev.Minimum = 0.0;

            List<String> afList = new List<string>(); afList.Add("0"); afList.Add("15"); afList.Add("30"); afList.Add("45"); afList.Add("60"); afList.Add("75");

            List<String> dbList = new List<string>(); dbList.Add("0"); dbList.Add("25"); dbList.Add("50"); dbList.Add("75"); dbList.Add("100"); dbList.Add("125");

            _TunedFreq = ""; _TunedChannel = "";

            _batteryBar = this.battery;
            CultureInfo ComputerCulture = CultureInfo.CreateSpecificCulture("en-US");

            // Matches the PLL field's start value, so no colour change is made until a refresh
            // reports a different state.
            PllLockedPrevValue = true;

            // Both bars get their values from the proxies here. The deviation bar is
            // single-channel (IsMono), while the AF bar shows separate left and right values.
            this.barAf.PropertyProxy = _AfBarPropertyProxy;
            this.barAf.IsMono = false;
            this.barDev.PropertyProxy = _DevBarPropertyProxy;
            this.barDev.IsDevBar = true;
            this.barDev.IsMono = true;
        }

        /// <summary>
        /// Binds the control to a device and receiver. When switching to a different receiver, the
        /// old subscription is dropped first. If the control is not yet Monitored, AttachEvents
        /// only refreshes the labels, and the subscription is made later by the Loaded handler.
        /// </summary>
        public void Init(SeldeVo.MRK920.MRK920 Device, Rx TxRx)
        {
            // DetachEvents acts on the current _TxRx, so it has to run before the field is
            // replaced. Otherwise the old receiver would keep calling OnDataChanged. Passing the
            // same receiver again skips the detach, and the _Attached flag prevents a double
            // subscription.
            if(_TxRx != null && _TxRx != TxRx)
                DetachEvents();

            _Device = Device;
            _TxRx = TxRx;
            AttachEvents();
        }



        private void SetDisplayDevBarMode(bool DisplayinDb)
        {
        }


        /// <summary>
        /// Runs on a thread-pool thread every timer tick and only sends a read request. Any display
        /// update comes later through the receiver's DataChanged event, which OnDataChanged
        /// marshals to the UI thread.
        /// </summary>
        private void OnTmrAutoRunning_Elapsed(object sender, ElapsedEventArgs e)
        {
            _TxRx.SendCmd_ReadRead();
        }

        /// <summary>
        /// Copies the receiver's latest polled values into the display. It returns early when the
        /// tile is hidden or the serial port is closed. Every LED follows the same pattern: compare
        /// against the cached colour and assign only when it differs. Any exception is logged
        /// rather than thrown.
        /// </summary>
        public void StatusRefresh()
        {
            try
            {
                if (!IsVisible)
                    return;

                //Porta fisica aperta??
                if (!_Device.IsPortOpened)
                    return;


                // RF A/B activity uses blue; line, COM, GPI, tone-squelch and detector LEDs use
                // green. Every LED falls back to black when its flag is off.
                if (_TxRx.AutoRun.RfALed)
            {
                    if (_AFLeftLedState != "blue") this.barAfLeftLed.State = _AFLeftLedState = "blue";
                }
                else
                {
                    if (_AFLeftLedState != "black") this.barAfLeftLed.State = _AFLeftLedState = "black";
                }

                if (_TxRx.AutoRun.RfBLed)
                {
                    if (_AFRightLedState != "blue") this.barAfRightLed.State = _AFRightLedState = "blue";
                }
                else
                {
                    if (_AFRightLedState != "black") this.barAfRightLed.State = _AFRightLedState = "black";
                }

                if (_TxRx.AutoRun.LineLed)
                {
                    if (_LineLedState != "green") this.lineLed.State = _LineLedState = "green";
                }
                else
                {
                    if (_LineLedState != "black") this.lineLed.State = _LineLedState = "black";
                }

                if (_TxRx.AutoRun.ComLed)
                {
                    if (_ComLedState != "green") this.comLed.State = _ComLedState = "green";
                }
                else
                {
                    if (_ComLedState != "black") this.comLed.State = _ComLedState = "black";
                }

                if (_TxRx.AutoRun.GpiLed)
                {
                    if (_GpiLedState != "green") this.gpiLed.State = _GpiLedState = "green";
                }
                else
                {
                    if (_GpiLedState != "black") this.gpiLed.State = _GpiLedState = "black";
                }

                if (_TxRx.AutoRun.TsqLed)
                {
                    if (_tsqLedState != "green") this.tsqLed.State = _tsqLedState = "green";
                }
                else
                {
                    if (_tsqLedState != "black") this.tsqLed.State = _tsqLedState = "black";
                }

                if (_TxRx.AutoRun.TsqActiveLed)
                {
                    if (_detLedState != "green") this.detLed.State = _detLedState = "green";
                }
                else
                {
                    if (_detLedState != "black") this.detLed.State = _detLedState = "black";
                }
                
                // RF A and RF B feed the left and right halves of the AF bar, and deviation in kHz
                // feeds the deviation bar. These writes are not cached, so they happen on every
                // refresh.
                _AfBarPropertyProxy.LeftBarValue = _TxRx.AutoRun.RfA;
                _AfBarPropertyProxy.RightBarValue = _TxRx.AutoRun.RfB;

                _DevBarPropertyProxy.LeftBarValue = _TxRx.AutoRun.DevKHz;

                // The deviation LED turns red at 150 kHz or more, which is above the deviation
                // bar's 125 maximum.
                if (_TxRx.AutoRun.DevKHz >= 150)
                {
                    if (_DevLedState != "red") this.barDevLed.State = _DevLedState = "red";
                }
                else
                {
                    if (_DevLedState != "black") this.barDevLed.State = _DevLedState = "black";
                }

                if (_TxRx.AutoRun.BatteryValid)
            {
                    try
                    {
                        // The percentage label and Valid flag are rewritten only when the mapped
                        // value changes. A level outside 0..7 throws in the lookup and is logged
                        // by the inner catch, leaving the gauge as it was.
                        if (battery.Value != batteryLevels[_TxRx.AutoRun.BatteryLevel])
                        {
                            battery.Value = batteryLevels[_TxRx.AutoRun.BatteryLevel];
                            _lBatt.Content = battery.Value.ToString() + "%";
                            battery.Valid = true;
                        }
                        // Low readings (the 12 and 25 levels) force a redraw on every refresh, not
                        // only on change.
                        if (battery.Value < 26)
                    {
                            battery.InvalidateVisual();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex, "StatusRefresh");
                    }
                }
                else
                {
                    try
                    {
                        // The "-" label marks the gauge as already cleared, so the reset to 0 and
                        // invalid runs once per loss of battery data instead of on every refresh.
                        if ((string)_lBatt.Content != "-")
                    {
                        battery.Value = 0;
                            _lBatt.Content = "-";
                        battery.Valid = false;
                    }
                }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex, "StatusRefresh");
                    }
                }

                // Acts only on a change of lock state. Unlocked shows the frequency in red with a
                // tooltip; relocked restores the custom colour and removes the tooltip.
                if (_TxRx.Status.PllLocked != PllLockedPrevValue)
                {
                    if (!_TxRx.Status.PllLocked)
                    {
                        _lFreq.Foreground = Brushes.Red;
                        _lFreq.ToolTip = "Pll not locked!";
                    }
                    else
                    {
                        _lFreq.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 63));
                        _lFreq.ToolTip = null;
                    }

                    PllLockedPrevValue = _TxRx.Status.PllLocked;
                }

                // When the squelch level changes, the marker moves to the mapped value. A level
                // missing from the table leaves the marker where it was, but the level is still
                // recorded, so it is not looked up again until it changes.
                if (_squelchLevel != _TxRx.Squelch.Level)
            {
                    if (_SquelchDict.ContainsKey(_TxRx.Squelch.Level))
                {
                        barAf.SquelchValue = _SquelchDict[_TxRx.Squelch.Level];
                    }
                    _squelchLevel = _TxRx.Squelch.Level;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "StatusRefresh");
            }
        }

        /// <summary>
        /// Handles the receiver's DataChanged event. Calls from other threads are re-queued with
        /// BeginInvoke and return at once, so the receiver's thread is not blocked. The queued call
        /// then runs this method again on the UI thread.
        /// </summary>
        public void OnDataChanged(Object sender, Msg.DataChangedEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke((Action)delegate()
                {
                    this.OnDataChanged(sender, e);
                });
                return;
            }

            try
            {
                // The sender is expected to be the Rx; any other type throws on the cast and is
                // caught and logged below.
                SeldeVo.MRK920.Rx rx = (SeldeVo.MRK920.Rx)sender;

                Concentrator dev = (Concentrator)_Device.MainProcessor;

                switch ((MRKOldMsg.Cmd)e.Command)
                {
                    //cambiato nome
                    case MRKOldMsg.Cmd.NAME_RD:
                    m_lTitle.Text = rx.Name.ToString();
                        break;
                    //cambiato canale
                    case MRKOldMsg.Cmd.CH_RD:
                        // Builds the two-line group/channel text: "G" for factory groups and "U"
                        // otherwise, the group as two digits, and the channel in hex. For example,
                        // factory group 3, channel 10 gives "G 03" and " Ch A".
                        _TunedChannel = string.Format("{0} {1:D2}\r\n Ch {2:X}", rx.TunedChannel.GrType == SeldeVo.MRK920.GrType.Factory ? "G" : "U", rx.TunedChannel.Group, rx.TunedChannel.Channel);
                        _lGrCh.Content = (_TunedChannel);
                        break;
                    // A frequency change also refreshes the group/channel label, since a retune
                    // can change both.
                    case MRKOldMsg.Cmd.FREQ_RD:
                        _TunedChannel = string.Format("{0} {1:D2}\r\n Ch {2:X}", rx.TunedChannel.GrType == SeldeVo.MRK920.GrType.Factory ? "G" : "U", rx.TunedChannel.Group, rx.TunedChannel.Channel);
                        _lGrCh.Content = (_TunedChannel);

                        // Three decimal places, for example 606.5 MHz shows as "606.500". The
                        // current culture picks the decimal separator.
                        _TunedFreq = string.Format("{0:F3}", rx.TunedFreq.FreqMHz, 3);
                        _lFreq.Content = (_TunedFreq);
                        break;

                    //lock cambiato
                    case MRKOldMsg.Cmd.STATUS_RD:
                        // The lock icon mirrors the receiver's remote-control flag.
                        _lock.IsLocked = rx.Status.RemoteControl;
                        break;

                    case MRKOldMsg.Cmd.READ_RD:
                        break;

                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "OnDataChanged");
                string aa = ex.Message;
            }
        }
        private double ConvertFrom_4_12bit(ushort Val)
        {
            double Int_Val = (double)(Val & 0x0FFF);                                            // 0x0FFF ==> 12 bits Mask
            return ((double)(Val >> 12) + Int_Val * Div_Not_4_12);                          // [ X1 X2 X3 X4 . F1 F2 F3 F4 F5 F6 F7 F8 F9 F10 F11 F12 ]
        }

        public void SetName(string sName)
        {
            m_lTitle.Text = sName;
        }

        private void SetdBValueBar(bool isPeak, double valuedb, VMeterBar bar, List<double> Vals)
        {
            int i = 0;
            double step = 0;
            if (Vals.Count > 0)
                step = ((double)(bar.Maximum - bar.Minimum)) / Vals.Count;

            for (i = 0; i < Vals.Count; i++)
            {
                if (Vals[i] > valuedb)
                    break;
            }
            if (isPeak)
            {
                if (i < Vals.Count)
                {
                    if (i == 0)
                    {
                        bar.ValuePeak = 0;
                    return;
                }
                    bar.ValuePeak = ((double)i * step) + ((valuedb - Vals[i - 1]) / (Vals[i] - Vals[i - 1]) * (step));
                    return;
                }
                else
                {
                    bar.ValuePeak = bar.Maximum + 1;
                }
                return;
            }
            if (i < Vals.Count)
            {
                if (i == 0)
                {
                    bar.Value = 0;
                    return;
                }
                bar.Value = ((double)i * step) + ((valuedb - Vals[i - 1]) / (Vals[i] - Vals[i - 1]) * (step));
                return;
            }
            bar.Value = bar.Maximum + 1;
        }

        public ContextMenu ChContextMenu { get { return RootGrid.ContextMenu; } }

        /// <summary>
        /// The menu item's Tag holds a pixel amount as a string. Checking the item grows the height
        /// by that amount and unchecking shrinks it, both measured from the current actual height.
        /// For example, Tag "40" on a 191-high tile gives 231. Listeners are then told through
        /// ResizeEvent.
        /// </summary>
        void ForceResize_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem senderMenu = (MenuItem)sender;
                if (senderMenu.IsChecked)
                {
                    this.Height = this.ActualHeight + double.Parse((string)senderMenu.Tag);
                }
                else
                {
                    this.Height = this.ActualHeight - double.Parse((string)senderMenu.Tag);
                }
                if (ResizeEvent != null)
                    this.ResizeEvent(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "ForceResize_Click");
            }
        }
        private void SetValuesIndexBar(ushort valuedb,ushort valuedbPeak, VMeterControl bar, VMeterControl.BarLocation BarType)
        {
            int i = 0;
            int IdxbApp=-1;
            int IdxbAppPeak=-1;
            int count = _BufferDbInt.Count();
            for (i = 0; i < count && (IdxbApp < 0 || IdxbAppPeak<0); i++)
            {
                if (IdxbApp<0 && _BufferDbInt[i] > valuedb)
                    IdxbApp = i;

                if (IdxbAppPeak <0 && _BufferDbInt[i] > valuedbPeak)
                    IdxbAppPeak = i;
            }
            if (IdxbApp == -1) IdxbApp = count;
            if (IdxbAppPeak == -1) IdxbAppPeak = count;

            bar.SetBarValues(IdxbApp, IdxbAppPeak, BarType);
        }
        private void SetValueIndexBar(bool isPeak, ushort valuedb, VMeterBar bar)
        {
            int i = 0;
            int count = _BufferDbInt.Count();
            for (i = 0; i < count; i++)
            {
                if (_BufferDbInt[i] > valuedb)
                    break;
            }
            if (isPeak)
            {
                if (i < count)
                {
                    bar.ValuePeak = i;
                    return;
                }
                else
                {
                    bar.ValuePeak = bar.Maximum + 1;
                }
                return;
            }
            if (i < count)
            {
                bar.Value = i;
                return;
            }
            bar.Value = bar.Maximum + 1;
        }

        public void On_ErrorResponse(Object sender, Msg.ErrorMsgEventArgs e)
        {
            // Unlike OnDataChanged, this marshals with Invoke, so the calling thread waits until
            // the UI thread has run the handler.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke((Action)delegate()
                    {
                        On_ErrorResponse(sender, e);
                    });
                return;
            }

            if (e.ParseError != Msg.ParseError.NONE)
            {
                var _ErrorMsg=NetMsg.GetResponseDescr(e.Code);
                return;
            }

            string sError2 = Msg.GetParseErrorDescr(e.ParseError);
        }

        /// <summary>
        /// Marks the control Monitored before AttachEvents, because AttachEvents subscribes to the
        /// receiver only when Monitored is true. It also rewrites the ID label with the model name.
        /// A failure is logged and shown in a warning box.
        /// </summary>
        private void Child_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _monitored = true;                
                this._lIDDev.Content = IDDev.ToString() + " ";
                if (_Device != null)
                    this._lIDDev.Content += SeldeVo.WDevice.GetDeviceModelName(_Device.DeviceModel);

                AttachEvents();
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "Child_Loaded");
                System.Windows.MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Monitored stays true if the control still has a visual parent and becomes false once it
        /// is removed from the tree. In both cases the receiver subscription is removed, and a
        /// later Loaded event subscribes again.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (VisualTreeHelper.GetParent(this) == null)
            {
                _monitored = false;
            }
            else
            {
                _monitored = true;
            }
            DetachEvents();
        }
        /// <summary>
        /// Fills the title, group/channel and frequency labels from the receiver's current values,
        /// so the tile is correct before any DataChanged event arrives. It does nothing until a
        /// receiver is set.
        /// </summary>
        private void Initialize()
        {
            try
            {
                if (_TxRx != null)
                {
                    if (_TxRx.Name != null)
                        m_lTitle.Text = _TxRx.Name.ToString();

                    Concentrator dev = (Concentrator)_Device.MainProcessor;
                    _TunedChannel = string.Format("{0} {1:D2}\r\nCh {2:X}", _TxRx.TunedChannel.GrType == SeldeVo.MRK920.GrType.Factory ? "G" : "U", _TxRx.TunedChannel.Group, _TxRx.TunedChannel.Channel);
                    
                        _lGrCh.Content = (_TunedChannel);
                                              
                    _TunedFreq = string.Format("{0:F3}", _TxRx.TunedFreq.FreqMHz);
                        _lFreq.Content = (_TunedFreq);
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "Initialize");
            }
        }
        /// <summary>
        /// Subscribes to the receiver's DataChanged at most once, guarded by _Attached, so
        /// OnDataChanged never runs twice per event. Both branches call Initialize, so calling this
        /// again still repaints the labels.
        /// </summary>
        public void AttachEvents()
        {
            if (Monitored && _TxRx != null && !_Attached)
            {
                _TxRx.DataChanged += new Msg.DataChangedEventHandler(OnDataChanged);

                Initialize();
                _Attached = true;
            }
            else
            {
                Initialize();
            }
        }

        /// <summary>
        /// Removing with a new delegate works because delegate equality compares the target object
        /// and method. The _Attached guard keeps a second call from doing anything.
        /// </summary>
        public void DetachEvents()
        {
            if (_TxRx != null && _Attached)
            {
                _TxRx.DataChanged -= new Msg.DataChangedEventHandler(OnDataChanged);

                _Attached = false;
            }

        }
        private void m_vBar_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Normal hides the alarm button and Alarm shows it in red. Warning shows it in yellow only
        /// if it is currently hidden or ovr is set, so an alarm already shown in red is not turned
        /// yellow without ovr.
        /// </summary>
        public void SetViewStatus(ViewStatus Status, bool ovr=false)
        {
            try
            {
                switch (Status)
                {
                    case ViewStatus.Normal:
                        _btnAlarm.Visibility = Visibility.Collapsed;
                        break;
                    case ViewStatus.Warning:
                        if (_btnAlarm.Visibility == Visibility.Collapsed | ovr)
                        {
                            _btnAlarm.Visibility = Visibility.Visible;
                            _btnAlarm.Background = Brushes.Yellow;
                        }
                        break;
                    case ViewStatus.Alarm:
                        _btnAlarm.Visibility = Visibility.Visible;
                        _btnAlarm.Background = Brushes.Red;
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "SetViewStatus");
            }

        }
        /// <summary>
        /// Hidden, unlike Collapsed, keeps the image's layout space, so toggling it does not shift
        /// the tile.
        /// </summary>
        public void SetModifyStatus(bool Show)
        {
            try
            {
                if (Show)
                {
                    this._modImg.Visibility = Visibility.Visible;
                }
                else
                {
                    this._modImg.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "SetModifyStatus");
            }
        }        
        #region IChannelInterface Members

        /// <summary>
        /// Reacts only to a change from hidden to visible. UpdateLayout runs first so that
        /// ResizeEvent listeners read up-to-date actual sizes.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if((bool)e.NewValue && !(bool)e.OldValue)
            {
                this.UpdateLayout();
                if(this.ResizeEvent!=null)
                    this.ResizeEvent(this, EventArgs.Empty);
            }
        }

        public void SetSelected(bool Selected)
        {
        }
        #endregion

        bool _monitored;
        public bool Monitored
        {
            get { return _monitored; }
            set { _monitored = value; }
        }

        bool _clicked;

        /// <summary>
        /// Redraws the selection frame only when the value changes. ShowClickedRect also passes the
        /// new state on to the device interface.
        /// </summary>
        public bool Clicked
        {
            get { return _clicked; }
            set
            {
                if (_clicked != value)
                {
                    _clicked = value;
                    ShowClickedRect();
                }
            }
        }

        /// <summary>
        /// A change of step rebuilds fonts, background and geometry through SetStepSize. Setting
        /// the same value does nothing.
        /// </summary>
        public int StepSize
        {
            get { return _StepSize; }
            set
            {
                if (_StepSize != value)
                {
                    _StepSize = value;
                    SetStepSize();
                }
            }
        }

        public double DefaultWidth
        {
            get { return _DefaultWidth; }
            set { _DefaultWidth = value; }
        }

        public double DefaultHeight
        {
            get { return _DefaultHeight; }
            set { _DefaultHeight = value; }
        }

        System.Windows.UIElement _RenderLayer;
        public System.Windows.UIElement RenderLayer
        {
            get
            {
                try
                {
                    return _RenderLayer;
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex, "RenderLayer");
                    return null;
                }
            }
            // Both bars draw against the same render layer, so a new layer is passed to each. If
            // that fails, the stored layer is cleared.
            set
        {
                try
                {
                _RenderLayer = value;
                    this.barAf.RenderRef = _RenderLayer;
                    this.barDev.RenderRef = _RenderLayer;
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex, "RenderLayer");
                    _RenderLayer = null;
            }
        }
        }

        WriteableBitmap bkgContext;
        /// <summary>
        /// Keeps the bitmap for later redraws and paints into it at once.
        /// </summary>
        public void Refresh(System.Windows.Media.Imaging.WriteableBitmap drawingContext)
        {
            bkgContext = drawingContext;
            InternalRefresh();
        }

        void InternalRefresh()
        {
            if (bkgContext != null)
            {
                // Converts this control's origin into the render layer's coordinates, so it can
                // clear exactly the area the tile covers before the bars draw into the shared
                // bitmap.
                Point p = this.TranslatePoint(new Point(0, 0), this.barAf.RenderRef);
                // Takes corner coordinates (x1, y1, x2, y2), not a width and height, which is why
                // the actual size is added to the origin.
                bkgContext.FillRectangle((int)p.X, (int)p.Y, (int)(p.X + this.ActualWidth), (int)(p.Y + this.ActualHeight), Colors.Transparent);
                barAf.Refresh(bkgContext);
                barDev.Refresh(bkgContext);
            }
        }

        /// <summary>
        /// Scales every child of the root grid by the ratio of the new size to the grid's current
        /// size, then resizes the background image and the control. For example, going from width
        /// 118 to 148 gives a factor of about 1.254, so a child at Left 20 moves to about 25.1.
        /// </summary>
        private void RecalcCanvas(double newWidth, double newHeight)
        {
            try
            {
                // A zero width would make the width factor infinite, so sizing is skipped until
                // the grid has a width.
                if (this.RootGrid.Width == 0)
                    return;
                double widthFactor, heightFactor;
                widthFactor = newWidth / RootGrid.Width;
                heightFactor = newHeight / RootGrid.Height;

                this.RootGrid.Width = newWidth;
                this.RootGrid.Height = newHeight;

                for (int i = 0; i < this.RootGrid.Children.Count; i++)
                {
                    FrameworkElement el = (FrameworkElement)this.RootGrid.Children[i];
                    double left, top;
                     left = Canvas.GetLeft(el);
                    top = Canvas.GetTop(el);
                    // NaN means no Canvas position was set on that child, so only explicitly
                    // placed elements are moved.
                    if (!double.IsNaN(left))
                    {
                        Canvas.SetLeft(el, left * widthFactor);
                    }
                    if (!double.IsNaN(top))
                    {
                        Canvas.SetTop(el, top * heightFactor);
                    }
                    if (!double.IsNaN(el.ActualWidth))
                    {
                        // Width and Height are scaled as set values. A child left at Auto (NaN)
                        // stays Auto, because NaN times any factor is still NaN.
                        el.Width *= widthFactor;
                    }
                    if (!double.IsNaN(el.ActualHeight))
                    {
                        el.Height *= heightFactor;
                    }
                }

                this.bkgImg.Width = newWidth;
                this.bkgImg.Height = newHeight;
                this.Width = newWidth;
                this.Height = newHeight;
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "RecalcCanvas");
            }
        }

        /// <summary>
        /// Draws or removes the selection frame, marshalling to the UI thread with a blocking
        /// Invoke when needed. It then copies the selection state onto the device interface by
        /// reflection.
        /// </summary>
        private void ShowClickedRect()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke((Action)delegate()
                {
                    ShowClickedRect();
                });
                return;
            }
            try
            {
                this._rectClicked.StrokeThickness = _clicked ? 2 : 0;
                if (_DeviceInterface != null)
                {
                    // The receiver's position in the main processor's receiver list gives a
                    // 1-based property name; for example, index 0 gives "Ch1_Clicked". The value
                    // is set only if the device interface exposes a property with that name. If
                    // the receiver is not in the list, IndexOf returns -1 and the name becomes
                    // "Ch0_Clicked".
                    int ch = ((Concentrator)_Device.MainProcessor).Receivers.IndexOf(_TxRx);
                    System.ComponentModel.PropertyDescriptor propDesc = System.ComponentModel.TypeDescriptor.GetProperties(_DeviceInterface)[string.Format("Ch{0}_Clicked", ch+1)];
                    if (propDesc != null)
                    {
                        propDesc.SetValue(_DeviceInterface, _clicked);
                    }
                }

            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "ShowClickedRect");
            }
        }
        private void SetStepSize()
        {
            try
            {
                // The (int) cast applies to the sum only, and the rest is integer division. With
                // the defaults, (118+15)/30/4 = 1 and (191+24)/48/4 = 1.
                int xStep = (int)(_DefaultWidth + 15) / 30 / 4, yStep = (int)(_DefaultHeight + 24) / 48 / 4;
                // Each step above 4 adds xStep*30 to the width and yStep*48 to the height. With
                // the defaults this gives 118x191 for step 4, 148x239 for step 5 and 178x287 for
                // step 6.
                double width = _DefaultWidth + (StepSize - 4) * xStep * 30, height = _DefaultHeight + (StepSize - 4) * yStep * 48;
                // Any step other than 5 or 6 uses the default fonts and background. Each case
                // finishes by rescaling the canvas to the computed size.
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

                        bkgImg.Source = (System.Windows.Media.ImageSource)this.Resources["bckStep1"];

                        RecalcCanvas(width, height);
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

                        bkgImg.Source = (System.Windows.Media.ImageSource)this.Resources["bckStep2"];

                        RecalcCanvas(width, height);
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
                        bkgImg.Source = (System.Windows.Media.ImageSource)this.Resources["bckDef"];

                        RecalcCanvas(width, height);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "SetStepSize");
            }
        }

        /// <summary>
        /// Maps a proposed size to one of the three steps and returns true only when StepSize
        /// actually changed. Growing and shrinking use the same 1.0, 1.25 and 1.5 multiples of the
        /// default size but test them in opposite order.
        /// </summary>
        public bool SizeProposed(double newwidth, double newheight)
        {
            double SizeStep2Width = _DefaultWidth * 1.5;
            double SizeStep2Height = _DefaultHeight * 1.5;

            // The proposal is dropped if either dimension repeats the previous one, not only when
            // both do.
            if (newwidth == _precProposedWidth || newheight == _precProposedHeight)
                return false;
            bool Enlarging = false;
            _precProposedWidth = newwidth;
            _precProposedHeight = newheight;
            // A proposal counts as enlarging if either dimension exceeds the current actual size.
            if (newwidth > this.ActualWidth || newheight > this.ActualHeight)
                Enlarging = true;
            // When shrinking, the smallest step whose threshold both dimensions fall under wins.
            // For example, 140x230 against 118x191 defaults is not below 118x191 but is below
            // 147.5x238.75, so the step becomes 5.
            if (!Enlarging)
            {
                SizeStep2Width = _DefaultWidth;
                SizeStep2Height = _DefaultHeight;
                if (newwidth < SizeStep2Width && newheight < SizeStep2Height)
                {
                    if (StepSize != 4)
                    {
                        System.Diagnostics.Trace.WriteLine(Enlarging.ToString() + " " + StepSize.ToString() + " " + newwidth.ToString() + " " + newheight.ToString());
                        this.StepSize = 4;
                        return true;
                    }
                }
                else
                {
                    SizeStep2Width = _DefaultWidth * 1.25;
                    SizeStep2Height = _DefaultHeight * 1.25;
                    if (newwidth < SizeStep2Width && newheight < SizeStep2Height)
                    {
                        if (StepSize != 5)
                        {
                            this.StepSize = 5;
                            System.Diagnostics.Trace.WriteLine(Enlarging.ToString() + " " + StepSize.ToString() + " " + newwidth.ToString() + " " + newheight.ToString());
                            return true;
                        }
                    }
                    else
                    {
                        SizeStep2Width = _DefaultWidth * 1.5;
                        SizeStep2Height = _DefaultHeight * 1.5;
                        if (newwidth < SizeStep2Width && newheight < SizeStep2Height)
                        {
                            if (StepSize != 6)
                            {
                                this.StepSize = 6;
                                System.Diagnostics.Trace.WriteLine(Enlarging.ToString() + " " + StepSize.ToString() + " " + newwidth.ToString() + " " + newheight.ToString());
                                return true;
                            }
                        }
                    }
                }
            }
            else
            {
                // When enlarging, the largest step whose threshold both dimensions exceed wins.
                // For example, 160x250 is not above 177x286.5 but is above 147.5x238.75, so the
                // step becomes 5.
                if (newwidth > SizeStep2Width && newheight > SizeStep2Height)
                {
                    if (StepSize != 6)
                    {
                        System.Diagnostics.Trace.WriteLine(Enlarging.ToString() + " " + StepSize.ToString() + " " + newwidth.ToString() + " " + newheight.ToString());
                        this.StepSize = 6;
                        return true;
                    }
                }
                else
                {
                    SizeStep2Width = _DefaultWidth * 1.25;
                    SizeStep2Height = _DefaultHeight * 1.25;
                    if (newwidth > SizeStep2Width && newheight > SizeStep2Height)
                    {
                        if (StepSize != 5)
                        {
                            System.Diagnostics.Trace.WriteLine(Enlarging.ToString() + " " + StepSize.ToString() + " " + newwidth.ToString() + " " + newheight.ToString());
                            this.StepSize = 5;
                            return true;
                        }
                    }
                    else
                    {
                        SizeStep2Width = _DefaultWidth;
                        SizeStep2Height = _DefaultHeight;
                        if (newwidth > SizeStep2Width && newheight > SizeStep2Height)
                        {
                            if (StepSize != 4)
                            {
                                System.Diagnostics.Trace.WriteLine(Enlarging.ToString() + " " + StepSize.ToString() + " " + newwidth.ToString() + " " + newheight.ToString());
                                this.StepSize = 4;
                                return true;
                            }
                        }
                    }
                }
            }
            // Also reached when the matching step is already current, or no threshold fits both
            // dimensions.
            return false;
        }

        /// <summary>
        /// Clears the alarm on the owning list control. The device interface must be an
        /// MRK920_ConnListCtrl, or the cast throws and is logged.
        /// </summary>
        private void BtnAlarm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_DeviceInterface != null)
                {
                    ((MRK920_ConnListCtrl)_DeviceInterface).Alarm = false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "BtnAlarm_Click");
            }
        }

        /// <summary>
        /// Opens the owning list control's context menu positioned on this tile, instead of a menu
        /// defined on the tile itself.
        /// </summary>
        private void RootGrid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (_DeviceInterface != null)
                {
                    System.Windows.Controls.ContextMenu mnu=((MRK920_ConnListCtrl)_DeviceInterface).GetContextMenu();
                    mnu.PlacementTarget = this;
                    mnu.IsOpen = true;
                }
            }
            catch(Exception ex)
            {
                Log.WriteStringToLog(ex, "RootGrid_PreviewMouseRightButtonUp");
            }
        }

        /// <summary>
        /// Write-only; the value is passed through to the battery gauge when one exists.
        /// </summary>
        public bool ShowBatteryPercentage
        {
            set
            {
                if (_batteryBar != null)
                    _batteryBar.ShowPercentage = value;
            }
        }

        #region IChannelInterface Members

        public SeldeVo.WDevice Device
        {
            get { return this._Device; }
        }

        public SeldeVo.Channel Channel
        {
            get { return null; }
        }

        /// <summary>
        /// Set once by the constructor to this tile's position among its siblings.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// Returns null when the device interface does not implement IDeviceControl, because of the
        /// as cast.
        /// </summary>
        public Wpf_SelvaVio.Devices.IDeviceControl DeviceController { get { return this._DeviceInterface as Wpf_SelvaVio.Devices.IDeviceControl; } }

        #endregion
        #region IDisposable Members

        /// <summary>
        /// Only the first call does any work. With disposing true, it stops the polling timer,
        /// unhooks its handler and drops the receiver subscription.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_tmrAutoRunning != null)
                    {
                        _tmrAutoRunning.Stop();
                        _tmrAutoRunning.Elapsed -= new ElapsedEventHandler(OnTmrAutoRunning_Elapsed);
                    }
                    DetachEvents();
                }
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
        System.Timers.Timer _tmrAutoRunning = null;
        bool _autoRunning = false;
        /// <summary>
        /// Setting true starts a 30 ms timer that sends a read request to the receiver on each
        /// tick, and false stops it. The timer is created on first use and reused afterwards, so
        /// repeated toggling never adds a second Elapsed handler.
        /// </summary>
        public bool AutoRunning
        {
            get
            {
                return _autoRunning;
            }
            set
            {
                _autoRunning = value;

                if (_autoRunning)
                {
                    if (_tmrAutoRunning == null)
                    {
                        _tmrAutoRunning = new System.Timers.Timer();
                        _tmrAutoRunning.Interval = 30;
                        _tmrAutoRunning.Elapsed += new ElapsedEventHandler(OnTmrAutoRunning_Elapsed);
                    }

                    _tmrAutoRunning.Start();
                }
                else
                {
                    if (_tmrAutoRunning != null)
                        _tmrAutoRunning.Stop();
                }
            }
        }
    }
}
