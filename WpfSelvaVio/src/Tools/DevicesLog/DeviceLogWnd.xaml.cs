/*
 * Lists the connected devices that support status logging, lets the user filter, solo, hide and
 * select their channels, and runs the shared DeviceStatusLogger into a CSV file the user picks.
 * The constructor binds the routed commands, preselects a stop time and creates a one-second
 * timer, and the list is built once the window has loaded. CreateDevicesList rebuilds the row view
 * models and hooks both their ChannelParamChanged event and each channel's tuning event; tuning
 * changes then refresh the row's name, group/channel and frequency columns on the UI thread. Start
 * and Stop switch the logger and IsRunning, which drives the timer and button image, and each
 * timer tick compares elapsed seconds with the chosen stop time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.ComponentModel;
using SeldeVo;
using System.Windows.Controls;
using System.Windows.Threading;
using Wpf_SelvaVio.Plugin;
using Microsoft.Win32;
using System.Windows.Input;
using Wpf_SelvaVio.Helper;

namespace Wpf_SelvaVio.Tools.DevicesLog
{
    /// <summary>
    /// Interaction logic for DeviceLogWnd.xaml
    /// </summary>
    public partial class DeviceLogWnd : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Bound to lvwDevices once in the constructor and later cleared and refilled in place, so
        /// the list view keeps the same source.
        /// </summary>
        readonly ObservableCollection<DeviceLoggerViewModel> _devices;

        /// <summary>
        /// Backing field for IsRunning; the command handlers read it directly.
        /// </summary>
        bool _isRunning;


        /// <summary>
        /// The setter acts only on a real change: starting resets the display to 00:00:00 and
        /// starts the timer, stopping only halts the timer so the last elapsed time stays shown. It
        /// needs _execTimer, which the constructor creates before anything can set this.
        /// </summary>
        public bool IsRunning
        {
            get => _isRunning;

            set
            {
                if (_isRunning != value)
                {
                    _isRunning = value;

                    if (_isRunning)
                    {
                        _execTimer.Start();
                        btnStart.Content = this.Resources["StopImage"];
                        txtExecTime.Text = String.Format("{0:D2}:{1:D2}:{2:D2}", 0, 0, 0);
                    }
                    else
                    {
                        _execTimer.Stop();
                        btnStart.Content = this.Resources["PlayImage"];
                    }

                    // IsStopped is derived from IsRunning, so both names are raised for bindings.
                    OnPropertyChanged(nameof(IsRunning));
                    OnPropertyChanged(nameof(IsStopped));
                }
            }
        }

        public bool IsStopped => !IsRunning;

        /// <summary>
        /// Null means no filter, so every status logger device is listed; otherwise only devices
        /// whose DeviceModel is in this list.
        /// </summary>
        List<WDevice.Device> _filteredDevices;
        DispatcherTimer _execTimer;
        TimeSpan _execTime;
        int _stopTime;
        /// <summary>
        /// InitializeComponent must run first because the following steps touch cmbStopTime,
        /// setTimeCustom and the command bindings.
        /// </summary>
        public DeviceLogWnd()
        {
            InitializeComponent();
            BindApplicationCommands();
            InitilizeStopTime();
            InitializeTimers();

            _devices = new ObservableCollection<DeviceLoggerViewModel>();
            lvwDevices.ItemsSource = _devices;
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CreateDevicesList();
        }

        void Window_Closed(object sender, EventArgs e)
        {
            // Stops the shared logger whenever the window closes, whether or not logging was
            // started here.
            DeviceStatusLogger.Instance.Stop();
        }

        /// <summary>
        /// Default is a fixed 3600 seconds; combo items carry minutes in their Tag, so the item
        /// tagged 60 matches (60 * 60 = 3600) and is selected. With no match, index 1 is chosen;
        /// the last item is only used for a non-positive time.
        /// </summary>
        void InitilizeStopTime()
        {
            int timeInSeconds = 3600;
            setTimeCustom.Time = TimeSpan.FromSeconds(timeInSeconds);
            if (timeInSeconds > 0)
            {
                foreach (ComboBoxItem item in cmbStopTime.Items)
                {
                    if ((Convert.ToInt32(item.Tag) * 60) == timeInSeconds)
                    {
                        item.IsSelected = true;
                        return;
                    }
                }
                cmbStopTime.SelectedIndex = 1;
            }
            else cmbStopTime.SelectedIndex = cmbStopTime.Items.Count - 1;
        }

        void CreateDevicesList()
        {
            var devices = PluginMgr.GetConnectedDevices();
            // Handlers are removed from the current rows before clearing, so channels of dropped
            // rows no longer call back into this window.
            DetachDeviceEvents();
            _devices.Clear();

            foreach (WDevice device in devices)
            {
                if (device is IStatusLoggerDevice)
                {
                    DeviceLoggerViewModel dlvm = new DeviceLoggerViewModel(device);
                    dlvm.ChannelParamChanged += OnConfigParamChanged;
                    // The view model is built and hooked for every status logger device, but only
                    // those passing the filter are added to the list.
                    if (_filteredDevices == null || _filteredDevices.Contains(device.DeviceModel))
                        _devices.Add(dlvm);
                }
            }
            // Hooked after refilling, so only the channels of listed rows are attached.
            AttachDeviceEvents();
        }

        void AttachDeviceEvents()
        {
            foreach (DeviceLoggerViewModel dlvm in _devices)
            {
                foreach (IStatusLoggerChannel channel in dlvm.Channels)
                {
                    ((ITunableChannel)channel).TunedChannelParameterChanged += OnTunedChannelParameterChanged;
                }
            }
        }
        void DetachDeviceEvents()
        {
            foreach (DeviceLoggerViewModel dlvm in _devices)
            {
                foreach (IStatusLoggerChannel channel in dlvm.Channels)
                {
                    ((ITunableChannel)channel).TunedChannelParameterChanged -= OnTunedChannelParameterChanged;
                }
            }
        }


        /// <summary>
        /// Only DeviceModel changes are handled: Solo hides every other row, RevertSolo shows all
        /// rows, Hide hides only the sending row; other parameter types and change types are
        /// ignored.
        /// </summary>
        void OnConfigParamChanged(object sender, ChannelParamEventArgs e)
        {
            DeviceLoggerViewModel wtd = sender as DeviceLoggerViewModel;
            if (wtd != null)
            {
                switch (e.ParamType)
                {
                    case ConfigParamType.DeviceModel:
                        switch (e.ParamChangedType)
                        {
                            default:
                                break;
                            case ParamChangedType.Solo:
                                ShowSoloDevice(wtd);
                                break;

                            case ParamChangedType.RevertSolo:
                                ShowAllDevices();
                                break;

                            case ParamChangedType.Hide:
                                wtd.Visible = false;
                                break;
                        }
                        break;

                    default:
                        break;
                }
            }
        }

        void OnTunedChannelParameterChanged(object sender, EventArgs e)
        {
            if (this.Dispatcher.CheckAccess() == false)
            {
                // Tuning events may arrive off the UI thread; Invoke re-enters this method
                // synchronously on the dispatcher before the UI is touched.
                this.Dispatcher.Invoke(() => { OnTunedChannelParameterChanged(sender, e); });
            }
            else
            {
                foreach (DeviceLoggerViewModel dlvm in _devices)
                {
                    // i is the channel's position within its device, which addresses the
                    // per-channel slots of the ChName, ChTuned and ChFreq columns; e.g. the third
                    // channel of a device updates slot 2.
                    int i = 0;
                    foreach (IStatusLoggerChannel channel in dlvm.Channels)
                    {
                        if (channel == sender)
                        {
                            dlvm.ChName.SetName(i, ((INamedChannel)channel).Name.Value);
                            dlvm.ChTuned.SetGrCh(i, ((ITunableChannel)channel).TunedChannel.Group, ((ITunableChannel)channel).TunedChannel.Channel);
                            dlvm.ChFreq.SetFreq(i, ((ITunableChannel)channel).TunedChannel.FreqHz);
                            return;
                        }
                        i++;
                    }
                }
            }
        }
        void Start()
        {
            // Does nothing if the logger is already running or the dialog is cancelled.
            if (!DeviceStatusLogger.Instance.IsRunning)
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "Devices status log (*.csv)|*.csv"
                };

                if (saveFileDialog.ShowDialog((Window)this).Value)
                {
                    try
                    {
                        // The logger is started before IsRunning is set, so if Start throws the
                        // window stays stopped and only the error message appears.
                        DeviceStatusLogger.Instance.Start(saveFileDialog.FileName);
                        IsRunning = true;

                        //Start exec time counter
                        _execTime = new TimeSpan(0);
                        // Read after the timer starts; this is fine because the first tick comes a
                        // second later on the same dispatcher thread.
                        _stopTime = GetStopTime();
                    }
                    catch (Exception ex)
                    {
                        MyMessageBox.Show(ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        void Stop()
        {
            // Checks the logger's own state rather than _isRunning before stopping it and the
            // timer.
            if (DeviceStatusLogger.Instance.IsRunning)
            {
                DeviceStatusLogger.Instance.Stop();
                IsRunning = false;
            }
        }

        /// <summary>
        /// Static commands so the XAML can refer to them; each is bound to its handlers in
        /// BindApplicationCommands.
        /// </summary>
        public static RoutedCommand FilterDevices = new RoutedCommand();
        public static RoutedCommand StartStop = new RoutedCommand();
        public static RoutedCommand SelectDeviceAll = new RoutedCommand();
        public static RoutedCommand DeselectDeviceAll = new RoutedCommand();
        public static RoutedCommand ShowAll = new RoutedCommand();
        void BindApplicationCommands()
        {
            this.CommandBindings.Add(new CommandBinding(FilterDevices, FilterDevices_Executed, FilterDevicesp_Enabled));
            this.CommandBindings.Add(new CommandBinding(StartStop, StartStop_Executed, StartStop_Enabled));
            this.CommandBindings.Add(new CommandBinding(SelectDeviceAll, SelectDeviceAll_Executed, SelectDeviceAll_Enabled));
            this.CommandBindings.Add(new CommandBinding(DeselectDeviceAll, DeselectDeviceAll_Executed, DeselectDeviceAll_Enabled));
            this.CommandBindings.Add(new CommandBinding(ShowAll, ShowAll_Executed, ShowAll_Enabled));
        }
        void FilterDevices_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DeviceSearchWnd devSearch = new DeviceSearchWnd
            {
                AllowedDevices = PluginMgr.GetStatusLoggerDevices(),
                Owner = this,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            if (devSearch.ShowDialog().Value)
            {
                // A confirmed search replaces the filter and rebuilds the list, reattaching all
                // channel events.
                _filteredDevices = devSearch.SelectedDevices;
                CreateDevicesList();
            }
        }

        void FilterDevicesp_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Filtering, which rebuilds the list, is only offered while stopped.
            e.CanExecute = !_isRunning;
        }

        void StartStop_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (_isRunning)
                Stop();
            else
                Start();
        }
        /// <summary>
        /// While running, stopping is always allowed; while stopped, starting needs at least one
        /// selected channel on a visible row, so selections on hidden rows do not count.
        /// </summary>
        void StartStop_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (_isRunning)
            {
                e.CanExecute = true;
                return;
            }
            foreach (DeviceLoggerViewModel dlvm in _devices)
            {
                if (dlvm.Visible)
                {
                    int i = 0;
                    foreach (var channel in dlvm.Channels)
                    {
                        if (dlvm.ChName.GetIsSelected(i))
                        {
                            e.CanExecute = true;
                            return;
                        }
                        i++;
                    }
                }
            }
            e.CanExecute = false;
        }

        void InitializeTimers()
        {
            this._execTimer = new DispatcherTimer();
            this._execTimer.Interval = TimeSpan.FromSeconds(1);
            this._execTimer.Tick += new EventHandler(OnExecTimer_Tick);
        }

        void OnExecTimer_Tick(object sender, EventArgs e)
        {
            // Only the Hours, Minutes and Seconds parts are shown, so whole days of elapsed time
            // are not displayed.
            _execTime += TimeSpan.FromSeconds(1);
            txtExecTime.Text = String.Format("{0:D2}:{1:D2}:{2:D2}", _execTime.Hours, _execTime.Minutes, _execTime.Seconds);
            // Stops on exact equality; with a 3600-second stop time the 3600th tick calls Stop. A
            // stop time of 0 never matches, since the first tick already gives 1.
            if ((int)_execTime.TotalSeconds == _stopTime)
                Stop();
        }

        /// <summary>
        /// A positive Tag means minutes (e.g. 5 gives 300 seconds); a Tag of 0 or less takes the
        /// custom time picker's value; with nothing selected the default is 120 seconds.
        /// </summary>
        int GetStopTime()
        {
            if (cmbStopTime.SelectedItem != null)
            {
                int minutes = Convert.ToInt32(((ComboBoxItem)cmbStopTime.SelectedItem).Tag);
                if (minutes > 0)
                    return minutes * 60;
                return (int)setTimeCustom.Time.TotalSeconds;
            }
            return 2 * 60;
        }

        void SelectDeviceAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SelectAllDevices(true);
        }

        void SelectDeviceAll_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelDeselEnable();
        }

        void DeselectDeviceAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SelectAllDevices(false);
        }

        void DeselectDeviceAll_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelDeselEnable();
        }

        /// <summary>
        /// Touches visible rows only; selecting skips channels whose name slot is disabled, while
        /// deselecting clears every channel.
        /// </summary>
        void SelectAllDevices(bool selected)
        {
            foreach (DeviceLoggerViewModel dlvm in _devices)
            {
                if (dlvm.Visible)
                {
                    for (int i = 0; i < dlvm.Channels.Count; i++)
                    {
                        if (!selected || dlvm.ChName.GetIsEnabled(i))
                            dlvm.ChName.SetIsSelected(i, selected);
                    }
                }
            }
        }

        bool SelDeselEnable()
        {

            return true;
        }

        public void ShowAllDevices()
        {
            foreach (DeviceLoggerViewModel dlvm in _devices)
                dlvm.Visible = true;
        }

        void ShowAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowAllDevices();
        }

        /// <summary>
        /// Enabled only while at least one row is hidden.
        /// </summary>
        void ShowAll_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            foreach (DeviceLoggerViewModel dlvm in _devices)
            {
                if (!dlvm.Visible)
                {
                    e.CanExecute = true;
                    return;
                }
            }
            e.CanExecute = false;
        }

        /// <summary>
        /// Hides every row except the given one; the given row's visibility is left as it is.
        /// </summary>
        private void ShowSoloDevice(DeviceLoggerViewModel wtd)
        {
            foreach (DeviceLoggerViewModel dlvm in _devices)
                if (dlvm != wtd)
                    dlvm.Visible = false;
        }


        void LvwDevices_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The wheel is forwarded to the nearest enclosing ScrollViewer; subtracting Delta
            // makes an upward turn (positive delta) scroll up. The event is marked handled even
            // when no ScrollViewer is found.
            var scrollViewer = Helper.UI.TryFindParent<ScrollViewer>(lvwDevices);
            if (scrollViewer != null)
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion


    }

    /// <summary>
    /// Index is the channel position within its device.
    /// </summary>
    public class ConfigParamEventArgs : EventArgs
    {
        public int Index { get; set; }
        public ConfigParamType ParamType { get; set; }
        public ParamChangedType ParamChangedType { get; set; }
    }

    /// <summary>
    /// Adds the device and the channel that Index resolves to, as filled in by
    /// DeviceLoggerViewModel.
    /// </summary>
    public class ChannelParamEventArgs : ConfigParamEventArgs
    {
        public IStatusLoggerDevice Device { get; set; }
        public IStatusLoggerChannel Channel { get; set; }
    }
}
