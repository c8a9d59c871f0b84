/*
 * Runs a live walk test across connected receivers and charts each selected channel's readings
 * over time. CreateDevicesList wraps every connected walk-test processor, and Start builds one
 * chart series per channel and measure in the Curve maps. After that, either the dwell timer polls
 * each running channel every N ticks or, in sample mode, the SampleDataReceived event pushes
 * readings. Each reading is appended at _execTime and that time is stored in _recordedTimes, which
 * later sets the rows of the CSV export. A 500 ms check timer keeps channel enablement and status
 * in step with any scans that are running.
 */
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.ChartModifiers;
using Abt.Controls.SciChart.Visuals;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using Log.Core;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SeldeVo;
using SeldeVo.MCR42;
using SeldeVo.MRK9x0;
using static SeldeVo.RssiDetector;
using Wpf_SelvaVio.Helper;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.Tools;

namespace Wpf_SelvaVio.WalkTest
{	
	public partial class WalkTestWnd : Window, INotifyPropertyChanged
	{
        /// <summary>
        /// Period of the dwell timer and the unit of the prescaler: a 500 ms dwell gives a
        /// prescaler of 5, so every fifth 100 ms tick takes a sample.
        /// </summary>
        private const int DWELL_BASIC_TIME_MS = 100;
        private const int PERIODIC_CHECK_TIME_MS = 500;
        private const int MAX_EXEC_TIME_SEC = 86400;
        /// <summary>
        /// Resource key for the style that InitializeCurve applies to every new series.
        /// </summary>
        private const string CURVE_STYLE = "NONE";
        private const string RF_SQ_TAG = "RF";                 // tag of squelch level annotation name
        private const string NOISE_SQ_TAG = "Noise";           // tag of squelch level annotation name

        /// <summary>
        /// Y axis ids that InitializeGraphData assigns to the curves; InitializeCurve copies them
        /// onto each series so series with the same id share one axis.
        /// </summary>
        private const string YAXIS_ID_RSSI = "Rssi";
        private const string YAXIS_ID_LINQ = "LinkQ";
        private const string YAXIS_ID_MOD = "Mod";
        private const string YAXIS_ID_BATT = "Battery";
        private const string YAXIS_ID_PTT = "Ptt";

        private const int AUTOSTATUS_PERIOD_MS = 33; // Period time when request the autostatus

        /// <summary>
        /// Length of the animation used whenever the X axis visible range is moved.
        /// </summary>
        private readonly TimeSpan X_SCROLL_TIME = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// One wrapper per connected walk-test device that passes the model filter; bound to the
        /// device list view in the constructor.
        /// </summary>
        private readonly ObservableCollection<WalkTestDevice> _devices;
        /// <summary>
        /// Device models chosen in the filter dialog; null means no filter, so every walk-test
        /// device is listed.
        /// </summary>
        private List<WDevice.Device> _filteredDevices;
        private DispatcherTimer _dwellTimer;
        private bool _isRunning;
        private bool _areDataAvailable;

        /// <summary>
        /// Number of dwell ticks per sample; zero in sample mode, where the tick count never equals
        /// it and the timer never samples.
        /// </summary>
        private int _dwellPrescaler;
        private int _dwellTick;
        /// <summary>
        /// Gives the elapsed time in sample mode; it is restarted by Start and stopped by Stop.
        /// </summary>
        private Stopwatch _sampleWatch = Stopwatch.StartNew();
        /// <summary>
        /// Seconds since the run started; every point appended to any curve uses it as its X value.
        /// </summary>
        private double _execTime;
        /// <summary>
        /// Time stamp of each sample taken, in order; SaveCsv writes one line per entry and looks
        /// up each curve's value at exactly that time.
        /// </summary>
        private readonly List<double> _recordedTimes;

        /// <summary>
        /// Raises both IsRunning and IsStopped because IsStopped is derived from it and bindings
        /// would otherwise miss the change.
        /// </summary>
        public bool IsRunning {
			get { return _isRunning; }
			set {
				if (_isRunning != value) {
					_isRunning = value;
					OnPropertyChanged("IsRunning");
					OnPropertyChanged("IsStopped");
				}
			}
		}

		public bool IsStopped {
			get { return !IsRunning; }
		}

		/// <summary>
		/// Values plotted on the PTT curve: a set SubCarrier flag is drawn as 1 (off) and a clear
		/// one as 0 (on).
		/// </summary>
		internal const int PTT_OFF = 1;
		internal const int PTT_ON = 0;

		public WalkTestData UserSettings { get; set; }

		/// <summary>
		/// Column whose header last opened the context menu; the select-all, deselect-all and
		/// colour picker handlers act on this parameter.
		/// </summary>
		private ConfigParamType _colContexMenuReq;

		/// <summary>
		/// Each Curve maps a channel to its series data; only channels selected at Start have an
		/// entry, so ContainsKey guards every later access.
		/// </summary>
		private Curve _rssiA;
		private Curve _rssiB;
        private Curve _rssiSq;
        private Curve _noiseSq;
        private Curve _channelNoiseA;
		private Curve _channelNoiseB;
		private Curve _channelMargin;
		private Curve _modRms;
		private Curve _modPeak;
		private Curve _txBattery;
		private Curve _ptt;
		private Curve _deviceBattery;

		private DispatcherTimer _initTimer;
		private DispatcherTimer _checkTimer;
		/// <summary>
		/// Run limit in seconds read at Start; zero or less means the run never stops by itself.
		/// </summary>
		private int _stopTime;
        
        /// <summary>
        /// Pixel heights of the PTT and battery rows captured at load, used by
        /// RestoreVerticalCharts.
        /// </summary>
        private double _pttHeight;
		private double _batteryHeight;

        public static RoutedCommand FilterDevices = new RoutedCommand();
        public static RoutedCommand StartStop = new RoutedCommand();
        public static RoutedCommand SelectDeviceAll = new RoutedCommand();
        public static RoutedCommand DeselectDeviceAll = new RoutedCommand();
        public static RoutedCommand ShowOnlyRunning = new RoutedCommand();
        public static RoutedCommand SelectConfigAll = new RoutedCommand();
        public static RoutedCommand DeselectConfigAll = new RoutedCommand();
        public static RoutedCommand Save = new RoutedCommand();
        public static RoutedCommand Clear = new RoutedCommand();
        public static RoutedCommand ShowSettings = new RoutedCommand();
        public static RoutedCommand ResetZoom = new RoutedCommand();
        public static RoutedCommand RestoreVerticalCharts = new RoutedCommand();
        public static RoutedCommand ShowAll = new RoutedCommand();

		/// <summary>
		/// InitializeComponent comes first, so selection events raised while the XAML loads run
		/// before _devices exists; this is why some handlers check it for null.
		/// </summary>
		public WalkTestWnd() {
		    InitializeComponent();
		    BindApplicationCommands();
		    InitializeDwellTimer();
		    InitializeCheckTimer();
		    _devices = new ObservableCollection<WalkTestDevice>();
		    lvwDevices.ItemsSource = _devices;
		    _areDataAvailable = false;
		    IsRunning = false;
		    _recordedTimes = new List<double>();
		}

        private void InitializeDwellTimer() {
			// Ticks on the dispatcher thread, so its handler may touch controls directly.
			_dwellTimer = new DispatcherTimer {Interval = new TimeSpan(0, 0, 0, 0, DWELL_BASIC_TIME_MS)};
			_dwellTimer.Tick += OnDwellTimer_Tick;
		}

