using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SeldeVo;
using static Norberio.Protocol.Msg;

namespace Wpf_SelvaVio.Plugin
{
    /// <summary>
    /// Base of the live tiles of a device channel, shown on the show canvas when the channel is
    /// selected in its ConnListCtrl row. The tile draws its bars into a bitmap shared by all tiles
    /// (RenderLayer / Refresh) and grows in steps 4 (default size), 5 and 6.
    /// </summary>
    public class LiveMonitorCtrl : UserControl, IChannelInterface
    {
        private const int DEFAULT_STEP_SIZE = 4;
        private const int BLINK_PERIOD_MS = 500;

        protected WDevice _device;
        protected object _deviceInterface;
        protected object _ch;
        protected bool _clicked;
        protected double _defaultWidth;
        protected double _defaultHeight;
        protected UIElement _renderLayer;
        protected WriteableBitmap bkgContext;
        protected dynamic _batteryBar;
        /// <summary>
        /// Subscriptions the tile makes for its whole life.
        /// </summary>
        protected CompositeDisposable _disposable = new CompositeDisposable();

        private bool _monitored;
        private int _stepSize = DEFAULT_STEP_SIZE;
        private double _proposedWidth;
        private double _proposedHeight;
        private readonly DispatcherTimer _timerBlink;

        public event System.EventHandler ResizeEvent;
        /// <summary>
        /// Raised when the tile is shown or taken off the canvas, so the row can follow.
        /// </summary>
        public event System.EventHandler MonitorChanged;

        public LiveMonitorCtrl(WDevice device, object deviceInterface, int index)
        {
            _device = device;
            _deviceInterface = deviceInterface;
            Index = index;

            _timerBlink = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(BLINK_PERIOD_MS) };
            _timerBlink.Tick += OnTimerBlink_Tick;

            Loaded += OnLiveMonitorCtrl_Loaded;
            Unloaded += OnLiveMonitorCtrl_Unloaded;
            IsVisibleChanged += OnLiveMonitorCtrl_IsVisibleChanged;
        }

        #region Properties

        public int Index { get; private set; }

        public WDevice Device { get { return _device; } }

        public Channel Channel { get { return _ch as Channel; } }

        /// <summary>
        /// The row (ConnListCtrl) the tile belongs to.
        /// </summary>
        public Devices.IDeviceControl DeviceController { get { return _deviceInterface as Devices.IDeviceControl; } }

        /// <summary>
        /// Toggled every half second while the tile is loaded; tiles blink values with it.
        /// </summary>
        protected bool BlinkSlowOn { get; private set; }

