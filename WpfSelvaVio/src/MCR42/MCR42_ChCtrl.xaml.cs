/*
 * A WPF strip that shows one receiver channel of a device: its title, tuned frequency, group and
 * channel, expander name, an AF level bar with a squelch marker, a deviation bar, a battery gauge
 * and status LEDs. Text fields come from Initialize and from DataChanged events on the channel,
 * which are subscribed only after Loaded sets Monitored. StatusRefresh copies the latest polled
 * status into the LEDs, the bar proxies, the battery and the squelch marker, and an optional 30 ms
 * timer keeps sending status-read commands. Drawing happens when Refresh is handed a shared
 * WriteableBitmap, into which both bars render through RenderLayer. SizeProposed picks one of
 * three step sizes, and SetStepSize then rescales the fonts, the background and every canvas
 * child.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Linq.Expressions;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Threading;


using SeldeVo;
using Wpf_SelvaVio.Plugin;
using SeldeVo.MCR42;
using Norberio.Protocol;
using static Norberio.Protocol.Msg;
using EventHandler = System.EventHandler;
using Wpf_SelvaVio.Devices;
using static Norberio.Protocol.NETv2Msg;

namespace Wpf_SelvaVio.MCR42
{
    public partial class MCR42_ChCtrl : UserControl, IChannelInterface, IDisposable
    {
        #region Events

        /// <summary>
        /// Raised after ForceResize_Click changes the height and when the control becomes visible,
        /// so a host can lay out again around the new size.
        /// </summary>
        public event EventHandler ResizeEvent;

        #endregion

        #region Properties

        public bool DisplayDevDb
        {
            get
            {
                return _DisplayDevDb;
            }
            set
            {
                _DisplayDevDb = value;
            }
        }

        public int IDDev
        {
            get
            {
                return _IDDev;
            }
            set
            {
                _IDDev = value;
            }
        }

 

        /// <summary>
        /// True only between a successful DataChanged subscription in AttachEvents and the next
        /// DetachEvents.
        /// </summary>
        public bool Attached
        {
            get { return _Attached; }
        }

        private object DeviceInterface
        {
            get { return _DeviceInterface; }
        }

        /// <summary>
        /// Setting true creates a single 30 ms timer on first use and starts it; setting false
        /// stops it but keeps it for reuse. A System.Timers.Timer raises Elapsed on a thread-pool
        /// thread, so each tick sends the status request off the UI thread.
        /// </summary>
        public bool AutoRunning
        {
            get { return _autoRunning; }
            set
            {
                _autoRunning = value;

                if (_autoRunning)
                {
                    if (_tmrAutoRunning == null)
                    {
                        _tmrAutoRunning = new System.Timers.Timer();
                        _tmrAutoRunning.Interval = 30;

                        _tmrAutoRunning.Elapsed += OnTmrAutoRunning_Elapsed;

                    }

                    _tmrAutoRunning.Start();
                }
                else if (_tmrAutoRunning != null)
                {
                    _tmrAutoRunning.Stop();
                }
            }
        }

        public ContextMenu ChContextMenu
        {
            get
            {
                return RootGrid.ContextMenu;
            }
        }

        public WDevice Device
        {
            get { return _Device; }
        }

        public SeldeVo.Channel Channel
        {
            get { return _TxRx; }
        }

        public int Index { get; private set; }

        /// <summary>
        /// Returns null when the object given to the constructor does not implement IDeviceControl,
        /// because it uses the as operator.
        /// </summary>
        public IDeviceControl DeviceController
        {
            get { return _DeviceInterface as IDeviceControl; }
        }

        #endregion

        #region Public Static Readonly

        #endregion public Static Readonly

        #region Public Static

        public string DeviceName = "";

        #endregion

        #region Private Readonly

        /// <summary>
        /// Maps a deviation percentage reading to the position drawn on barDev, indexed directly by
        /// the reading. It has 125 entries (indexes 0 to 124), so StatusRefresh clamps readings of
        /// 125 or more to the last entry.
        /// </summary>
        private static readonly int[] _devPercRemapTable = {
                0,   1,   3,   5,   6,   8,  10,  11,  13,  15,  17,  19,  21,  23,  25,  27,  29,  31,  32,  33,  35,  36,  37,  38,  39,  40,  41,  42,  43, 
                43,  44,  45,  46,  47,  48,  49,  50,  51,  52,  55,  53,  54,  55,  56,  57,  57,  58,  59,  60,  61,  61,  62,  63,  64,  65,  66,  67,  68, 
                69,  70,  70,  71,  72,  73,  74,  75,  76,  77,  78,  79,  79,  80,  81,  82,  83,  84,  85,  86,  87,  88,  89,  89,  90,  91,  92,  93,  94, 
                95,  96,  97,  97,  98,  99, 100, 101, 102, 103, 104, 105, 106, 106, 107, 108, 109, 109, 110, 111, 112, 112, 113, 114, 114, 115, 116, 117, 117, 
                118, 119, 119, 120, 121, 122, 122, 123, 124,
            };

        #endregion 

        #region Private

        /// <summary>
        /// Equals 1/4096, the weight of one unit in the low 12 bits that ConvertFrom_4_12bit reads.
        /// </summary>
        private const double Div_Not_4_12 = 0.000244140625;

        public SeldeVo.MCR42.MCR42 _Device;

        /// <summary>
        /// Offset and hysteresis added to a squelch table value to derive the red and yellow band
        /// edges; the squelch block in StatusRefresh has a worked case.
        /// </summary>
        private double _SquelchGap = 10;
        private double _SquelchHyst = 1;

        /// <summary>
        /// Last squelch index applied by StatusRefresh. It starts at 0, so a channel whose index is
        /// nonzero is picked up on the first refresh.
        /// </summary>
        private int _SquelchIndex;
        /// <summary>
        /// bar_range scales a squelch table value and minbar offsets it; with bar_range 1 and
        /// minbar 0 the marker lands at the raw table value.
        /// </summary>
        private double bar_range = 1;
        private double minbar;
        private double _Squelch_Level;
        private double _Squelch_Level_red_up;
        private double _Squelch_Level_yellow_up;
        private double _Squelch_Level_red_down;
        private double _Squelch_Level_yellow_down;

        public SeldeVo.MCR42.RfRx _TxRx;
        private string _TunedFreq;
        private string _TunedChannel;
        /// <summary>
        /// Starts true, so a first status that reports a locked PLL causes no change to the
        /// frequency label.
        /// </summary>
        private bool PllLockedPrevValue;

        /// <summary>
        /// Cache of the state last written to each LED. Starting empty makes the first
        /// StatusRefresh write every LED; after that a LED is written only when its state string
        /// changes.
        /// </summary>
        private string _LineLedState = "";
        private string _ComLedState = "";
        private string _GpiLedState = "";
        private string _AFLeftLedState = "";
        private string _AFRightLedState = "";
        private string _DevLedState = "";

        private bool _DisplayDevDb;

        /// <summary>
        /// Step 4 is the base layout; 5 and 6 are the larger layouts that SizeProposed chooses and
        /// SetStepSize applies.
        /// </summary>
        private int _StepSize = 4;
        /// <summary>
        /// Base size for step 4 and the reference for the 1.25x and 1.5x thresholds in
        /// SizeProposed.
        /// </summary>
        private double _DefaultWidth = 118;
        private double _DefaultHeight = 191;

        /// <summary>
        /// Maps a squelch index to a level. Key 0 is fixed at 0; keys from 1 upward are parsed from
        /// TIProc.SQUELCH_TAB.
        /// </summary>
        private Dictionary<int, double> _SquelchDict;

 

        private bool _Attached;

        private int _IDDev = -1;

        private object _DeviceInterface;

        private bool _autoRunning;

        System.Timers.Timer _tmrAutoRunning;

        bool _monitored;

        bool _clicked;

        /// <summary>
        /// Last size passed to SizeProposed; starting at -1 means the first proposal is never
        /// treated as a repeat.
        /// </summary>
        private double _precProposedWidth = -1;
        private double _precProposedHeight = -1;

        /// <summary>
        /// Shared bitmap from the last Refresh, kept so InternalRefresh can clear this control's
        /// area and let both bars draw into it.
        /// </summary>
        private WriteableBitmap bkgContext;

        private UIElement _RenderLayer;

        /// <summary>
        /// Value holders the bars read from: StatusRefresh writes RSSI A and B into the AF proxy
        /// and the remapped deviation into the deviation proxy.
        /// </summary>
        private Wpf_SelvaVio.Plugin.ProviderBar _AfBarPropertyProxy;
        private Wpf_SelvaVio.Plugin.ProviderBar _DevBarPropertyProxy;

        protected BatteryBar _batteryBar;

        private bool disposedValue;

        #endregion

        #region ILoadResourceLang
        #endregion

        #region Constructors

        /// <summary>
        /// Builds the squelch table and configures both bars before calling Init, because Init
        /// always runs Initialize, which writes to those bars and labels. Monitored is still false
        /// here, so Init only fills the labels; the DataChanged subscription waits until
        /// Child_Loaded.
        /// </summary>
        public MCR42_ChCtrl(
            SeldeVo.MCR42.MCR42  Device,
            RfRx TxRx,
            object deviceInterface,
            int index
            )
        {
            this.InitializeComponent();
            _DeviceInterface = deviceInterface;
            Index = index;

            _AfBarPropertyProxy = new Wpf_SelvaVio.Plugin.ProviderBar();
            _DevBarPropertyProxy = new Wpf_SelvaVio.Plugin.ProviderBar();

            _SquelchDict = new Dictionary<int, double>();

            var CI = System.Globalization.CultureInfo.InvariantCulture;
            _SquelchDict.Add(0, 0);
            // The loop starts at 1, so entry 0 of SQUELCH_TAB is never parsed and key 0 is set to
            // 0 directly. The invariant culture makes a value such as "12.5" parse the same under
            // any system locale.
            for (int i = 1; i < TIProc.SQUELCH_TAB.Count(); i++)
            {
                _SquelchDict.Add(i, double.Parse(TIProc.SQUELCH_TAB[i], CI));
            }

            // _batteryBar is the same XAML battery element that StatusRefresh updates;
            // ShowBatteryPercentage writes through this reference.
            _batteryBar = battery;

            var brushList = new List<Brush>();
            brushList.Add(Brushes.Red);
            brushList.Add(Brushes.Yellow);
            brushList.Add(Brushes.Green);

            DeviceName = "MCR42 Rx";
            barAf.BrushesList = brushList;
            barAf.RenderRef = this.RenderLayer;
            // The AF bar spans minbar to 70, and the squelch marker starts at the bottom until
            // Initialize or a squelch update moves or hides it.
            barAf.Maximum = 70;
            barAf.Minimum = minbar;
            barAf.SquelchValue = minbar;
            barAf.ShowSquelchValue = true;
            barAf.PeakHeight = 100;

            barDev.RenderRef = this.RenderLayer;
            barDev.Minimum = 0;
            // The deviation bar spans 0 to 125, the same range the remap table and the red LED
            // threshold use.
            barDev.Maximum = 125;
            barDev.ShowPeakValue = true;   

            List<string> afLbs = new List<string>();
            afLbs.Add("0"); afLbs.Add("15"); afLbs.Add("30"); afLbs.Add("45"); afLbs.Add("60"); afLbs.Add("75");

            List<string> devLbs = new List<string>();
            devLbs.Add("0"); devLbs.Add("25"); devLbs.Add("50"); devLbs.Add("75"); devLbs.Add("100"); devLbs.Add("125");

            _TunedFreq = "";
            _TunedChannel = "";
            PllLockedPrevValue = true;

            barAf.PropertyProxy = _AfBarPropertyProxy;
            barAf.IsMono = false;
            barDev.PropertyProxy = _DevBarPropertyProxy;
            barDev.IsDevBar = true;

            barDev.IsMono = true;

            PllLockedPrevValue = true;

            Init(Device, TxRx);

            InitDeviceId(this._lIDDev);
        }

        #endregion

        #region Public

        /// <summary>
        /// Returns without change if either argument is null, keeping the previous device and
        /// channel. When switching to a different channel it unsubscribes first, because
        /// DetachEvents works on _TxRx and has to run before _TxRx is overwritten.
        /// </summary>
        public void Init(SeldeVo.MCR42.MCR42  Device, SeldeVo.MCR42.RfRx TxRx)
        {
            if (Device == null || TxRx == null) return;

            if (_TxRx != null && _TxRx != TxRx)
                DetachEvents();

            _Device = Device;
            _TxRx = TxRx;

            AttachEvents();
        }

        /// <summary>
        /// Writes the device's model name into the given label, or leaves the label as it is when
        /// no device has been set.
        /// </summary>
        protected void InitDeviceId(Label label)
        {
            if(_Device != null)
            {
                label.Content = WDevice.GetDeviceModelName(_Device.DeviceModel);
            }
        }

       void SetDisplayDevBarMode(bool DisplayinDb)
        {
        }

        /// <summary>
        /// Runs on a timer thread every 30 ms while AutoRunning is true, and only sends the
        /// status-read command.
        /// </summary>
        void OnTmrAutoRunning_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _TxRx.SendCmd_ReadStatus();
        }

        #endregion

        #region Private

        #region Control Events

        /// <summary>
        /// Copies the channel's latest status into the LEDs, bars, battery, PLL warning and squelch
        /// marker. It returns early while the control is hidden or the device port is closed.
        /// Exceptions are logged instead of thrown; a failure outside the inner try blocks skips
        /// the rest of that refresh.
        /// </summary>
        public void StatusRefresh()
        {
            try
            {
                if (!this.IsVisible)
                    return;

                if (!_Device.IsPortOpened)
                   return;

                // Update Leds
                if (_TxRx.Status.NoScan.RxA)
                {
                    // Every LED below uses the same pattern: compare with the cached state and
                    // write State only when it differs, so a steady status causes no repeated
                    // property sets.
                    if (_AFLeftLedState != "blue")
                    {
                        barAfLeftLed.State = (_AFLeftLedState = "blue");
                    }
                }
                else
                {
                    if (_AFLeftLedState != "black")
                    {
                        barAfLeftLed.State = (_AFLeftLedState = "black");
                    }
                }

                if (_TxRx.Status.NoScan.RxB)
                {
                    if (_AFRightLedState != "blue")
                    {
                        barAfRightLed.State = (_AFRightLedState = "blue");
                    }
                }
                else
                {
                    if (_AFRightLedState != "black")
                    {
                        barAfRightLed.State = (_AFRightLedState = "black");
                    }
                }


                if (_TxRx.Status.NoScan.LineOn)
                {
                    if (_LineLedState != "green")
                    {
                        lineLed.State = (_LineLedState = "green");
                    }
                }
                else
                {
                    if (_LineLedState != "black")
                    {
                        lineLed.State = (_LineLedState = "black");
                    }
                }

                if (_TxRx.Status.NoScan.HpComOn)
                {
                    if (_ComLedState != "green")
                    {
                        comLed.State = (_ComLedState = "green");
                    }
                }
                else
                {
                    if (_ComLedState != "black")
                    {
                        comLed.State = (_ComLedState = "black");
                    }
                }

                if (_TxRx.Powered)
                {
                    if (_GpiLedState != "green")
                    {
                        OnLed.State = (_GpiLedState = "green");
                    }
                }
                else
                {
                    if (_GpiLedState != "black")
                    {
                        OnLed.State = (_GpiLedState = "black");
                    }
                }

                // Udate RF Levels

                double rssiA = _TxRx.Status.Common.RssiA;
                // RSSI A and B feed the left and right halves of the AF bar through its proxy.
                double rssiB = _TxRx.Status.Common.RssiB;

                _AfBarPropertyProxy.LeftBarValue = rssiA;
                _AfBarPropertyProxy.RightBarValue = rssiB;

                // A reading of 125 or more becomes index 124 before the lookup, so a pegged meter
                // draws the last table entry instead of throwing.
                int devValue = _TxRx.Status.NoScan.DevRmsPerc;
                if (devValue >= _devPercRemapTable.Length) devValue = _devPercRemapTable.Length - 1;
                _DevBarPropertyProxy.LeftBarValue = _devPercRemapTable[devValue];

                // The peak reading goes through the same clamp and table and feeds the peak
                // marker.
                devValue = _TxRx.Status.NoScan.DevPeakPerc;
                if (devValue >= _devPercRemapTable.Length) devValue = _devPercRemapTable.Length - 1;
                _DevBarPropertyProxy.LeftPeakBarValue = _devPercRemapTable[devValue];

                // Red only when the reported peak exceeds 125, the bar maximum.
                if (_TxRx.Status.NoScan.DevPeakPerc > 125)
                {
                    if (_DevLedState != "red")
                    {
                        barDevLed.State = (_DevLedState = "red");
                    }
                }
                else 
                {
                    if (_DevLedState != "black")
                    {
                        barDevLed.State = (_DevLedState = "black");
                    }
                }


                // Refresh Battery life 
                if (_TxRx.Status.NoScan.BatteryActive &&
                    _TxRx.Status.NoScan.BatteryValid)
                {
                    try
                    {
                        // The value and label are rewritten only when the percentage changes; the
                        // label shows, for example, "80%".
                        if (battery.Value != _TxRx.Status.NoScan.BatteryPercentage)
                        {
                            battery.Value = _TxRx.Status.NoScan.BatteryPercentage;
                            _lBatt.Content = battery.Value.ToString() + "%";

                            battery.Valid = true;
                        }
                        // Below 26 percent the battery is redrawn on every refresh, not only when
                        // the value changes.
                        if (battery.Value < 26)
                        {
                            battery.InvalidateVisual();
                        }
                    }
                    catch (Exception e)
                    {
                        Log.WriteStringToLog(e, "StatusRefresh");
                    }
                }
                else
                {
                    try
                    {
                        // Guarded by the label text, so the reset to 0, "-" and invalid happens
                        // once each time a valid reading is lost.
                        if ((string)_lBatt.Content != "-")
                        {
                            battery.Value = 0;
                            _lBatt.Content = "-";
                            battery.Valid = false;

                        }
                    }
                    catch (Exception e)
                    {
                        Log.WriteStringToLog(e, "StatusRefresh");
                    }
                }

                // Acts only when the lock flag changes. The label turns red only while the PLL is
                // unlocked and the channel is powered; an unlock while unpowered, or a relock,
                // clears the colour and the tooltip.
                if (_TxRx.Status.Common.PllLocked != PllLockedPrevValue)
                {
                    if (!_TxRx.Status.Common.PllLocked &&
                        _TxRx.Powered)
                    {
                        _lFreq.Background = Brushes.Red;
                        _lFreq.ToolTip = "Pll not locked!";
                    }
                    else
                    {
                        _lFreq.Background = Brushes.Transparent;
                        _lFreq.ToolTip = null;
                    }

                    PllLockedPrevValue = _TxRx.Status.Common.PllLocked;
                }

                try
                {
                    // Runs only when the channel's squelch index differs from the last one
                    // applied, and index 0 hides the marker. Otherwise, with bar_range 1, minbar 0
                    // and a table value of 20, the marker moves to 20, the red band covers 20 to
                    // 21 and the yellow band 30 to 31 (gap 10, hysteresis 1).
                    if (_SquelchIndex != _TxRx.SquelchIndex)
                    {
                        if (_TxRx.SquelchIndex == 0)
                        {
                            barAf.SquelchValue = minbar;
                            barAf.ShowSquelchValue = false;
                        }
                        else
                        {
                            _Squelch_Level = _SquelchDict[_TxRx.SquelchIndex] * bar_range + minbar;

                            _Squelch_Level_red_down = _SquelchDict[_TxRx.SquelchIndex] * bar_range + minbar;
                            _Squelch_Level_red_up = (_SquelchDict[_TxRx.SquelchIndex] + _SquelchHyst) * bar_range + minbar;

                            _Squelch_Level_yellow_down = (_SquelchDict[_TxRx.SquelchIndex] + _SquelchGap) * bar_range + minbar;
                            _Squelch_Level_yellow_up = (_SquelchDict[_TxRx.SquelchIndex] + _SquelchGap + _SquelchHyst) * bar_range + minbar;

                            barAf.SquelchValue = _Squelch_Level;
                            barAf.ShowSquelchValue = true;
                        }
                        // Stored only after the marker has been updated. If the dictionary has no
                        // entry for the index, the exception is logged and the same index is tried
                        // again on the next refresh.
                        _SquelchIndex = _TxRx.SquelchIndex;                    
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex, "StatusRefresh");
                }
                
                


            }
            catch (Exception e)
            {
                Log.WriteStringToLog(e, "StatusRefresh");
            }
        }

        /// <summary>
        /// Handles the channel's DataChanged events. A call from another thread is posted to the
        /// dispatcher asynchronously and returns at once, so the handler body only runs on the UI
        /// thread. The sender must be an RfRx; any other type throws on the cast and is logged.
        /// </summary>
        public void OnDataChanged(object sender, Norberio.Protocol.Msg.DataChangedEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke((System.Delegate)new System.Action(() =>
                {
                    OnDataChanged(sender, e);
                }
                ), System.Array.Empty<object>());
                return;
            }

            try
            {
                var rx = (RfRx)sender;

                TIProc proc = (TIProc)_Device.MainProcessor;

                switch ((Cmd)e.Command)
                {
                    case Cmd.NAME:
                        m_lTitle.Text = rx.Name.ToString();
                        break;

                    case Cmd.TUNECHANNEL: // Channel & Preset
                        // This case only updates the group and channel label, so it also requests
                        // the tuned frequency to refresh the frequency label.
                        _TunedChannel = string.Format("CH: {0}\r\nGR: {1}", _TxRx.TunedChannel.Channel, _TxRx.TunedChannel.Group);
                        _lGrCh.Content = _TunedChannel;
                        _TxRx.SendCmd_ReadTuneFreq();
                        break;

                    case Cmd.TUNEFREQUENCY: // Tuned RF
                        _TunedChannel = string.Format("CH: {0}\r\nGR: {1}", _TxRx.TunedChannel.Channel, _TxRx.TunedChannel.Group);
                        _lGrCh.Content = _TunedChannel;
                        // Converts hertz to megahertz with three decimals: 606250000 Hz becomes
                        // "606.250", using the current culture's decimal separator.
                        _TunedFreq = string.Format("{0:F3}", Math.Round(rx.TunedFreq.FreqHz / 1e6, 3));
                        _lFreq.Content = _TunedFreq;
                        break;

                    case Cmd.NRSYSTEM:
                        // Only sub-command 2 updates the expander label; if the name lookup
                        // throws, the label shows "Unknown".
                        if (e.SubCommand == 2)
                        {
                            try
                            {
                                _lEnr.Content = WDevice.GetNrName(_TxRx.SelectedExpander);
                            }
                            catch (Exception ex)
                            {
                                Log.WriteStringToLog(ex, "OnDataChanged");
                                _lEnr.Content = "Unknown";
                            }

                     
                        }
                        break;

                    // Applies the same squelch mapping as StatusRefresh, but as soon as the event
                    // arrives. It does not update _SquelchIndex, so the next StatusRefresh still
                    // sees a changed index and computes the same values again.
                    case Cmd.SQUELCH:
                        try
                        {
                            if (_TxRx.SquelchIndex == 0)
                            {
                                barAf.SquelchValue = minbar;
                                barAf.ShowSquelchValue = false;
                            }
                            else
                            {
                                _Squelch_Level = _SquelchDict[_TxRx.SquelchIndex] * bar_range + minbar;

                                _Squelch_Level_red_down = _SquelchDict[_TxRx.SquelchIndex] * bar_range + minbar;
                                _Squelch_Level_red_up = (_SquelchDict[_TxRx.SquelchIndex] + _SquelchHyst) * bar_range + minbar;

                                _Squelch_Level_yellow_down = (_SquelchDict[_TxRx.SquelchIndex] + _SquelchGap) * bar_range + minbar;
                                _Squelch_Level_yellow_up = (_SquelchDict[_TxRx.SquelchIndex] + _SquelchGap + _SquelchHyst) * bar_range + minbar;

                                barAf.SquelchValue = _Squelch_Level;
                                barAf.ShowSquelchValue = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteStringToLog(ex, "OnDataChanged");
                        }
                        break;

                }

            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "OnDataChanged");
            }

        }

        /// <summary>
        /// Splits a 16-bit value into an integer part from the top 4 bits and a fraction from the
        /// low 12 bits: 0x3800 gives 3 + 2048/4096 = 3.5.
        /// </summary>
        private double ConvertFrom_4_12bit(ushort Val)
        {
            double r = Val & 0x0FFF;
            return (Val >> 12) + r*Div_Not_4_12;
        }

        public void SetName(string sName)
        {
            m_lTitle.Text = sName;
        }



        /// <summary>
        /// Places a dB value on a bar whose range is divided into Vals.Count equal steps at the
        /// breakpoints in Vals, and the search assumes they ascend. It finds the first breakpoint
        /// above the value, then interpolates linearly inside that step. Example: Vals -40, -20, 0,
        /// 10 on a 0 to 80 bar gives 20 per step; -10 stops at index 2 and yields 2*20 + (10/20)*20
        /// = 50. A value below the first breakpoint gives 0; a value at or above the last gives
        /// Maximum+1.
        /// </summary>
        void SetdBValueBar(bool isPeak, double valuedb, VMeterBar bar, List<double> Vals)
        {
            int index = 0;                          // la i identifica la posizione nella dBScala partendo dal primo verso l'ultimo
            double BarValue = 0;

            // With an empty list the step stays 0 and the search is skipped; index 0 then equals
            // Count, so the bar is set to Maximum+1.
            if (Vals.Count > 0)
                BarValue = (double)(bar.Maximum - bar.Minimum) / Vals.Count;


            for (index = 0; index < Vals.Count; index++)
            {
                if (Vals[index] > valuedb)
                    break;
            }


            // isPeak chooses ValuePeak instead of Value; the arithmetic is the same in both
            // branches.
            if (isPeak)
            {
                if (index < Vals.Count)
                {
                    if (index == 0)
                        bar.ValuePeak = 0;
                    else
                        bar.ValuePeak =       // distanza in valore dello scalino index 

                                 index * BarValue //  distanza dalla base fino allo scalino index  
                               + (valuedb - Vals[index - 1])  // mi sposto dalla base del valore checkTreshold
                               / (Vals[index] - Vals[index - 1])  // in beetween
                               * BarValue;

                }
                else
                    bar.ValuePeak = bar.Maximum + 1;
            }
            else /// aggiorna Value
            {
                if (index < Vals.Count)
                {
                    if (index == 0)
                        bar.Value = 0;
                    else
                        bar.Value =       // distanza in valore dello scalino index 

                                 index * BarValue //  distanza dalla base fino allo scalino index  
                               + (valuedb - Vals[index - 1])  // mi sposto dalla base del valore checkTreshold
                               / (Vals[index] - Vals[index - 1])  // in beetween
                               * BarValue;
                }
                else
                    bar.Value = bar.Maximum + 1;
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// The menu item's Tag must hold a number as text. Its checked state decides whether that
        /// amount is added to or taken from the current actual height. A Tag that is missing or not
        /// a string throws, is logged, and no ResizeEvent is raised.
        /// </summary>
        private void ForceResize_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var menuItem = (MenuItem)sender;

                if (menuItem.IsChecked)
                {
                    this.Height = this.ActualHeight + Double.Parse((string)menuItem.Tag);
                }
                else
                {
                    this.Height = this.ActualHeight - Double.Parse((string)menuItem.Tag);
                }

                if (ResizeEvent != null)
                    ResizeEvent(this, EventArgs.Empty);
            }
            catch(Exception ex)
            {
                Log.WriteStringToLog(ex, "ForceResize_Click");
            }

        }

        /// <summary>
        /// Shows a modal error box for a failed response. Unlike OnDataChanged it marshals with
        /// Invoke, so a calling background thread waits until the box is closed. A response code is
        /// described only when parsing succeeded; otherwise the parse error is described.
        /// </summary>
        public void On_ErrorResponse(object sender, ErrorMsgEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    On_ErrorResponse(sender, e);
                }));
                return;
            }

            string resp;

            if (e.ParseError == ParseError.NONE)
            {
                resp = NetMsg.GetResponseDescr(e.Code);
            }
            else
            {
                resp = NetMsg.GetParseErrorDescr(e.ParseError);
            }

            MessageBox.Show(resp, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        #endregion

        #region Private 

        /// <summary>
        /// Sets Monitored before AttachEvents, because only a monitored control gets the
        /// DataChanged subscription.
        /// </summary>
        void Child_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _monitored = true;

                AttachEvents();
                
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "Child_Loaded");
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Monitored stays true while the control still has a visual parent and becomes false once
        /// it is removed. The subscription is dropped either way and returns only through a later
        /// AttachEvents.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (VisualTreeHelper.GetParent(this) == null)
            {
                _monitored = false;
            }
            else
                _monitored = true;

            DetachEvents();
        }

        /// <summary>
        /// Fills the title, group and channel, frequency, expander name and squelch marker from the
        /// channel's current values, without waiting for any event. It needs _Device as well as
        /// _TxRx, because it casts the device's MainProcessor; any failure is logged and shown in a
        /// message box.
        /// </summary>
        void Initialize()
        {
            try
            {
                if (_TxRx != null)
                {
                    if (_TxRx.Name != null)
                    {
                        m_lTitle.Text = _TxRx.Name.ToString();
                    }
                    
                    TIProc proc = (TIProc)_Device.MainProcessor;

                    _TunedChannel = string.Format("CH: {0}\r\nGR: {1}", _TxRx.TunedChannel.Channel, _TxRx.TunedChannel.Group);
                    _lGrCh.Content = _TunedChannel;

                    _TunedFreq = string.Format("{0:F3}", Math.Round(_TxRx.TunedFreq.FreqHz / 1e6, 3));

                    _lFreq.Content = _TunedFreq;

                    try
                    {
                        _lEnr.Content = WDevice.GetNrName(_TxRx.SelectedExpander);
                    }
                    catch (Exception e)
                    {
                        Log.WriteStringToLog(e, "Initialize");

                        _lEnr.Content = "Unknown";
                    }



                    try
                    {
                        // The same squelch mapping and marker handling as in StatusRefresh.
                        if (_TxRx.SquelchIndex == 0)
                        {
                            barAf.SquelchValue = minbar;
                            barAf.ShowSquelchValue = false;
                        }
                        else
                        {
                            _Squelch_Level = _SquelchDict[_TxRx.SquelchIndex] * bar_range + minbar;

                            _Squelch_Level_red_down = _SquelchDict[_TxRx.SquelchIndex] * bar_range + minbar;
                            _Squelch_Level_red_up = (_SquelchDict[_TxRx.SquelchIndex] + _SquelchHyst) * bar_range + minbar;

                            _Squelch_Level_yellow_down = (_SquelchDict[_TxRx.SquelchIndex] + _SquelchGap) * bar_range + minbar;
                            _Squelch_Level_yellow_up = (_SquelchDict[_TxRx.SquelchIndex] + _SquelchGap + _SquelchHyst) * bar_range + minbar;

                            barAf.SquelchValue = _Squelch_Level;
                            barAf.ShowSquelchValue = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex, "Initialize");
                    }


                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "Initialize");
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Subscribes at most once: the handler is added only while monitored, with a channel set,
        /// and not already attached. Both branches call Initialize, so a call always refreshes the
        /// labels even when no subscription is made.
        /// </summary>
        public void AttachEvents()
        {
            if (Monitored && _TxRx != null && !_Attached)
            {
                _TxRx.DataChanged += new DataChangedEventHandler(OnDataChanged);
                Initialize();
                _Attached = true;
            }
            else
            {
                Initialize();
            }
        }

        /// <summary>
        /// Removing a new delegate instance works because delegates are equal when they wrap the
        /// same method on the same object.
        /// </summary>
        public void DetachEvents()
        {
            if (_TxRx != null && _Attached)
            {
                _TxRx.DataChanged -= new DataChangedEventHandler(OnDataChanged);
                _Attached = false;
            }
        }

        #endregion

        #region UnUsed

        private void m_vBar_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #endregion

        /// <summary>
        /// Warning and Alarm both show the alarm button. Normal hides it but keeps its layout
        /// space, and any other value leaves it unchanged.
        /// </summary>
        public void SetViewStatus(ViewStatus Status, bool ovr = false)
        {
            try
            {
                switch (Status)
                {
                    case ViewStatus.Normal:
                        _btnAlarm.Visibility = System.Windows.Visibility.Hidden;
                        break;
                    case ViewStatus.Warning:
                        _btnAlarm.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case ViewStatus.Alarm:
                        _btnAlarm.Visibility = System.Windows.Visibility.Visible;
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "SetViewStatus");
            }
        }

        /// <summary>
        /// Uses Collapsed rather than Hidden, so the image takes no layout space while it is not
        /// shown.
        /// </summary>
        public void SetModifyStatus(bool Show)
        {
            try
            {
                _modImg.Visibility = (Show == true ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "SetModifyStatus");
            }
        }

        /// <summary>
        /// Acts only on a change from hidden to visible. UpdateLayout runs first, so a ResizeEvent
        /// handler reads an actual size that is already current.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue && !(bool)e.OldValue)
            {
                this.UpdateLayout();
                if (ResizeEvent != null)
                    ResizeEvent(this, EventArgs.Empty);
            }
        }

        public void SetSelected(bool Selected)
        {
        }

        private void showDevDb_Click(object sender, RoutedEventArgs e)
        {
        }

        public bool Monitored { get { return _monitored; } set { _monitored = value; } }

        /// <summary>
        /// A new value redraws the selection border and pushes the flag to the device interface;
        /// assigning the current value does nothing.
        /// </summary>
        public bool Clicked
        {
            get
            {
                return _clicked;
            }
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
        /// Only a change calls SetStepSize, so assigning the current step does not rebuild the
        /// layout.
        /// </summary>
        public int StepSize
        {
            get
            {
                return _StepSize;
            }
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
            get
            {
                return _DefaultWidth;
            }
            set
            {
                _DefaultWidth = value;
            }
        }
        public double DefaultHeight
        {
            get
            {
                return _DefaultHeight;
            }
            set
            {
                _DefaultHeight = value;
            }
        }




        /// <summary>
        /// The setter also hands the element to both bars as their render reference.
        /// InternalRefresh uses barAf's reference to find where this control sits on the shared
        /// bitmap.
        /// </summary>
        public  UIElement RenderLayer
        {
            get
            {
                try
                {
                    return _RenderLayer;
                }
                catch (Exception e)
                {
                    Log.WriteStringToLog(e, "RenderLayer");
                    return null;
                }
            }
            set
            {
                try
                {
                    _RenderLayer = value;

                    barAf.RenderRef = _RenderLayer;
                    barDev.RenderRef = _RenderLayer;
                }
                catch (Exception e)
                {
                    Log.WriteStringToLog(e, "RenderLayer");
                    _RenderLayer = null;
                }
            }
        }

        /// <summary>
        /// Keeps the bitmap for later and redraws at once; with a null bitmap the redraw does
        /// nothing.
        /// </summary>
        public void Refresh(WriteableBitmap drawingContext)
        {
            bkgContext = drawingContext;
            InternalRefresh();
        }

        private  void InternalRefresh()
        {
            if (bkgContext != null)
            {
                // Translates this control's top-left corner into render-layer coordinates and
                // fills its actual size with Transparent before both bars draw into the same
                // bitmap. FillRectangle takes two corners (x1, y1, x2, y2), not a width and
                // height.
                Point point = this.TranslatePoint(new Point(0, 0), barAf.RenderRef);
                bkgContext.FillRectangle((int)(point.X), (int)(point.Y), (int)(point.X + this.ActualWidth), (int)(point.Y + this.ActualHeight), Colors.Transparent);

                barAf.Refresh(bkgContext);
                barDev.Refresh(bkgContext);
            }
        }

        /// <summary>
        /// Resizes RootGrid and scales every child's canvas position and size by the same X and Y
        /// ratios; for example, going from 118 to 148 wide scales each left offset and width by
        /// about 1.254. It returns early when RootGrid's width is 0, avoiding a ratio against zero.
        /// A child with no Canvas.Left or Canvas.Top (NaN) keeps that coordinate unset.
        /// </summary>
        private void RecalcCanvas(double newWidth, double newHeight)
        {
            try
            {
                if (RootGrid.Width == 0)
                    return;

                double ratioX = newWidth / RootGrid.Width;
                double ratioY = newHeight / RootGrid.Height;

                RootGrid.Width = newWidth;
                RootGrid.Height = newHeight;

                for (int i = 0; i < RootGrid.Children.Count; i++)
                {
                    // Each child is cast to FrameworkElement; a child of any other type throws,
                    // and the exception is logged.
                    FrameworkElement currControl = (FrameworkElement)RootGrid.Children[i];

                    double oldPosX = Canvas.GetLeft(currControl);
                    double oldPosY = Canvas.GetTop(currControl);

                    if (!double.IsNaN(oldPosX))
                    {
                        Canvas.SetLeft(currControl, oldPosX * ratioX);
                    }
                    if (!double.IsNaN(oldPosY))
                    {
                        Canvas.SetTop(currControl, oldPosY * ratioY);
                    }

                    if (!double.IsNaN(currControl.ActualWidth))
                    {
                        currControl.Width = currControl.Width * ratioX;
                    }
                    if (!double.IsNaN(currControl.ActualHeight))
                    {
                        currControl.Height = currControl.Height * ratioY;
                    }
                }

                // After the children, the background image and the control itself take the new
                // size.
                bkgImg.Width = newWidth;
                bkgImg.Height = newHeight;
                this.Width = newWidth;
                this.Height = newHeight;
            }
            catch(Exception e)
            {
                Log.WriteStringToLog(e, "RecalcCanvas");
            }
        }

        /// <summary>
        /// Marshals to the UI thread synchronously. A thickness of 2 shows the border and 0 hides
        /// it. The channel number is 1 when this channel is the device's receiver A and 2
        /// otherwise, so the flag goes to a property named Ch1_Clicked or Ch2_Clicked, found by
        /// name on the device interface; if that property does not exist, nothing is written.
        /// </summary>
        private void ShowClickedRect()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ShowClickedRect();
                }));
                return;
            }

            try
            {
                _rectClicked.StrokeThickness = (_clicked == true ? 2 : 0);

                if (_DeviceInterface != null)
                {
                    TIProc proc = (TIProc)_Device.MainProcessor;

                    int chIndex = 0;
                    if (_Device.GetReceiver(TIProc.RX.RxA) != _TxRx)
                        chIndex++;

                    PropertyDescriptor propClieckedRect = TypeDescriptor.GetProperties(_DeviceInterface)[string.Format("Ch{0}_Clicked", chIndex + 1)];
                    if (propClieckedRect != null)
                        propClieckedRect.SetValue(_DeviceInterface, _clicked);
                }
            }
            catch (Exception e)
            {
                Log.WriteStringToLog(e, "ShowClickedRect");
            }
        }

        private void SetStepSize()
        {
            try
            {
                // With the default 118 by 191, legacy_scale_x is (int)(133/30)/4 = 4/4 = 1 and
                // legacy_scale_y is (int)(215/48)/4 = 4/4 = 1. Each step above 4 therefore adds 30
                // in width and 48 in height: step 5 is 148 by 239 and step 6 is 178 by 287. The
                // locals ActualWidth and ActualHeight hide the control's properties of the same
                // name.
                int legacy_scale_x = (int)((_DefaultWidth + 15) / 30) / 4;
                int legacy_scale_y = (int)((_DefaultHeight + 24) / 48) / 4;

                double ActualWidth = _DefaultWidth + (_StepSize - 4) * legacy_scale_x * 30;
                double ActualHeight = _DefaultHeight + (_StepSize - 4) * legacy_scale_y * 48;

                // Steps 5 and 6 have their own fonts and background resource. Every other value,
                // step 4 included, uses the default fonts and background, while its size still
                // follows the formula above.
                switch (_StepSize)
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

                        RecalcCanvas(ActualWidth, ActualHeight);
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

                        RecalcCanvas(ActualWidth, ActualHeight);
                        break;

                    default:
                        m_lTitle.FontSize = 12;
                        _lFreq.FontSize = 14;
                        _lGrCh.FontSize =7;
                        _lEnr.FontSize = 7;
                        _lBatt.FontSize = 11;
                        _lIDDev.FontSize = 9;
                        _btnAlarm.FontSize = 9;
                        battery.FontSize = 8;


                        bkgImg.Source = (ImageSource)this.Resources["bckDef"];
                        RecalcCanvas(ActualWidth, ActualHeight);
                        break;

                }
            }
            catch(Exception e)
            {
                Log.WriteStringToLog(e, "SetStepSize");
            }
        }

        /// <summary>
        /// Picks the step size for a proposed size and returns true only when StepSize actually
        /// changed, which also rebuilds the layout through the StepSize setter. The proposal counts
        /// as growing when either dimension exceeds the current actual size; growing needs both
        /// dimensions above a threshold, and shrinking needs both below one.
        /// </summary>
        public bool SizeProposed(double newwidth, double newheight)
        {
            double changeWidth =  _DefaultWidth * 1.5;                  // A partire da questa dimensione il control incrementa lo step.
            double changeHeight = _DefaultHeight * 1.5;                 // A partire da questa dimensione il control incrementa lo step.
            // The OR rejects a proposal that matches either previous dimension alone, and the
            // stored previous size is then left unchanged.
            if (newwidth == _precProposedWidth || newheight == _precProposedHeight)
                return false;

            bool isLarger = false;

            _precProposedWidth = newwidth;
            _precProposedHeight = newheight;

            if (newwidth > this.ActualWidth || newheight > this.ActualHeight)
            {
                isLarger = true;
            }

            if(isLarger == false)
            {
                changeWidth = _DefaultWidth;                  // A partire da questa dimensione il control incrementa lo step.
                changeHeight = _DefaultHeight;                 // A partire da questa dimensione il control incrementa lo step.

                // Shrinking example with defaults 118 by 191: from step 6, a proposal of 130 by
                // 200 is not below 118 by 191 but is below 147.5 by 238.75, so step 5 is chosen.
                if (newwidth < changeWidth && newheight < changeHeight)
                {
                    if(StepSize != 4)
                    {
                        Trace.WriteLine(isLarger.ToString() + " " + StepSize.ToString() +  " " + newwidth.ToString() + " " + newheight.ToString());
                        StepSize = 4;
                        return true;
                    }
                }
                else
                {
                    changeWidth = _DefaultWidth * 1.25;                  // A partire da questa dimensione il control incrementa lo step.
                    changeHeight = _DefaultHeight * 1.25;                 // A partire da questa dimensione il control incrementa lo step.
                    if (newwidth < changeWidth && newheight < changeHeight)
                    {
                        if (StepSize != 5)
                        {
                            StepSize = 5;
                            Trace.WriteLine(isLarger.ToString() + " " + StepSize.ToString() + " " + newwidth.ToString() + " " + newheight.ToString());
                            return true;
                        }
                    }
                    else
                    {
                        changeWidth = _DefaultWidth * 1.5;                  // A partire da questa dimensione il control incrementa lo step.
                        changeHeight = _DefaultHeight * 1.5;                 // A partire da questa dimensione il control incrementa lo step.
                        if (newwidth < changeWidth && newheight < changeHeight)
                        {
                            if (StepSize != 6)
                            {
                                StepSize = 6;
                                Trace.WriteLine(isLarger.ToString() + " " + StepSize.ToString() + " " + newwidth.ToString() + " " + newheight.ToString());
                                return true;
                            }
                        }
                    }
                }
            }
            else
            {

                // Growing example with defaults 118 by 191: 200 by 300 passes the 1.5x threshold
                // (177 by 286.5) and selects 6; 160 by 250 fails 1.5x but passes 1.25x (147.5 by
                // 238.75) and selects 5.
                if (newwidth > changeWidth && newheight > changeHeight)
                {
                    if (StepSize != 6)
                    {
                        Trace.WriteLine(isLarger.ToString() + " " + StepSize.ToString() + " " + newwidth.ToString() + " " + newheight.ToString());
                        StepSize = 6;
                        return true;
                    }
                }
                else
                {
                    changeWidth = _DefaultWidth * 1.25;                  // A partire da questa dimensione il control incrementa lo step.
                    changeHeight = _DefaultHeight * 1.25;                 // A partire da questa dimensione il control incrementa lo step.
                    if (newwidth > changeWidth && newheight > changeHeight)
                    {
                        if (StepSize != 5)
                        {
                            Trace.WriteLine(isLarger.ToString() + " " + StepSize.ToString() + " " + newwidth.ToString() + " " + newheight.ToString());
                            StepSize = 5;
                            return true;
                        }
                    }
                    else
                    {
                        changeWidth = _DefaultWidth;                  // A partire da questa dimensione il control incrementa lo step.
                        changeHeight = _DefaultHeight;                 // A partire da questa dimensione il control incrementa lo step.
                        if (newwidth > changeWidth && newheight > changeHeight)
                        {
                            if (StepSize != 4)
                            {
                                Trace.WriteLine(isLarger.ToString() + " " + StepSize.ToString() + " " + newwidth.ToString() + " " + newheight.ToString());
                                StepSize = 4;
                                return true;
                            }
                        }
                    }

                }
            }

            return false;
        }

        /// <summary>
        /// The device interface must be a ConnListCtrl, and a click clears its Alarm flag. Any
        /// other type throws on the cast and is logged.
        /// </summary>
        private void BtnAlarm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_DeviceInterface != null)
                {
                    ConnListCtrl dev = (ConnListCtrl)_DeviceInterface;
                    dev.Alarm = false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "BtnAlarm_Click");
            }
        }

        /// <summary>
        /// Opens the context menu supplied by the ConnListCtrl, placed on this control instead of
        /// RootGrid's own ContextMenu.
        /// </summary>
        private void RootGrid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (_DeviceInterface != null)
                {
                    ConnListCtrl dev = (ConnListCtrl)_DeviceInterface;

                    var contextMenu = dev.GetContextMenu();
                    contextMenu.PlacementTarget = this;
                    contextMenu.IsOpen = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "RootGrid_PreviewMouseRightButtonUp");
            }
        }

        #region IChannelInterface
        /// <summary>
        /// Write-only; the value is passed to the battery element when one is present.
        /// </summary>
        public bool ShowBatteryPercentage
        {
            set
            {
                if (_batteryBar != null)
                    _batteryBar.ShowPercentage = value;
            }
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// The event subscription is dropped only when called through Dispose; the auto-run timer
        /// is stopped and released on either path. disposedValue makes any later call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    DetachEvents();
                }

                if (_tmrAutoRunning != null)
                {
                    _tmrAutoRunning.Stop();
                    _tmrAutoRunning = null;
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
    }
}