        private void InitializeCheckTimer() {
			_checkTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 0, PERIODIC_CHECK_TIME_MS) };
			_checkTimer.Tick += OnCheckTimer_Tick;
		}

        /// <summary>
        /// One-shot: after about 10 ms it stops itself, selects every enabled channel, starts the
        /// periodic check and asks commands to re-evaluate. Each CreateDevicesList call creates a
        /// new one.
        /// </summary>
        private void InitializeInitTimer() {
			_initTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 0, 10) };
			_initTimer.Tick += delegate {
				_initTimer.Stop();
				SelectAllDevices(true);
				_checkTimer.Start();
				CommandManager.InvalidateRequerySuggested();
			};
			_initTimer.Start();
		}

		/// <summary>
		/// UserSettings must be assigned before the window loads, because the walk-test and graph
		/// setup read it here.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e) {
			InitializeWalkTest();
			InitializeGraphs();
			CreateDevicesList();
			_pttHeight = rowPtt.Height.Value;
			_batteryHeight = rowBattery.Height.Value;
		}

		private void InitializeWalkTest() {
			// Settings store the dwell in seconds and the combo tags in milliseconds; for example
			// 0.5 s becomes 500 and selects the item tagged 500. If no tag matches, the selection
			// is left unchanged.
			int dwellTimeMs = (int)(UserSettings.DwellTime * 1.0e3);
			foreach (ComboBoxItem item in cmbDwellTime.Items) {
				if (Convert.ToInt32(item.Tag) == dwellTimeMs) {
					item.IsSelected = true;
					break;
				}
			}
			InitializeStopTime();
		}

        /// <summary>
        /// A positive tag is minutes, so 2 becomes 120 s; a tag of zero or less uses the custom
        /// time picker. With nothing selected it falls back to 120 s.
        /// </summary>
        private int GetStopTime() {
			if (cmbStopTime.SelectedItem != null) {
				int tag = Convert.ToInt32(((ComboBoxItem)cmbStopTime.SelectedItem).Tag);
				if (tag > 0)
					return tag * 60;
				else
					return (int)setTimeCustom.Time.TotalSeconds;
			}
			return 120;
		}

        /// <summary>
        /// The stored stop time is in seconds and is matched against each tag times 60; with no
        /// match the second item is chosen, and with a stored value of zero or less the last item
        /// is chosen.
        /// </summary>
        private void InitializeStopTime() {
			setTimeCustom.Time = new TimeSpan(0,0, UserSettings.CustomStopTime);
			if (UserSettings.StopTime > 0) {
				foreach (ComboBoxItem item in cmbStopTime.Items) {
					if (Convert.ToInt32(item.Tag) * 60 == UserSettings.StopTime) {
						item.IsSelected = true;
						return;
					}
				}
				cmbStopTime.SelectedIndex = 1;
			} else {
				cmbStopTime.SelectedIndex = cmbStopTime.Items.Count - 1;
			}
		}

        private void AdjustGraphSize() {
			rowDevices.Height = new GridLength(0, GridUnitType.Star);
		}

		/// <summary>
		/// The run is stopped before events are detached and the check timer stopped, so channels
		/// are returned to idle while the window's handlers are still attached.
		/// </summary>
		private void Window_Closed(object sender, EventArgs e) {
		    Stop();
		    DetachDeviceEvents();
		    _checkTimer.Stop();
		}

        private void CreateDevicesList() {
		    // Handlers are detached from the old list before it is cleared, so channels no longer
		    // shown stop notifying this window.
		    List<WDevice> devices = PluginMgr.GetConnectedDevices();
		    DetachDeviceEvents();
		    _devices.Clear();
		    foreach (WDevice d in devices) {
		        if (d.MainProcessor is IWalkTestDevice) {
		            WalkTestDevice document = new WalkTestDevice(d);
		            // The change handler is attached to every wrapper, including ones the model
		            // filter then leaves out of the list.
		            document.ChannelParamChanged += OnConfigParamChanged;
		            if ((_filteredDevices == null) || _filteredDevices.Contains(d.DeviceModel)) {
		                _devices.Add(document);
                    }
                }
		    }
		    AttachDeviceEvents();
		    InitializeInitTimer();
		}

        /// <summary>
        /// Hides every other device; the chosen device's own visibility is left as it is.
        /// </summary>
        private void ShowSoloDevice(WalkTestDevice wtd) {
			foreach (WalkTestDevice d in _devices) {
				if (d != wtd) {
					d.Visible = false;
				}
			}
		}

        public void ShowAllDevices() {
			foreach (WalkTestDevice d in _devices) {
				d.Visible = true;
			}
		}

        /// <summary>
        /// Turning on asks the device to report status every AUTOSTATUS_PERIOD_MS. Turning off
        /// happens only when the device's connection control exposes a Monitored property that is
        /// false, so reporting stays on while that control monitors the device or when the property
        /// is missing.
        /// </summary>
        private void ActivateAutoStatus(IWalkTestDevice device, bool enable) {
            if (enable) {
                ((ILiveControl) device).SendCmd_WriteAutoStatus(true, AUTOSTATUS_PERIOD_MS);
            } else {
                WDevice parent = ((Processor) device).Parent;
                if (parent != null) {
                    if (PluginMgr.GetConnectionControl(parent) is UserControl userControl) {
                        var property = TypeDescriptor.GetProperties(userControl)["Monitored"];
                        if (property != null) {
                            if (!(bool) property.GetValue(userControl)) {
                                ((ILiveControl) device).SendCmd_WriteAutoStatus(false);
                            }
                        }
                    }
                }
            }
		}

        /// <summary>
        /// Reacts to an edit in a device row: solo and hide requests change device visibility,
        /// channel selection enables or disables that channel's other parameters, detector changes
        /// are sent to running channels, and selection or colour changes on a measure update the
        /// matching series.
        /// </summary>
        private void OnConfigParamChanged(object sender, ChannelParamEventArgs e) {
			if (sender is WalkTestDevice document) {
				int ch;
				switch (e.ParamType) {
				case ConfigParamType.GrCh:
				case ConfigParamType.Freq:
					break;
				case ConfigParamType.DeviceModel:
					switch (e.ParamChangedType) {
					case ParamChangedType.Solo:
						ShowSoloDevice(document);
						break;
					case ParamChangedType.RevertSolo:
						ShowAllDevices();
						break;
					case ParamChangedType.Hide:
						document.Visible = false;
						break;
					}
					break;
				case ConfigParamType.ChName:
					bool isSelected = document.ChName.GetIsSelected(e.Index);
					document.RssiA.SetIsEnabled(e.Index, isSelected);
					document.RssiB.SetIsEnabled(e.Index, isSelected);
					document.ChannelNoiseA.SetIsEnabled(e.Index, isSelected);
					document.ChannelNoiseB.SetIsEnabled(e.Index, isSelected);
					document.ChannelMargin.SetIsEnabled(e.Index, isSelected);
					document.Detector.SetIsEnabled(e.Index, isSelected);
					document.RssiSq.SetIsEnabled(e.Index, isSelected);
                    document.NoiseSq.SetIsEnabled(e.Index, isSelected);
					document.ModRms.SetIsEnabled(e.Index, isSelected);
					document.ModPeak.SetIsEnabled(e.Index, isSelected);
					document.Battery.SetIsEnabled(e.Index, isSelected);
					document.Ptt.SetIsEnabled(e.Index, isSelected);
					// Index 0 of the dwell combo is sample mode, which allows one channel in
					// total: selecting one disables every other channel of every device, and
					// deselecting it re-enables them all.
					if (cmbDwellTime.SelectedIndex == 0) {
						if (isSelected) {
							foreach (WalkTestDevice d in _devices) {
								for (ch = 0; ch < d.WalkTestChannels.Count; ch++) {
									if ((document.ChName != d.ChName) || (e.Index != ch)) {
										d.ChName.SetIsEnabled(ch, false);
									}
								}
							}
						} else {
							foreach (WalkTestDevice d in _devices) {
								for (ch = 0; ch < d.WalkTestChannels.Count; ch++) {
									d.ChName.SetIsEnabled(ch, true);
								}
							}
						}
					}
					break;
				case ConfigParamType.Detector:
					// A detector change is only sent to hardware while the channel runs; otherwise
					// it is applied at the next Start.
					if (e.Channel.IsWalkTestRunning) {
						e.Channel.SendCmd_WriteRssiDetector(document.Detector.GetDetector(e.Index));
					}
					break;
				case ConfigParamType.RssiA:
					UdateCurveConfig(_rssiA, e.Channel, document.RssiA, e.ParamChangedType, e.Index);
					break;
				case ConfigParamType.RssiB:
					UdateCurveConfig(_rssiB, e.Channel, document.RssiB, e.ParamChangedType, e.Index);
					break;
				case ConfigParamType.ChannelNoiseA:
					// Measures that need a capability are skipped for channels without it, because
					// Start never made a curve for them.
					if (e.Channel.IsLinkQSupported) {
						UdateCurveConfig(_channelNoiseA, e.Channel, document.ChannelNoiseA, e.ParamChangedType, e.Index);
					}
					break;
				case ConfigParamType.ChannelNoiseB:
					if (e.Channel.IsLinkQSupported) {
						UdateCurveConfig(_channelNoiseB, e.Channel, document.ChannelNoiseB, e.ParamChangedType, e.Index);
					}
					break;
				case ConfigParamType.ChannelMargin:
					if (e.Channel.IsLinkQSupported) {
						UdateCurveConfig(_channelMargin, e.Channel, document.ChannelMargin, e.ParamChangedType, e.Index);
					}
					break;
				case ConfigParamType.ModRms:
					UdateCurveConfig(_modRms, e.Channel, document.ModRms, e.ParamChangedType, e.Index);
					break;
				case ConfigParamType.ModPeak:
					if (e.Channel.IsModPeakSupported) {
						UdateCurveConfig(_modPeak, e.Channel, document.ModPeak, e.ParamChangedType, e.Index);
					}
					break;
				case ConfigParamType.Ptt:
					if (e.Channel.IsPttSupported) {
						UdateCurveConfig(_ptt, e.Channel, document.Ptt, e.ParamChangedType, e.Index);
					}
					break;
				case ConfigParamType.Battery:
					if (e.Channel.IsTxBatterySupported) {
						UdateCurveConfig(_txBattery, e.Channel, document.Battery, e.ParamChangedType, e.Index);
					}
					break;
				case ConfigParamType.RssiSq:
					UdateCurveConfig(_rssiSq, e.Channel, document.RssiSq, e.ParamChangedType, e.Index);
					break;
				case ConfigParamType.NoiseSq:
					if (e.Channel.IsLinkQSupported) {
						UdateCurveConfig(_noiseSq, e.Channel, document.NoiseSq, e.ParamChangedType, e.Index);
					}
					break;
				case ConfigParamType.DeviceBattery:
					if (e.Device.IsDeviceBatterySupported) {
						UdateCurveConfig(_deviceBattery, e.Channel, document.DeviceBattery, e.ParamChangedType, e.Index);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Only selection and colour changes are applied: selection sets series visibility and
		/// colour sets the series colour. Other change kinds, and channels without a curve, leave
		/// the chart as it is.
		/// </summary>
		private void UdateCurveConfig(Curve curve, IWalkTestChannel channel, ConfigParam param, ParamChangedType paramType, int index) {
			if (curve.ContainsKey(channel)) {		// Paranoic (if channel param don't affect a curve, the underline code is not executed)
				switch (paramType) {
				case ParamChangedType.Selection:
					curve[channel].Series.IsVisible = param.GetIsSelected(index);
					break;
				case ParamChangedType.Color:
					curve[channel].Series.SeriesColor = param.GetColor(index);
					break;
				}
			}
		}

        /// <summary>
        /// Curves must be created before ResetGraphs, which clears them.
        /// </summary>
        private void InitializeGraphs() {
			InitializeGraphData();
			InitializeRssiGraph();
			InitializeModGraph();
			ResetGraphs();
		}

        private void InitializeGraphData() {
			_rssiA = new Curve {YAxisId = YAXIS_ID_RSSI};
			_rssiB = new Curve {YAxisId = YAXIS_ID_RSSI};
            _rssiSq = new Curve { YAxisId = YAXIS_ID_RSSI };
            _noiseSq = new Curve { YAxisId = YAXIS_ID_LINQ };
            _channelNoiseA = new Curve {YAxisId = YAXIS_ID_LINQ};
			_channelNoiseB = new Curve {YAxisId = YAXIS_ID_LINQ};
			_channelMargin = new Curve {YAxisId = YAXIS_ID_LINQ};
			_modRms = new Curve {YAxisId = YAXIS_ID_MOD};
			_modPeak = new Curve {YAxisId = YAXIS_ID_MOD};
			_txBattery = new Curve { YAxisId = YAXIS_ID_BATT };
			_deviceBattery = new Curve { YAxisId = YAXIS_ID_BATT };
			_ptt = new Curve { YAxisId = YAXIS_ID_PTT };
		}

        private void InitializeRssiGraph() {
			((NumericAxis)chartRssi.YAxes[0]).VisibleRangeChanged += YAxis_VisibleRangeChanged;
		}

        /// <summary>
        /// Keeps the RSSI Y axis within -10 to 80, the same range AddDataToGraph clamps values to.
        /// For example, zooming out to -30..100 is pulled back to -10..80; a range already inside
        /// is left alone.
        /// </summary>
        private void YAxis_VisibleRangeChanged(object sender, VisibleRangeChangedEventArgs e) {
			double min = (double)e.NewVisibleRange.Min;
			double max = (double)e.NewVisibleRange.Max;
			bool changed = false;
			if (min < -10) {
				min = -10;
				changed = true;
			}
			if (max > 80) {
				max = 80;
				changed = true;
			}
			if (changed) {
				(sender as IAxis).VisibleRange.SetMinMax(min, max);
			}
		}

        private void InitializeModGraph() {
		}

        /// <summary>
        /// Clears every curve and series, sets each X axis to 1..TimeWindowSize with a single
        /// auto-range, and sets up the battery and PTT axis labels. It also marks that no data is
        /// available, which disables Save and Clear.
        /// </summary>
        private void ResetGraphs() {
			_rssiA.Clear();
			_rssiB.Clear();
            _rssiSq.Clear();
            _channelNoiseA.Clear();
			_channelNoiseB.Clear();
			_channelMargin.Clear();
            _noiseSq.Clear();
            _modRms.Clear();
			_modPeak.Clear();
			_txBattery.Clear();
			_deviceBattery.Clear();
			_ptt.Clear();

			chartRssi.RenderableSeries.Clear();
			chartMod.RenderableSeries.Clear();
			chartBattery.RenderableSeries.Clear();
			NumericAxis axisRssi = (NumericAxis)chartRssi.XAxis;
			axisRssi.VisibleRange = new DoubleRange(1, UserSettings.TimeWindowSize);
			axisRssi.AutoRange = AutoRange.Once;
			
			NumericAxis axisMod = (NumericAxis)chartMod.XAxis;
			axisMod.VisibleRange = new DoubleRange(1, UserSettings.TimeWindowSize);
			axisMod.AutoRange = AutoRange.Once;

			NumericAxis axisBattery = (NumericAxis)chartBattery.XAxis;
			axisBattery.VisibleRange = new DoubleRange(1, UserSettings.TimeWindowSize);
			axisBattery.AutoRange = AutoRange.Once;

			chartBattery.YAxes[0].LabelProvider = new BatteryLabelProvider();		// The first Y axis displays the battery level values
			chartBattery.YAxes[1].LabelProvider = new PttLabelProvider();			// The second Y axis displays the PTT (off/on) values
			SetMaxWindowSize();
			_areDataAvailable = false;
		}

		private void SetMaxWindowSize() {
			SetMaxWindowSize(chartRssi);
			SetMaxWindowSize(chartMod);
			SetMaxWindowSize(chartBattery);
		}

        /// <summary>
        /// Pushes the current time window size into every CustomZoomExtentsModifier of the chart's
        /// modifier group, so zoom-to-extents uses the same width.
        /// </summary>
        private void SetMaxWindowSize(SciChartSurface graph) {
			foreach (IChartModifier modifier in ((ModifierGroup)graph.ChartModifier).ChildModifiers) {
				if (modifier is CustomZoomExtentsModifier customModifier) {
					customModifier.WindowSize = UserSettings.TimeWindowSize;
				}
			}
		}

        /// <summary>
        /// Remembers which column header was right-clicked. For any other header the event is
        /// marked handled, which keeps the context menu from opening.
        /// </summary>
        private void CmListViewHeader_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
			GridViewColumnHeader header = UI.TryFindParent<GridViewColumnHeader>((DependencyObject)e.OriginalSource);
			if (header == colDetector) {
				_colContexMenuReq = ConfigParamType.Detector;
			} else if (header == colRssiA) {
				_colContexMenuReq = ConfigParamType.RssiA;
			} else if (header == colRssiB) {
				_colContexMenuReq = ConfigParamType.RssiB;
			} else if (header == colNoiseA) {
				_colContexMenuReq = ConfigParamType.ChannelNoiseA;
			} else if (header == colNoiseB) {
				_colContexMenuReq = ConfigParamType.ChannelNoiseB;
			} else if (header == colMargin) {
				_colContexMenuReq = ConfigParamType.ChannelMargin;
			} else if (header == colSqRssi) {
				_colContexMenuReq = ConfigParamType.RssiSq;
			} else if (header == colSqNoise) {
				_colContexMenuReq = ConfigParamType.NoiseSq;
			} else if (header == colModRms) {
				_colContexMenuReq = ConfigParamType.ModRms;
			} else if (header == colModPeak) {
				_colContexMenuReq = ConfigParamType.ModPeak;
			} else if (header == colPtt) {
				_colContexMenuReq = ConfigParamType.Ptt;
			} else if (header == colBattery) {
				_colContexMenuReq = ConfigParamType.Battery;
			} else if (header == colDeviceBattery) {
				_colContexMenuReq = ConfigParamType.DeviceBattery;
			} else {
				e.Handled = true;
			}
		}

        /// <summary>
        /// Each command gets an execute handler and a can-execute handler; the can-execute ones run
        /// again whenever CommandManager.InvalidateRequerySuggested is called, as the check timer
        /// does.
        /// </summary>
        private void BindApplicationCommands() {
		    CommandBindings.Add(new CommandBinding(FilterDevices, FilterDevices_Executed, FilterDevicesp_Enabled));
            CommandBindings.Add(new CommandBinding(StartStop, StartStop_Executed, StartStop_Enabled));
            CommandBindings.Add(new CommandBinding(SelectDeviceAll, SelectDeviceAll_Executed, SelectDeviceAll_Enabled));
            CommandBindings.Add(new CommandBinding(DeselectDeviceAll, DeselectDeviceAll_Executed, DeselectDeviceAll_Enabled));
            CommandBindings.Add(new CommandBinding(ShowOnlyRunning, ShowOnlyRunning_Executed, ShowOnlyRunning_Enabled));
            CommandBindings.Add(new CommandBinding(SelectConfigAll, SelectConfigAll_Executed, SelectConfigAll_Enabled));
            CommandBindings.Add(new CommandBinding(DeselectConfigAll, DeselectConfigAll_Executed, DeselectConfigAll_Enabled));
            CommandBindings.Add(new CommandBinding(Save, Save_Executed, Save_Enabled));
            CommandBindings.Add(new CommandBinding(Clear, Clear_Executed, Clear_Enabled));
            CommandBindings.Add(new CommandBinding(ResetZoom, ResetZoom_Executed, ResetZoom_Enabled));
            CommandBindings.Add(new CommandBinding(ShowSettings, ShowSettings_Executed, ShowSettings_Enabled));
            CommandBindings.Add(new CommandBinding(RestoreVerticalCharts, RestoreVerticalCharts_Executed, RestoreVerticalCharts_Enabled));
            CommandBindings.Add(new CommandBinding(ShowAll, ShowAll_Executed, ShowAll_Enabled));
		}

		private void FilterDevices_Executed(object sender, ExecutedRoutedEventArgs e) {
			DeviceSearchWnd dialog = new DeviceSearchWnd {
				AllowedDevices = PluginMgr.GetWalkTestDevices(),
				Owner = this,
				ShowInTaskbar = false,
				WindowStartupLocation = WindowStartupLocation.CenterOwner
			};
			// On confirm, the list is rebuilt with only the chosen models.
			if (dialog.ShowDialog().Value) {
				_filteredDevices = dialog.SelectedDevices;
				CreateDevicesList();
			}
		}

        private void FilterDevicesp_Enabled(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = !_isRunning;
		}

        private void StartStop_Executed(object sender, ExecutedRoutedEventArgs e) {
			if (_isRunning) {
				Stop();
			} else {
				Start();
			}
		}

        /// <summary>
        /// While running, Stop is always possible; while stopped, Start needs at least one selected
        /// channel on a visible device.
        /// </summary>
        private void StartStop_Enabled(object sender, CanExecuteRoutedEventArgs e) {
			if (_isRunning) {
				e.CanExecute = true;
			} else {
				foreach (WalkTestDevice d in _devices) {
					if (d.Visible) {
						int ch = 0;
						foreach (IWalkTestChannel channel in d.WalkTestChannels) {
							if (d.ChName.GetIsSelected(ch)) {
								e.CanExecute = true;
								return;
							}
							ch++;
						}
					} 
				}
				e.CanExecute = false;
			}
		}

		/// <summary>
		/// True only when stopped and at least one channel of any device is enabled.
		/// </summary>
		private bool SelDeselEnable() {
			bool value = false;
			if (!_isRunning) {
				foreach (WalkTestDevice d in _devices) {
					int ch = 0;
					foreach (IWalkTestChannel chanel in d.WalkTestChannels) {
						if (d.ChName.GetIsEnabled(ch)) {
							return true;
						}
						ch++;
					}
				}
			}
			return value;
		}

        private void SelectDeviceAll_Executed(object sender, ExecutedRoutedEventArgs e) {
			SelectAllDevices(true);
		}

        private void SelectDeviceAll_Enabled(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = SelDeselEnable();
		}

        private void DeselectDeviceAll_Executed(object sender, ExecutedRoutedEventArgs e) {
			SelectAllDevices(false);
		}

        private void DeselectDeviceAll_Enabled(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = SelDeselEnable();
		}
		
        private void ShowOnlyRunning_Executed(object sender, ExecutedRoutedEventArgs e) {
		}

        private void ShowOnlyRunning_Enabled(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = IsRunning;
		}

        /// <summary>
        /// Selecting skips disabled channels, such as those busy scanning, but deselecting clears
        /// all channels of visible devices.
        /// </summary>
        private void SelectAllDevices(bool selected) {
			foreach (WalkTestDevice d in _devices) {
				if (d.Visible) {
					for (int ch = 0; ch < d.WalkTestChannels.Count; ch++) {
						if (!selected || d.ChName.GetIsEnabled(ch)) {
							d.ChName.SetIsSelected(ch, selected);
						}
					}
				}
			}
		}

        private void SelectConfigAll_Executed(object sender, ExecutedRoutedEventArgs e) {
			SelectAllConfigExec(true);
		}

        private void SelectConfigAll_Enabled(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = true;
		}

        private void DeselectConfigAll_Executed(object sender, ExecutedRoutedEventArgs e) {
			SelectAllConfigExec(false);
		}

        private void DeselectConfigAll_Enabled(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = true;
		}

        /// <summary>
        /// Acts only when the parameter itself is enabled; the series visibility changes only if
        /// the channel has a curve for this run.
        /// </summary>
        private void SelectAllConfigExec(ConfigParam param, Curve curve, bool selected, IWalkTestChannel channel, int index) {
			if (param.IsEnabled) {
				param.SetIsSelected(index, selected);
				if (curve.ContainsKey(channel)) {
					curve[channel].Series.IsVisible = selected;
				}
			}
		}

        /// <summary>
        /// Applies the remembered column's selection to every channel of every device, visible or
        /// not, checking the same capability as Start. Device battery uses only channel 0, because
        /// Start makes that curve only for the first channel.
        /// </summary>
        private void SelectAllConfigExec(bool selected) {
			foreach (WalkTestDevice d in _devices) {
				int ch = 0;
				foreach (IWalkTestChannel channel in d.WalkTestChannels) {
					switch (_colContexMenuReq) {
					case ConfigParamType.RssiA:
						SelectAllConfigExec(d.RssiA, _rssiA, selected, channel, ch);
						break;
					case ConfigParamType.RssiB:
						SelectAllConfigExec(d.RssiB, _rssiB, selected, channel, ch);
						break;
					case ConfigParamType.ChannelNoiseA:
						if (channel.IsLinkQSupported) {
							SelectAllConfigExec(d.ChannelNoiseA, _channelNoiseA, selected, channel, ch);
						}
						break;
					case ConfigParamType.ChannelNoiseB:
						if (channel.IsLinkQSupported) {
							SelectAllConfigExec(d.ChannelNoiseB, _channelNoiseB, selected, channel, ch);
						}
						break;
					case ConfigParamType.ChannelMargin:
						if (channel.IsLinkQSupported) {
							SelectAllConfigExec(d.ChannelMargin, _channelMargin, selected, channel, ch);
						}
						break;
					case ConfigParamType.ModRms:
						SelectAllConfigExec(d.ModRms, _modRms, selected, channel, ch);
						break;
					case ConfigParamType.ModPeak:
						if (channel.IsModPeakSupported) {
							SelectAllConfigExec(d.ModPeak, _modPeak, selected, channel, ch);
						}
						break;
					case ConfigParamType.Ptt:
						if (channel.IsPttSupported) {
							SelectAllConfigExec(d.Ptt, _ptt, selected, channel, ch);
						}
						break;
					case ConfigParamType.Battery:
						if (channel.IsTxBatterySupported) {
							SelectAllConfigExec(d.Battery, _txBattery, selected, channel, ch);
						}
						break;
					case ConfigParamType.RssiSq:
						SelectAllConfigExec(d.RssiSq, _rssiSq, selected, channel, ch);
						break;
					case ConfigParamType.NoiseSq:
						if (channel.IsLinkQSupported) {
							SelectAllConfigExec(d.NoiseSq, _noiseSq, selected, channel, ch);
						}
						break;
					case ConfigParamType.DeviceBattery:
						if ((ch == 0) && d.Device.IsDeviceBatterySupported) {
							SelectAllConfigExec(d.DeviceBattery, _deviceBattery, selected, channel, ch);
						}
						break;
					}
					ch++;
				}
			}
		}

        /// <summary>
        /// Draws a horizontal line at the level on the RSSI axis; the tag lets HideSqLevel find it
        /// later.
        /// </summary>
        private void ShowSqLevel(SciChartSurface chart, double level, Color color, string tag) {
			AnnotationCollection annotations = chart.Annotations;
			HorizontalLineAnnotation line = new HorizontalLineAnnotation {
				 Y1 = level, Y2 = level, X1 = 0, YAxisId = YAXIS_ID_RSSI,
				 Stroke = new SolidColorBrush(color),
				 Tag = tag,
				CoordinateMode = AnnotationCoordinateMode.Absolute,
				HorizontalAlignment = HorizontalAlignment.Left
			};
			annotations.Add(line);
		}

        /// <summary>
        /// Removes only the first line with a matching tag and returns at once, so the annotation
        /// collection is not enumerated again after it changes.
        /// </summary>
        private void HideSqLevel(SciChartSurface chart, string tag) {
			foreach(IAnnotation annotation in chart.Annotations) {
				if (annotation is HorizontalLineAnnotation line) {
					if ((string) line.Tag == tag) {
						chart.Annotations.Remove(line);
						return;
					}
				}
			}
		}

        /// <summary>
        /// Builds a tag in the form name.serial.channel.type, for example with type set to
        /// RF_SQ_TAG or NOISE_SQ_TAG.
        /// </summary>
        private string CreateSqAnnotationTag(WalkTestDevice device, IWalkTestChannel channel, string type) {
			return string.Format("{0}.{1}.{2}.{3}", device.DeviceName, device.Serial, channel.Name, type);
		}

        private void Save_Executed(object sender, ExecutedRoutedEventArgs e) {
			SaveFileDialog dialog = new SaveFileDialog {
				Filter = "Walk test charts|*.png | Text log|*.csv",
				AddExtension = true
			};
			if (dialog.ShowDialog().GetValueOrDefault()) {
				FileInfo file = new FileInfo(dialog.FileName);
				string extension = file.Extension;
				// The match on the extension is exact; a file with any other extension is not
				// written.
				switch (extension) {
				case ".png":
					// The bitmap is made 200 pixels taller than the grid's current height.
					SaveImage(gridGraphs, (int)gridGraphs.ActualWidth, (int)gridGraphs.ActualHeight + 200, dialog.FileName);
					break;
				case ".csv":
					SaveCsv(dialog.FileName);
					break;
				}
			}
		}
        
        private void Save_Enabled(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = !IsRunning && _areDataAvailable;
		}

		/// <summary>
		/// Renders the visual at 96 DPI into a 32-bit bitmap and writes it as one PNG frame,
		/// replacing any existing file.
		/// </summary>
		private static void SaveImage(Visual visual, int width, int height, string filePath) {
			RenderTargetBitmap bmpCopied = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
			bmpCopied.Render(visual);
			PngBitmapEncoder encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(bmpCopied));
			using (Stream stream = File.Create(filePath)) {
				encoder.Save(stream);
			}
		}

        /// <summary>
        /// Writes a header of lines starting with ';', then one line per recorded time. Each line
        /// gives the time followed by, for every channel of every visible device, its identity
        /// fields and the value of each measure at that exact time. A measure with no curve or no
        /// value leaves its field empty, so the columns stay aligned with the header.
        /// </summary>
        private void SaveCsv(string fname) {
			const char LIST_SEP = ',';
			Mouse.OverrideCursor = Cursors.Wait;
			using (StreamWriter stream = new StreamWriter(fname, false)) {
				// Write first lines
				string line = string.Format(";{0} {1} - walk test log file.", "SelvaVio", Const.APP_VER);
				stream.WriteLine(line);
				DateTime now = DateTime.Now;
				line = string.Format(";Created on {0} - {1}\n", now.ToShortDateString(), now.ToLongTimeString());
				stream.WriteLine(line);
				stream.WriteLine(";Data format (for each channel on recording):");
				stream.WriteLine(";time_stamp,model,serial,name,freq,detector,RSSI-A,RSSI-B,RSSI-Sq,Ch Noise-A,Ch Noise-B,Ch Margin,Noise-Sq,Mod. RMS,Mod. Peak,TX batt,PTT,Dev batt,[model,serial,name,...]\n");
				foreach(double time in _recordedTimes) {
					// Time goes to at most three decimals, and a decimal comma is replaced with a
					// period so it cannot be read as a field separator.
					string s = time.ToString("0.###").Replace(',', '.');
					s += LIST_SEP;
					foreach (WalkTestDevice d in _devices) {
						if (d.Visible) {
							int ch = 0;
							foreach (IWalkTestChannel channel in d.WalkTestChannels) {
								s += d.DeviceName;
								s += LIST_SEP;
								s += d.Serial;
								s += LIST_SEP;
								s += channel.Name.Value.Replace(LIST_SEP, '_');
								s += LIST_SEP;
								string freq = Formatter.FreqMHz(channel.TunedFreq.FreqHz);
								s += freq.Replace(LIST_SEP, '.');
								s += LIST_SEP;
								s += d.Detector.GetDetector(ch).ToString();
								s += LIST_SEP;
								if (_rssiA.ContainsKey(channel)) {
									s += GetValueFromCurve(channel, time, _rssiA);
								}
								s += LIST_SEP;
								if (_rssiB.ContainsKey(channel)) {
									s += GetValueFromCurve(channel, time, _rssiB);
								}
                                s += LIST_SEP;
                                if (_rssiSq.ContainsKey(channel)) {
                                    s += GetValueFromCurve(channel, time, _rssiSq);
                                }
                                s += LIST_SEP;
								if (channel.IsLinkQSupported) {
									if (_channelNoiseA.ContainsKey(channel)) {
										s += GetValueFromCurve(channel, time, _channelNoiseA);
									}
									s += LIST_SEP;
									if (_channelNoiseB.ContainsKey(channel)) {
										s += GetValueFromCurve(channel, time, _channelNoiseB);
									}
									s += LIST_SEP;
									if (_channelMargin.ContainsKey(channel)) {
										s += GetValueFromCurve(channel, time, _channelMargin);
									}
									s += LIST_SEP;
                                    if (_noiseSq.ContainsKey(channel)) {
                                        s += GetValueFromCurve(channel, time, _noiseSq);
                                    }
                                    s += LIST_SEP;
								} else {
									// Four separators take the place of the four link-quality
									// fields and their separators, keeping later columns in place.
									s += ",,,,";
								}
								if (_modRms.ContainsKey(channel)) {
									s += GetValueFromCurve(channel, time, _modRms);
								}
								s += LIST_SEP;
								if (channel.IsModPeakSupported && _modPeak.ContainsKey(channel)) {
                                    s += GetValueFromCurve(channel, time, _modPeak);
								}
								s += LIST_SEP;
                                if (channel.IsTxBatterySupported && _txBattery.ContainsKey(channel)) {
                                    s += GetValueFromCurve(channel, time, _txBattery);
								}
								s += LIST_SEP;
								if (channel.IsPttSupported && _ptt.ContainsKey(channel)) {
                                    s += GetValueFromCurve(channel, time, _ptt);
								}
								s += LIST_SEP;
								if (d.Device.IsDeviceBatterySupported && _deviceBattery.ContainsKey(channel)) {
                                    s += GetValueFromCurve(channel, time, _deviceBattery);
								}
								s += LIST_SEP;
								ch++;
							}
						}
					}
					stream.WriteLine(s);
				}
			}
			Mouse.OverrideCursor = null;
		}

        /// <summary>
        /// Finds the exact X index of the time in the curve's data and reads the Y value there. Any
        /// failure is swallowed and gives an empty field, and a decimal comma is turned into a
        /// period.
        /// </summary>
        private string GetValueFromCurve(IWalkTestChannel channel, double time, Curve curve) {
			string value = "";
			try {
                value = curve[channel].Series.DataSeries.YValues[curve[channel].Data.FindIndex(time, SearchMode.Exact)].ToString();
			} catch {

			}
			return value.Replace(',', '.');
		}

        private void Clear_Executed(object sender, ExecutedRoutedEventArgs e) {
			ResetGraphs();
		}

        private void Clear_Enabled(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = !IsRunning && _areDataAvailable;
		}

        private void ResetZoom_Executed(object sender, ExecutedRoutedEventArgs e) {
			chartRssi.ZoomExtents();
			chartMod.ZoomExtents();
			chartBattery.ZoomExtents();
		}

        private void ResetZoom_Enabled(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = true;
		}

        /// <summary>
        /// Applies the settings again only when the dialog is confirmed. The X axis is moved to
        /// 0..window unless a run is already past the window, where the scrolling in the update
        /// code controls it.
        /// </summary>
        private void ShowSettings_Executed(object sender, ExecutedRoutedEventArgs e) {
			if (((MainWindow)Application.Current.MainWindow).ShowUserSettings("WalkTest")) {
				InitializeWalkTest();
				SetMaxWindowSize();
				InitializeStopTime();
				if (IsRunning) {
					if (_execTime < UserSettings.TimeWindowSize) {
						chartRssi.XAxis.AnimateVisibleRangeTo(new DoubleRange(0, UserSettings.TimeWindowSize), X_SCROLL_TIME);
					}
				} else {
					chartRssi.XAxis.AnimateVisibleRangeTo(new DoubleRange(0, UserSettings.TimeWindowSize), X_SCROLL_TIME);
				}
			}
		}

        private void ShowSettings_Enabled(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = !IsRunning;
		}

        /// <summary>
        /// Restores rows 0 and 2 to their pixel heights from load time and gives row 4 all the
        /// remaining space.
        /// </summary>
        private void RestoreVerticalCharts_Executed(object sender, ExecutedRoutedEventArgs e) {
			gridGraphs.RowDefinitions[0].Height = new GridLength(_pttHeight, GridUnitType.Pixel);
			gridGraphs.RowDefinitions[2].Height = new GridLength(_batteryHeight, GridUnitType.Pixel);
			gridGraphs.RowDefinitions[4].Height = new GridLength(1, GridUnitType.Star);
		}

        private void RestoreVerticalCharts_Enabled(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = true;
		}

        private void ShowAll_Executed(object sender, ExecutedRoutedEventArgs e) {
			ShowAllDevices();
		}

        private void ShowAll_Enabled(object sender, CanExecuteRoutedEventArgs e) {
			foreach (WalkTestDevice d in _devices) {
				if (!d.Visible) {
					e.CanExecute = true;
					return;
				}
			}
			e.CanExecute = false;
		}

        /// <summary>
        /// Sets the colour only when the parameter is enabled, and changes the series only for
        /// channels with a curve in this run.
        /// </summary>
        private void CurveAllColorChanged(ConfigParam param, Curve curve, Color color, IWalkTestChannel channel, int index) {
			if (param.IsEnabled) {
				param.SetColor(index, color);
				if (curve.ContainsKey(channel)) {
					curve[channel].Series.SeriesColor = color;
				}
			}
		}

        /// <summary>
        /// Gives the picked colour to the remembered column on every channel, using the same
        /// capability checks as Start, then closes the context menu that holds the picker.
        /// </summary>
        private void ColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e) {
			Color color = e.NewValue;
			foreach (WalkTestDevice d in _devices) {
				int ch = 0;
				foreach (IWalkTestChannel channel in d.WalkTestChannels) {
					switch (_colContexMenuReq) {
					case ConfigParamType.RssiA:
						CurveAllColorChanged(d.RssiA, _rssiA, color, channel, ch);
						break;
					case ConfigParamType.RssiB:
						CurveAllColorChanged(d.RssiB, _rssiB, color, channel, ch);
						break;
					case ConfigParamType.ChannelNoiseA:
						if (channel.IsLinkQSupported) {
							CurveAllColorChanged(d.ChannelNoiseA, _channelNoiseA, color, channel, ch);
						}
						break;
					case ConfigParamType.ChannelNoiseB:
						if (channel.IsLinkQSupported) {
							CurveAllColorChanged(d.ChannelNoiseB, _channelNoiseB, color, channel, ch);
						}
						break;
					case ConfigParamType.ChannelMargin:
						if (channel.IsLinkQSupported) {
							CurveAllColorChanged(d.ChannelMargin, _channelMargin, color, channel, ch);
						}
						break;
					case ConfigParamType.ModRms:
						CurveAllColorChanged(d.ModRms, _modRms, color, channel, ch);
						break;
					case ConfigParamType.ModPeak:
						if (channel.IsModPeakSupported) {
							CurveAllColorChanged(d.ModPeak, _modPeak, color, channel, ch);
						}
						break;
					case ConfigParamType.Ptt:
						if (channel.IsPttSupported) {
							CurveAllColorChanged(d.Ptt, _ptt, color, channel, ch);
						}
						break;
					case ConfigParamType.Battery:
						if (channel.IsTxBatterySupported) {
							CurveAllColorChanged(d.Battery, _txBattery, color, channel, ch);
						}
						break;
					case ConfigParamType.RssiSq:
						CurveAllColorChanged(d.RssiSq, _rssiSq, color, channel, ch);
						break;
					case ConfigParamType.NoiseSq:
						if (channel.IsLinkQSupported) {
							CurveAllColorChanged(d.NoiseSq, _noiseSq, color, channel, ch);
						}
						break;
					case ConfigParamType.DeviceBattery:
						if ((ch == 0) && d.Device.IsDeviceBatterySupported) {
							CurveAllColorChanged(d.DeviceBattery, _deviceBattery, color, channel, ch);
						}
						break;
					}
					ch++;
				}
			}
			ContextMenu cm = UI.TryFindParent<ContextMenu>((DependencyObject)e.OriginalSource);
			if (cm != null) {
				cm.IsOpen = false;
			}
		}

        /// <summary>
        /// Sets the detector of every selected channel from the combo index, so the combo items
        /// must be in the order of the Detector values. The null check covers events raised during
        /// InitializeComponent, before _devices exists.
        /// </summary>
        private void Detector_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
			if (_devices != null) {
				System.Windows.Controls.ComboBox combo = sender as System.Windows.Controls.ComboBox;
				foreach (WalkTestDevice d in _devices) {
					int ch = 0;
					foreach (IWalkTestChannel channel in d.WalkTestChannels) {
						if (d.ChName.GetIsSelected(ch)) {
							d.Detector.SetDetector((Detector)combo.SelectedIndex, ch);
						}
						ch++;
					}
				}
				ContextMenu cm = UI.TryFindParent<ContextMenu>((DependencyObject)e.OriginalSource);
				if (cm != null) {
					cm.IsOpen = false;
				}
			}
			e.Handled = true;
		}

        /// <summary>
        /// Adds the channel's series to the chart and starts it with a point at (0, 0). Start
        /// clears all curves first, so each channel is added only once per run.
        /// </summary>
        private void InitializeCurve(Curve curve, SciChartSurface chart, WalkTestDevice device, IWalkTestChannel channel, string name, Color color, bool visible, bool line=true) {
			curve.Add(channel, new CurveData(name, (Style)Resources[CURVE_STYLE], channel, color, line));
			chart.RenderableSeries.Add(curve[channel].Series);
			curve[channel].Series.SeriesColor = color;
			curve[channel].Series.YAxisId = curve.YAxisId;				// Allows to share Y axis between series
			curve[channel].Data.Append(0, 0);
			curve[channel].Series.IsVisible = visible;
		}

        private void Start() {
		    if (_devices.Count > 0) {
		        ResetGraphs();
		        // The selected dwell item's tag is in milliseconds; a tag below
		        // DWELL_BASIC_TIME_MS picks sample mode.
		        int dwellTimeMs = Convert.ToInt32(((ComboBoxItem) cmbDwellTime.SelectedItem).Tag);
		        foreach (WalkTestDevice d in _devices) {
		            if (d.Visible) {
		                int ch = 0;
		                bool activateAutostatus = false;
		                // Only selected channels of visible devices get curves and are started;
		                // channels without a capability get no curve for that measure.
		                foreach (IWalkTestChannel channel in d.WalkTestChannels) {
		                    string logItemPrefix = $"{d.DeviceName} [{d.Serial}]\n";
		                    if (d.ChName.GetIsSelected(ch)) {
		                        logItemPrefix += channel.Name + "\n";
		                        InitializeCurve(_rssiA, chartRssi, d, channel, logItemPrefix + "RSSI-A", d.RssiA.GetColor(ch), d.RssiA.GetIsSelected(ch));
		                        InitializeCurve(_rssiB, chartRssi, d, channel, logItemPrefix + "RSSI-B", d.RssiB.GetColor(ch), d.RssiB.GetIsSelected(ch));
		                        InitializeCurve(_rssiSq, chartRssi, d, channel, logItemPrefix + "RF squelch", d.RssiSq.GetColor(ch), d.RssiSq.GetIsSelected(ch));
		                        if (channel.IsLinkQSupported) {
		                            InitializeCurve(_channelNoiseA, chartRssi, d, channel, logItemPrefix + "Noise-A", d.ChannelNoiseA.GetColor(ch), d.ChannelNoiseA.GetIsSelected(ch), false);
		                            InitializeCurve(_channelNoiseB, chartRssi, d, channel, logItemPrefix + "Noise-B", d.ChannelNoiseB.GetColor(ch), d.ChannelNoiseB.GetIsSelected(ch), false);
		                            InitializeCurve(_channelMargin, chartRssi, d, channel, logItemPrefix + "LKM", d.ChannelMargin.GetColor(ch), d.ChannelMargin.GetIsSelected(ch));
		                            InitializeCurve(_noiseSq, chartRssi, d, channel, logItemPrefix + "Noise squelch", d.NoiseSq.GetColor(ch), d.NoiseSq.GetIsSelected(ch));
                                }
		                        InitializeCurve(_modRms, chartMod, d, channel, logItemPrefix + "Mod.Rms", d.ModRms.GetColor(ch), d.ModRms.GetIsSelected(ch));
		                        if (channel.IsModPeakSupported) {
		                            InitializeCurve(_modPeak, chartMod, d, channel, logItemPrefix + "Mod.Peak", d.ModPeak.GetColor(ch), d.ModPeak.GetIsSelected(ch));
		                        }
		                        if (channel.IsTxBatterySupported) {
		                            InitializeCurve(_txBattery, chartBattery, d, channel, logItemPrefix + "TX battery", d.Battery.GetColor(ch), d.Battery.GetIsSelected(ch));
		                        }
		                        if (channel.IsPttSupported) {
		                            InitializeCurve(_ptt, chartBattery, d, channel, logItemPrefix + "PTT", d.Ptt.GetColor(ch), d.Ptt.GetIsSelected(ch));
		                        }
		                        if (ch == 0 && d.Device.IsDeviceBatterySupported) {
		                            InitializeCurve(_deviceBattery, chartBattery, d, channel, logItemPrefix + "Device battery", d.DeviceBattery.GetColor(ch), d.DeviceBattery.GetIsSelected(ch));
		                        }
                        
		                        channel.StartWalkTest(d.Detector.GetDetector(ch));
                        
		                        // Removing before adding leaves at most one subscription even
		                        // after repeated runs; in dwell mode the handler is only removed,
		                        // because the timer polls instead.
		                        if (dwellTimeMs >= DWELL_BASIC_TIME_MS) {
		                            channel.SampleDataReceived -= Channel_SampleDataReceived;
		                        } else {
		                            channel.SampleDataReceived -= Channel_SampleDataReceived;
		                            channel.SampleDataReceived += Channel_SampleDataReceived;
		                        }
		                        activateAutostatus = true;
		                        d.Status.SetStatus(ch, ChannelStatus.WalkTestRunning);
		                    } else if (!IsScanRunning(channel)) {
		                        d.Status.SetStatus(ch, ChannelStatus.Idle);
		                    }
		                    d.Started(ch, true);
		                    ch++;
		                }
		                // Autostatus is enabled once per device, and only when at least one of its
		                // channels started.
		                if (activateAutostatus) {
		                    ActivateAutoStatus(d.Device, true);
		                }
		            }
		        }
		        if (dwellTimeMs >= DWELL_BASIC_TIME_MS) {
		            // For example, 1000 ms gives a prescaler of 10, so a sample is taken every
		            // tenth tick, at 1.0 s, 2.0 s and so on.
		            _dwellPrescaler = dwellTimeMs / DWELL_BASIC_TIME_MS;
		            _dwellTimer.Start();
		        } else {
		            // In sample mode, time stamps come from this stopwatch rather than from the
		            // dwell timer ticks. The timer still runs for the clock text and stop time.
		            _sampleWatch.Restart();
		            _dwellPrescaler = 0;
		            _dwellTimer.Start();
		        }
		        _dwellTick = 0;
		        _execTime = 0;
		        _recordedTimes.Clear();
		        _stopTime = GetStopTime();
		        btnStart.Content = Resources["StopPath"];
		        IsRunning = true;
		    }
		}

        /// <summary>
        /// Raised for each sample pushed by a channel in sample mode. The time is taken from the
        /// stopwatch, and the plotting and scrolling run on the UI thread through
        /// Dispatcher.Invoke. Samples from devices not in the list are ignored.
        /// </summary>
        private void Channel_SampleDataReceived(object sender, SampleDataReceivedArgument e) {
		    WalkTestDevice device = _devices.FirstOrDefault( x => x.Device == e.Device);
		    if (device != null) {
		        _execTime = _sampleWatch.Elapsed.TotalSeconds;
                _recordedTimes.Add(_execTime);
                Dispatcher.Invoke(() => {
		            AddDataToGraph(device, e.Channel, e.Data);
		            if (_execTime > UserSettings.TimeWindowSize) {
		                if (UserSettings.IsTimeScrollEnabled) {
		                    chartRssi.XAxis.AnimateVisibleRangeTo(new DoubleRange(_execTime - UserSettings.TimeWindowSize, _execTime), X_SCROLL_TIME);
		                } else {
		                    chartRssi.XAxis.AnimateVisibleRangeTo(new DoubleRange(0, _execTime), X_SCROLL_TIME);
		                }
		            }
		        });
		    }
		}

        /// <summary>
        /// Stops devices that are visible or still have a running channel, so hidden devices do not
        /// keep running. StopWalkTest is called on every channel of those devices, and autostatus
        /// is released for each device with at least one channel.
        /// </summary>
        private void Stop() {
			if (_devices.Count > 0) {
				_dwellTimer.Stop();
                _sampleWatch.Stop();
                foreach (WalkTestDevice d in _devices) {
					if (d.Visible || d.WalkTestChannels.Cast<IWalkTestChannel>().Any(c => c.IsWalkTestRunning)) {
						bool deactivateAutostatus = false;
						int ch = 0;
						foreach (IWalkTestChannel channel in d.WalkTestChannels) {
							if (channel.IsWalkTestRunning) {
								// Running channels are put back to the None detector before
								// the walk test stops.
								channel.SendCmd_WriteRssiDetector(Detector.None);
								d.Status.SetStatus(ch, ChannelStatus.Idle);
							}
							channel.StopWalkTest();
							deactivateAutostatus = true;
							d.Started(ch, false);
							ch++;
						}
						if (deactivateAutostatus) {
							ActivateAutoStatus(d.Device, false);
						}
					}
				}
				btnStart.Content = Resources["PlayPath"];
				IsRunning = false;
				// Marks data as present, which enables Save and Clear; fixing the X axes stops
				// later auto-ranging from moving the finished chart.
				_areDataAvailable = true;
				chartRssi.XAxis.AutoRange = AutoRange.Never;
				chartMod.XAxis.AutoRange = AutoRange.Never;
				chartBattery.XAxis.AutoRange = AutoRange.Never;
			}
		}

        /// <summary>
        /// Each tick updates the elapsed clock and takes a sample when the tick count reaches the
        /// prescaler. It stops the run once the elapsed time reaches the stop time; for example, a
        /// 2 minute limit stops after 1200 ticks of 100 ms.
        /// </summary>
        private void OnDwellTimer_Tick(object sender, EventArgs e) {
		    _dwellTick++;
		    // This advances 0.1 s on every tick, whatever the prescaler, so the clock text updates
		    // every 100 ms while samples are taken less often. In sample mode the stopwatch gives
		    // the elapsed time instead.
		    if (_dwellPrescaler > 0) {
		        _execTime += (((double) DWELL_BASIC_TIME_MS) / 1000);
		    }
		    double elapsed = _dwellPrescaler > 0 ? _execTime : _sampleWatch.Elapsed.TotalSeconds;
		    TimeSpan time = TimeSpan.FromSeconds(elapsed);
		    txtExecTime.Text = $"{time.Hours:D2}:{time.Minutes:D2}:{time.Seconds:D2}";
		    // In sample mode the prescaler is zero and the tick count is at least 1 here, so this
		    // branch never runs and samples come only from the event.
		    if (_dwellTick == _dwellPrescaler) {
		        _recordedTimes.Add(_execTime);
		        UpdateGraph();
		        _dwellTick = 0;
		    }
		    if (_stopTime > 0 && elapsed >= _stopTime) {
		        Stop();
		    }
		}

        /// <summary>
        /// Appends the current data of every running channel at _execTime inside a suspended update
        /// of the RSSI chart. Once the time passes the window, the X axis either slides (window 60,
        /// time 75 shows 15..75) or widens to 0..time.
        /// </summary>
        private void UpdateGraph() {
		    using (chartRssi.SuspendUpdates()) {
		        foreach (WalkTestDevice d in _devices) {
		            foreach (IWalkTestChannel c in d.WalkTestChannels) {
		                if (c.IsWalkTestRunning) {
		                    AddDataToGraph(d, c, c.GetData());
		                }
		            }
		        }
		        if (_execTime > UserSettings.TimeWindowSize) {
		            if (UserSettings.IsTimeScrollEnabled) {
		                chartRssi.XAxis.AnimateVisibleRangeTo(new DoubleRange(_execTime - UserSettings.TimeWindowSize, _execTime), X_SCROLL_TIME);
		            } else {
		                chartRssi.XAxis.AnimateVisibleRangeTo(new DoubleRange(0, _execTime), X_SCROLL_TIME);
		            }
		        }
		    }
		}

        /// <summary>
        /// Appends one point per existing curve at _execTime. RSSI, noise and margin are clamped to
        /// -10..80, modulation to 0..150 and batteries to 0..100, so an RSSI of 95 is plotted as
        /// 80. Squelch levels come from the channel, not the sample, and the margin uses the larger
        /// of its A and B values.
        /// </summary>
        private void AddDataToGraph(WalkTestDevice device, IWalkTestChannel channel, WalkTestDataItem data) {
			if (_rssiA.ContainsKey(channel)) {
				_rssiA[channel].Data.Append(_execTime, ClampValue(data.RssiA, -10, 80));
			}
			if (_rssiB.ContainsKey(channel)) {
				_rssiB[channel].Data.Append(_execTime, ClampValue(data.RssiB, -10, 80));
			}
            if (_rssiSq.ContainsKey(channel)) {
                _rssiSq[channel].Data.Append(_execTime, (int)channel.GetRfSquelchLevel());
            }
            if (channel.IsLinkQSupported) {
				if (_channelNoiseA.ContainsKey(channel)) {
					_channelNoiseA[channel].Data.Append(_execTime, ClampValue(data.ChannelNoiseA, -10, 80));
				}
				if (_channelNoiseB.ContainsKey(channel)) {
					_channelNoiseB[channel].Data.Append(_execTime, ClampValue(data.ChannelNoiseB, -10, 80));
				}
				if (_channelMargin.ContainsKey(channel)) {
					_channelMargin[channel].Data.Append(_execTime, ClampValue(Math.Max(data.ChannelMarginA, data.ChannelMarginB), -10, 80));
				}
                if (_noiseSq.ContainsKey(channel)) {
                    _noiseSq[channel].Data.Append(_execTime, (int)channel.GetNoiseSquelchLevel());
                }
            }
			if (_modRms.ContainsKey(channel)) {
				_modRms[channel].Data.Append(_execTime, ClampValue(data.AudioDevRms, 0, 150));
			}
			if (channel.IsModPeakSupported && _modPeak.ContainsKey(channel)) {
				_modPeak[channel].Data.Append(_execTime, ClampValue(data.AudioDevPeak, 0, 150));
			}
			if (channel.IsTxBatterySupported && _txBattery.ContainsKey(channel)) {
				_txBattery[channel].Data.Append(_execTime, ClampValue(data.BatteryLevel, 0, 100));
			}
			if (channel.IsPttSupported && _ptt.ContainsKey(channel)) {
				_ptt[channel].Data.Append(_execTime, data.SubCarrier ? PTT_OFF : PTT_ON);
			}
			if (device.Device.IsDeviceBatterySupported && _deviceBattery.ContainsKey(channel)) {
				_deviceBattery[channel].Data.Append(_execTime, ClampValue(device.Device.DeviceBattery, 0, 100));
			}
		}

        /// <summary>
        /// Limits the value to min..max; for example (-15, -10, 80) gives -10 and (50, -10, 80)
        /// gives 50.
        /// </summary>
        private int ClampValue(int value, int min, int max) {
			if (value < min) {
				return min;
			} else if (value > max) {
				return max;
			} else {
				return value;
			}
		}

        /// <summary>
        /// The three channel kinds are checked in order; any other kind counts as not scanning.
        /// </summary>
        private bool IsScanRunning(IWalkTestChannel channel) {
			if (channel is IRemoteScanChannel) {
				return ((IRemoteScanChannel)channel).IsScanRunning;
			} else if (channel is RfRx) {
				return ((RfRx)channel).Status.Common.ScanRunning;
			} else if (channel is Rx) {
				return ((Rx)channel).Status.Common.ScanRunning;
			}
			return false;
		}

		public event PropertyChangedEventHandler PropertyChanged;
		public void OnPropertyChanged(string propertyName) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

        /// <summary>
        /// Every 500 ms, a scanning channel is disabled, deselected and marked as scanning. Other
        /// channels are re-enabled only while stopped and outside sample mode, where the selection
        /// handler controls enablement. Then command states are refreshed.
        /// </summary>
        private void OnCheckTimer_Tick(object sender, EventArgs e) {
			foreach (WalkTestDevice d in _devices) {
				int ch = 0;
				foreach (IWalkTestChannel channel in d.WalkTestChannels) {
					if (IsScanRunning(channel)) {
						d.ChName.SetIsEnabled(ch, false);
						d.ChName.SetIsSelected(ch, false);
						d.Status.SetStatus(ch, ChannelStatus.ScanRunning);
					} else {
						if (!IsRunning && (cmbDwellTime.SelectedIndex != 0)) {
							d.ChName.SetIsEnabled(ch, true);
						}
						if (!channel.IsWalkTestRunning) {
							d.Status.SetStatus(ch, ChannelStatus.Idle);
						}
                    }
                    ch++;
                }
            }
			CommandManager.InvalidateRequerySuggested();
		}

        private void AttachDeviceEvents() {
			foreach (WalkTestDevice d in _devices) {
				foreach (IWalkTestChannel c in d.WalkTestChannels) {
					c.TunedChannelParameterChanged += OnTunedChannelParameterChanged;
				}
			}
		}

        private void DetachDeviceEvents() {
			foreach (WalkTestDevice d in _devices) {
				foreach (IWalkTestChannel c in d.WalkTestChannels) {
					c.TunedChannelParameterChanged -= OnTunedChannelParameterChanged;
				}
			}
		}

        /// <summary>
        /// Runs on the UI thread, calling itself through Dispatcher.Invoke when raised elsewhere.
        /// It updates the row of the first channel that is the sender: its name, group and channel,
        /// and frequency.
        /// </summary>
        private void OnTunedChannelParameterChanged(object sender, EventArgs e) {
			if (!Dispatcher.CheckAccess()) {
				// The timer winthread may be different from the GUI one.
				Dispatcher.Invoke(() => {
					OnTunedChannelParameterChanged(sender, e);
				});
				return;
			}
			foreach (WalkTestDevice d in _devices) {
				int ch = 0;
				foreach (IWalkTestChannel c in d.WalkTestChannels) {
					if (c == sender) {
						d.ChName.SetName(ch, c.Name.Value);
						d.ChTuned.SetGrCh(ch, c.TunedChannel.Group, c.TunedChannel.Channel);
                        d.ChFreq.SetFreq(ch, c.TunedChannel.FreqHz);
                        return;
					}
					ch++;
				}
			}
		}

        /// <summary>
        /// Sends the wheel to the parent ScrollViewer; a positive Delta (wheel up) lowers the
        /// offset. The event is marked handled so the list view does not also scroll.
        /// </summary>
        private void LvwDevices_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
			ScrollViewer viewer = UI.TryFindParent<ScrollViewer>(lvwDevices);
			if (viewer != null) {
				viewer.ScrollToVerticalOffset(viewer.VerticalOffset - e.Delta);
			}
			e.Handled = true;
		}

        private void cmbDwellTime_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			// Entering sample mode clears every selection and shows its limits; leaving it
			// re-enables all channels that sample mode had disabled.
			if (cmbDwellTime.SelectedIndex == 0) {
				SetAllChannelsSelection(false);
				MyMessageBox.Show(
					"In sample Dwell mode please note the followings:\n\n" +
					"1. This feature is supported only by MRK980.\n" +
					"2. Only one single receiver can be selected.\n",
					MessageBoxButton.OK,
					MessageBoxImage.Warning
				);
			} else {
				if (_devices != null) {
					foreach (WalkTestDevice d in _devices) {
						for (int ch = 0; ch < d.WalkTestChannels.Count; ch++) {
							d.ChName.SetIsEnabled(ch, true);
						}
					}
				}
			}
		}

        private void SetAllChannelsSelection(bool select) {
			foreach (WalkTestDevice d in _devices) {
				for (int ch = 0; ch < d.WalkTestChannels.Count; ch++) {
					d.ChName.SetIsSelected(ch, select);
				}
			}
		}
	}
}