        public bool Monitored
        {
            get { return _monitored; }
            set
            {
                if (_monitored != value)
                {
                    _monitored = value;
                    MonitorChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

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
        /// Layout and fonts are reapplied only when the value changes.
        /// </summary>
        public int StepSize
        {
            get { return _stepSize; }
            set
            {
                if (_stepSize != value)
                {
                    _stepSize = value;
                    SetStepSize();
                }
            }
        }

        public double DefaultWidth
        {
            get { return _defaultWidth; }
            set { _defaultWidth = value; }
        }

        public double DefaultHeight
        {
            get { return _defaultHeight; }
            set { _defaultHeight = value; }
        }

        public UIElement RenderLayer
        {
            get { return _renderLayer; }
            set
            {
                _renderLayer = value;
                OnRenderLayerSet();
            }
        }

        public bool ShowBatteryPercentage
        {
            set
            {
                if (_batteryBar != null)
                    _batteryBar.ShowPercentage = value;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Binds the tile to the channel it shows: the channel's events are attached again and the
        /// tile is filled with its current values.
        /// </summary>
        public void Init(WDevice device, object channel)
        {
            DetachEvents();
            _device = device;
            _ch = channel;
            AttachEvents();
            _Init();
            Initialize();
        }

        public void Refresh(WriteableBitmap drawingContext)
        {
            bkgContext = drawingContext;
            InternalRefresh();
        }

        public virtual void StatusRefresh()
        {
        }

        /// <summary>
        /// Picks the step for a size the user drags the tile to: enlarging takes the largest step
        /// whose size (1, 1.25, 1.5 times the default) both dimensions exceed, shrinking the
        /// smallest step both fall below. Returns true when the step changed.
        /// </summary>
        public bool SizeProposed(double newWidth, double newHeight)
        {
            if (newWidth == _proposedWidth || newHeight == _proposedHeight)
                return false;
            bool enlarging = newWidth > ActualWidth || newHeight > ActualHeight;
            _proposedWidth = newWidth;
            _proposedHeight = newHeight;

            int step = StepSize;
            if (enlarging)
            {
                if (newWidth > _defaultWidth * 1.5 && newHeight > _defaultHeight * 1.5)
                    step = 6;
                else if (newWidth > _defaultWidth * 1.25 && newHeight > _defaultHeight * 1.25)
                    step = 5;
            }
            else
            {
                if (newWidth < _defaultWidth && newHeight < _defaultHeight)
                    step = 4;
                else if (newWidth < _defaultWidth * 1.25 && newHeight < _defaultHeight * 1.25)
                    step = 5;
                else if (newWidth < _defaultWidth * 1.5 && newHeight < _defaultHeight * 1.5)
                    step = 6;
            }

            if (step == StepSize)
                return false;
            StepSize = step;
            return true;
        }

        /// <summary>
        /// Alarm button of a tile: hidden in Normal, yellow in Warning (a red Alarm is kept unless
        /// ovr), red in Alarm.
        /// </summary>
        public static void SetAlarmStatus(Button btnAlarm, ViewStatus status, bool ovr)
        {
            switch (status)
            {
                case ViewStatus.Normal:
                    btnAlarm.Visibility = Visibility.Collapsed;
                    break;
                case ViewStatus.Warning:
                    if (btnAlarm.Visibility == Visibility.Collapsed || ovr)
                    {
                        btnAlarm.Visibility = Visibility.Visible;
                        btnAlarm.Background = Brushes.Yellow;
                    }
                    break;
                case ViewStatus.Alarm:
                    btnAlarm.Visibility = Visibility.Visible;
                    btnAlarm.Background = Brushes.Red;
                    break;
            }
        }

        public static string FormatGrCh(int group, int channel, int syncGroup, int freeGroup = -1)
        {
            return Formatter.GrCh(group, channel, syncGroup, freeGroup);
        }

        public static string FormatFreq(int freqHz)
        {
            return Formatter.FreqMHz(freqHz, true, 3);
        }

        #endregion

        #region Overridables

        /// <summary>
        /// Attaches the shown channel's data events; tiles that show more override it.
        /// </summary>
        protected virtual void AttachEvents()
        {
            if (Channel != null)
                Channel.DataChanged += OnChannelDataChanged;
        }

        protected virtual void DetachEvents()
        {
            if (Channel != null)
                Channel.DataChanged -= OnChannelDataChanged;
        }

        protected virtual void Initialize()
        {
        }

        protected virtual void InternalRefresh()
        {
        }

        protected virtual void OnChannelDataChanged(object sender, DataChangedEventArgs e)
        {
        }

        protected virtual void OnPeriodicActivities()
        {
        }

        protected virtual void OnRenderLayerSet()
        {
        }

        protected virtual void RecalcCanvas(double newWidth, double newHeight, bool updateChildren = true)
        {
        }

        protected virtual void SetStepSize(bool updateChildren = true)
        {
        }

        protected virtual void ShowClickedRect()
        {
        }

        protected virtual void _Init()
        {
        }

        protected virtual void _Loaded()
        {
        }

        #endregion

        #region Helpers for the tiles

        /// <summary>
        /// Shows the tile's id: "prefix id suffix" for a channel id, the unit's serial when id is
        /// negative.
        /// </summary>
        protected void InitDeviceId(Label label, string prefix = "", int id = -1, string suffix = "")
        {
            string text = id < 0 ? Formatter.Serial(_device) : id.ToString();
            label.Content = (prefix + " " + text + " " + suffix).Trim();
        }

        /// <summary>
        /// Scales the canvas of a tile and every child on it (position and size) to the new size;
        /// the factors are new to current size, so going back to a step restores its layout.
        /// </summary>
        protected void _RecalcCanvas(FrameworkElement root, Image background, double newWidth, double newHeight)
        {
            if (root.Width == 0 || root.Height == 0 || double.IsNaN(root.Width) || double.IsNaN(root.Height))
                return;
            double widthFactor = newWidth / root.Width;
            double heightFactor = newHeight / root.Height;

            Panel panel = root as Panel;
            if (panel != null)
            {
                foreach (UIElement child in panel.Children)
                {
                    FrameworkElement element = child as FrameworkElement;
                    if (element == null || element == background)
                        continue;
                    double left = Canvas.GetLeft(element);
                    double top = Canvas.GetTop(element);
                    if (!double.IsNaN(left))
                        Canvas.SetLeft(element, left * widthFactor);
                    if (!double.IsNaN(top))
                        Canvas.SetTop(element, top * heightFactor);
                    if (!double.IsNaN(element.Width))
                        element.Width *= widthFactor;
                    if (!double.IsNaN(element.Height))
                        element.Height *= heightFactor;
                }
            }

            root.Width = newWidth;
            root.Height = newHeight;
            if (background != null)
            {
                background.Width = newWidth;
                background.Height = newHeight;
            }
            Width = newWidth;
            Height = newHeight;
        }

        #endregion

        #region Events

        private void OnLiveMonitorCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_defaultWidth == 0)
                _defaultWidth = double.IsNaN(Width) ? ActualWidth : Width;
            if (_defaultHeight == 0)
                _defaultHeight = double.IsNaN(Height) ? ActualHeight : Height;
            _timerBlink.Start();
            _Loaded();
        }

        private void OnLiveMonitorCtrl_Unloaded(object sender, RoutedEventArgs e)
        {
            _timerBlink.Stop();
        }

        /// <summary>
        /// On the hidden-to-visible edge the layout is updated first, so ResizeEvent handlers read
        /// the current ActualWidth and ActualHeight.
        /// </summary>
        private void OnLiveMonitorCtrl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue && !(bool)e.OldValue)
            {
                UpdateLayout();
                ResizeEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        private void OnTimerBlink_Tick(object sender, EventArgs e)
        {
            BlinkSlowOn = !BlinkSlowOn;
            try
            {
                OnPeriodicActivities();
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "OnPeriodicActivities");
            }
        }

        #endregion
    }
}
