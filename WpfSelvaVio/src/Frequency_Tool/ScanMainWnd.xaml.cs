/*
 * Drives the frequency scan window: it draws live and file traces on a SciChart surface, keeps a
 * colour per trace and reflects those colours in the colour pickers, and finds scan-capable
 * devices through a device plugin located by reflection. The constructor only sets up bindings,
 * timers, the marker menu and the command; Init, guarded so it runs once, builds every collection,
 * starts the timers and lays out the axes. A 100 ms timer then copies buffered source series into
 * the displayed series and, every fifth tick, switches the start button between play and stop to
 * match the scan state. Device discovery first stops any scan, then keeps only supported devices
 * and passes each one the frequency range covering all of them.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Input;
using System.Windows.Media;


using Wpf_SelvaVio.Frequency_Tool.ViewModels;

using SeldeVo;

using Abt.Controls.SciChart.Visuals.PointMarkers;
using Abt.Controls.SciChart.Model;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals;
using Abt.Controls.SciChart.Utility.Mouse;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Visuals.ChartModifiers;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using Abt.Controls.SciChart.Numerics.CoordinateCalculators;

using System.Windows.Threading;
using System.Reactive.Disposables;
using ReactiveUI;
using ReactiveUI.Wpf;
using System.Reflection;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.Tools;
using Microsoft.Win32;
using Wpf_SelvaVio.Classes;
using System.Windows.Documents;

namespace Wpf_SelvaVio.Frequency_Tool
{
	/// <summary>
	/// Logica di interazione per ScanMainWnd.xaml
	/// </summary>
	public partial class ScanMainWnd : ReactiveWindow<ScanMainWndViewModel>
	{
		private Settings _settings;
		/// <summary>
		/// Plain pass-through to _settings; setting it does not refresh anything in the window.
		/// </summary>
		public Settings Settings
		{
			get
			{
				return _settings;
			}
			set
			{
				_settings = value;
			}
		}
		private Dictionary<string, Color> _DataSeriesColors;
		/// <summary>
		/// Setting this merges in default colours for any trace key the new dictionary lacks and
		/// pushes the result to the pickers. Entries already present keep their colour.
		/// </summary>
		public Dictionary<string, Color> DataSeriesColors
		{
			get { return _DataSeriesColors; }
			set 
			{ 
				_DataSeriesColors = value;
				CompleteColors();
			}
		}
		/// <summary>
		/// Static, so every window shares the same command instance; each window binds its own
		/// handlers in the constructor.
		/// </summary>
		public static RoutedCommand ShowAll = new RoutedCommand();
		private ObservableCollection<ScanDeviceItem> _ListDevices = null;
		public string SelRegion = "Europe";
		/// <summary>
		/// Full scan range handed to InitGraph by Init; the initially visible X range is set
		/// separately there to 470–630 MHz.
		/// </summary>
		private double _StartFreqMHz = 170;
		private double _StopFreqMHz = 1200;
		private double _StartFreqVisMHz = 470;
		private double _StopFreqVisMHz = 1200;
		private List<string> log = null;
		private Region _region;
		private bool _isSelecting = false;
		private bool _isInitialized = false;
		private bool autosaveeverymin = false;
		private string sfileautosavepath = "";
		private readonly DispatcherTimer _AutoSaveTimer;

		//Marker
		private readonly MarkerList _markers;
		private ContextMenu _markerMenu = new ContextMenu();
		/// <summary>
		/// Drives the periodic chart refresh; it gets its 100 ms interval and Tick handler only in
		/// Init.
		/// </summary>
		private readonly DispatcherTimer _DifferenceTimer;
		private bool _precScanRunning = false;
		/// <summary>
		/// Divisor for the tick counter: with 5 and a 100 ms timer, the button-state check in
		/// EvidenceChanges runs about every 500 ms.
		/// </summary>
		private int NumActions = 1;
		private int ActionToDo;
		private List<object> _LineDataSeries = null;
		private List<object> _OverviewDataSeries = null;
		private List<object> _fileLineDataSeries = null;
		private List<object> _fileOverviewDataSeries = null;
		/// <summary>
		/// Maps each displayed series (key) to the buffer it mirrors (value); Refresh copies the
		/// whole value into the key on every tick.
		/// </summary>
		private Dictionary<XyDataSeries<double, double>, XyDataSeries<double, double>> _MatchingLineDataSeries = null;
		//to show the last scanned data without overwrite
		private List<object> _LastDataLineDataSeries = null;
		/// <summary>
		/// Same pairing, but the displayed series gets only the last point of its buffer, so the
		/// newest sample shows on its own.
		/// </summary>
		private Dictionary<XyDataSeries<double, double>, XyDataSeries<double, double>> _MatchingLastDataLineDataSeries = null;

		private bool _ZoomStarted = false;
		private System.Windows.Point _ptSciChartMousePosition;

		private double _MinY = -10;
		private double _MaxY = 90;
		private int _lastMarkerBandwidth;
        private bool _ScanContinuously;

        public ScanMainWnd()
		{
            InitializeComponent();
            ViewModel = new ScanMainWndViewModel();

            // Set up bindings
            this.WhenActivated(d =>
            {
                // Each binding is disposed with the activation scope, so it is released when the
                // window deactivates and recreated on the next activation.
                this.OneWayBind(ViewModel, vm => vm.IsScanFileLoaded, v => v.expScanFile.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.IsScanFileDataExpanded, v => v.expScanFile.IsExpanded).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.ScanFileName, v => v.txtFileScanName.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.ScanFileFullPathName, v => v.txtFileScanName.ToolTip).DisposeWith(d);
            });

            // Both timers run on this window's dispatcher, so their Tick handlers execute on the
            // UI thread.
            _DifferenceTimer = new DispatcherTimer(DispatcherPriority.Background, this.Dispatcher);
			_AutoSaveTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, this.Dispatcher);
			_markers = new MarkerList();
			InitializeMarkerMenu();

			CommandBindings.Add(new CommandBinding(ShowAll, ShowAll_Executed, ShowAll_Enabled));
        }

		private void Init()
		{
			// Makes Init idempotent; a second call leaves timers, handlers and series untouched,
			// so Tick handlers are not attached twice.
			if (_isInitialized) return;
			_isInitialized = true;

			log = new List<string>();
			_MatchingLineDataSeries = new Dictionary<XyDataSeries<double, double>, XyDataSeries<double, double>>();
			_MatchingLastDataLineDataSeries = new Dictionary<XyDataSeries<double, double>, XyDataSeries<double, double>>();

			// The dictionary may already have been supplied through the DataSeriesColors setter
			// before Init; only a missing one is replaced with an empty one.
			_DataSeriesColors = _DataSeriesColors ?? new Dictionary<string, Color>();
			CompleteColors();

			stpAutosave.Visibility = Visibility.Visible;
			chkAutosave.Visibility = Visibility.Visible;


			_ListDevices = new ObservableCollection<ScanDeviceItem>();
			lvwDevices.ItemsSource = _ListDevices;
			_LineDataSeries = new List<object>();
			_OverviewDataSeries = new List<object>();
			_LastDataLineDataSeries = new List<object>();
			_fileLineDataSeries = new List<object>();
			_fileOverviewDataSeries = new List<object>();

			// 100 ms refresh interval and a one-minute autosave interval.
			_DifferenceTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
			_AutoSaveTimer.Interval = new TimeSpan(0, 0, 1, 0, 0);
			_AutoSaveTimer.Tick += _AutoSaveTimer_Tick;
			_AutoSaveTimer.Start();


			// Set before the difference timer starts so the first ticks already use the divisor of
			// 5.
			NumActions = 5;
			_DifferenceTimer.Tick += HandleAnimationTick;
			_DifferenceTimer.Start();


			_ScanContinuously = true;

			// The first axes are cast to NumericAxis, so the XAML must define numeric axes at
			// index 0.
			NumericAxis YAxis = (NumericAxis)sciChart.YAxes[0];
			YAxis.DrawMinorTicks = false;
			YAxis.DrawMinorGridLines = false;
			YAxis.TextFormatting = "0";
			YAxis.AxisTitle = "dBµV";
			YAxis.VisibleRange = new DoubleRange(0, 70);

			NumericAxis XAxis = (NumericAxis)sciChart.XAxes[0];
			XAxis.DrawMinorTicks = false;
			XAxis.DrawMinorGridLines = false;
			XAxis.TextFormatting = "0.00";
			XAxis.VisibleRange = new DoubleRange(470, 630);
			XAxis.AxisTitle = "MHz";
			double startFreqMHz = _StartFreqMHz;
			double stopFreqMHz = _StopFreqMHz;
			// All series lists and the chart are emptied before InitGraph so it starts from a
			// blank surface.
			sciChart.RenderableSeries.Clear();
			_LineDataSeries.Clear();
			_OverviewDataSeries.Clear();
			_fileLineDataSeries.Clear();
			_fileOverviewDataSeries.Clear();
			_LastDataLineDataSeries.Clear();
			// The same start and stop frequencies are passed twice, so the graph and overview
			// begin with identical ranges.
			InitGraph(-10, 70, startFreqMHz, stopFreqMHz, startFreqMHz, stopFreqMHz);
			InitializeChTv();

			sciChart.Rendered += OnSciChartRendered;
		}

		void _AutoSaveTimer_Tick(object sender, EventArgs e)
		{
			// Saves only while a scan is running and the autosave option is on; with the
			// one-minute interval this saves at most once per minute.
			if (IsScanRunning() && autosaveeverymin)
			{
				AutoSave1Min();
			}
		}

		/// <summary>
		/// Adds a default colour for each live and file trace whose key, the checkbox control's
		/// Name, is missing, then refreshes pickers and series. Any exception, including one from a
		/// null dictionary, is logged and not rethrown.
		/// </summary>
		private void CompleteColors()
		{
			try
			{
				if (!_DataSeriesColors.ContainsKey(chkMaxRssa.Name))
				{
					_DataSeriesColors.Add(chkMaxRssa.Name, Colors.LightSkyBlue);
				}
				if (!_DataSeriesColors.ContainsKey(chkMaxRssb.Name))
				{
					_DataSeriesColors.Add(chkMaxRssb.Name, Colors.LightGreen);
				}
				if (!_DataSeriesColors.ContainsKey(chkRssa.Name))
				{
					_DataSeriesColors.Add(chkRssa.Name, Colors.Cyan);
				}
				if (!_DataSeriesColors.ContainsKey(chkRssb.Name))
				{
					_DataSeriesColors.Add(chkRssb.Name, Colors.LawnGreen);
				}
				if (!_DataSeriesColors.ContainsKey(chkRssab.Name))
				{
					_DataSeriesColors.Add(chkRssab.Name, Colors.White);
				}
				if (!_DataSeriesColors.ContainsKey(fileMaxRssa.Name))
				{
					_DataSeriesColors.Add(fileMaxRssa.Name, Color.FromArgb(175, 00, 00, 255));
				}
				if (!_DataSeriesColors.ContainsKey(fileMaxRssb.Name))
				{
					_DataSeriesColors.Add(fileMaxRssb.Name, Color.FromArgb(175, 00, 255, 00));
				}
				if (!_DataSeriesColors.ContainsKey(fileRssa.Name))
				{
					_DataSeriesColors.Add(fileRssa.Name, Color.FromArgb(175, 00, 00, 255));
				}
				if (!_DataSeriesColors.ContainsKey(fileRssb.Name))
				{
					_DataSeriesColors.Add(fileRssb.Name, Color.FromArgb(175, 00, 255, 00));
				}
				if (!_DataSeriesColors.ContainsKey(fileRssab.Name))
				{
					_DataSeriesColors.Add(fileRssab.Name, Color.FromArgb(175, 255, 00, 00));
				}

				InitColors();
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, System.Reflection.MethodInfo.GetCurrentMethod().Name);
			}
		}
		private bool _considerChangeColor = true;
		/// <summary>
		/// Copies stored colours into the matching pickers, then applies each stored colour to its
		/// series through InitSeriercolor.
		/// </summary>
		private void InitColors()
		{
			// Cleared while the pickers are set from code; restored at the end even after a logged
			// exception, because the catch does not rethrow.
			_considerChangeColor = false;
			try
			{
				if (_DataSeriesColors.ContainsKey(chkMaxRssa.Name))
				{
					clrchkMaxRssa.SelectedColor = _DataSeriesColors[chkMaxRssa.Name];
				}
				if (_DataSeriesColors.ContainsKey(chkMaxRssb.Name))
				{
					clrchkMaxRssb.SelectedColor = _DataSeriesColors[chkMaxRssb.Name];
				}
				if (_DataSeriesColors.ContainsKey(chkRssa.Name))
				{
					clrchkRssa.SelectedColor = _DataSeriesColors[chkRssa.Name];
				}
				if (_DataSeriesColors.ContainsKey(chkRssb.Name))
				{
					clrchkRssb.SelectedColor = _DataSeriesColors[chkRssb.Name];
				}
				if (_DataSeriesColors.ContainsKey(chkRssab.Name))
				{
					clrchkRssab.SelectedColor = _DataSeriesColors[chkRssab.Name];
				}
				if (_DataSeriesColors.ContainsKey(fileMaxRssa.Name))
				{
					clrfileMaxRssa.SelectedColor = _DataSeriesColors[fileMaxRssa.Name];
				}
				if (_DataSeriesColors.ContainsKey(fileMaxRssb.Name))
				{
					clrfileMaxRssb.SelectedColor = _DataSeriesColors[fileMaxRssb.Name];
				}
				if (_DataSeriesColors.ContainsKey(fileRssa.Name))
				{
					clrfileRssa.SelectedColor = _DataSeriesColors[fileRssa.Name];
				}
				if (_DataSeriesColors.ContainsKey(fileRssb.Name))
				{
					clrfileRssb.SelectedColor = _DataSeriesColors[fileRssb.Name];
				}
				if (_DataSeriesColors.ContainsKey(fileRssab.Name))
				{
					clrfileRssab.SelectedColor = _DataSeriesColors[fileRssab.Name];
				}

				foreach (KeyValuePair<string, Color> kvp in _DataSeriesColors)
				{
					InitSeriercolor(kvp.Key);
				}
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, System.Reflection.MethodInfo.GetCurrentMethod().Name);
			}
			_considerChangeColor = true;
		}

		private void HandleAnimationTick(object sender, EventArgs e)
		{
				EvidenceChanges();
		}
		private void OnSciChartRendered(object sender, EventArgs e)
		{
		}

		private void Refresh()
		{
			// SuspendUpdates batches every Clear/Append below into one redraw when the using block
			// ends.
			using (sciChart.SuspendUpdates())
			{
				try
				{
					foreach (KeyValuePair<XyDataSeries<double, double>, XyDataSeries<double, double>> kvp in _MatchingLineDataSeries)
					{
						// Each displayed series is cleared and refilled with the full contents of
						// its source buffer, not appended incrementally.
						kvp.Key.Clear();
						kvp.Key.Append(kvp.Value.XValues, kvp.Value.YValues);
					}
                }
				catch (Exception err)
				{
					Log.WriteStringToLog(err, System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
				// A separate try block, so a failure while copying the full series does not skip
				// the last-point series.
				try
				{
					// x and y live outside the loop, so when a source is empty the point appended
					// is the one taken from the previous pair, or (0, 0) for the first pair.
					double x = 0;
					double y = 0;
					foreach (KeyValuePair<XyDataSeries<double, double>, XyDataSeries<double, double>> kvp in _MatchingLastDataLineDataSeries)
					{
						kvp.Key.Clear();
						if (kvp.Value.XValues.Count > 0)
						{
							x = kvp.Value.XValues[kvp.Value.XValues.Count - 1];
						}
						if (kvp.Value.YValues.Count > 0)
						{
							y = kvp.Value.YValues[kvp.Value.YValues.Count - 1];
						}
						kvp.Key.Append(x, y);
					}
				}
				catch (Exception err)
				{
					Log.WriteStringToLog(err, System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}

		private void EvidenceChanges()
		{
			// Timer ticks already arrive on the UI thread; calls from other threads are marshalled
			// synchronously with Invoke and re-enter this method.
			if (!Dispatcher.CheckAccess())
			{
				this.Dispatcher.Invoke(new Action(() =>
				  {
					  EvidenceChanges();
				  }));
			}
			else
			{
                try
				{
                    Refresh();
					// Example: ActionToDo 1 to 4 gives a remainder above 0 and returns after the
					// refresh; at 5 the remainder is 0 and the button check runs.
					ActionToDo++;
					if (ActionToDo % NumActions > 0) return;

					bool scanRunning = IsScanRunning();
					if (!scanRunning)
					{
						// Content is compared by reference with the shared resource, so the
						// controls are switched only on a real transition, not on every check.
						if (btnStart.Content == this.Resources["StopPath"])
						{
							btnStart.Content = this.Resources["PlayPath"];
							EnableControlsForScan(true);
						}
					}
					else
					{
						if (btnStart.Content == this.Resources["PlayPath"])
						{
							btnStart.Content = this.Resources["StopPath"];
							EnableControlsForScan(false);
						}
					}
					_precScanRunning = scanRunning;
				}
				catch (Exception err)
				{
					Log.WriteStringToLog(err, System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}

		private void OnOverviewSurfaceLoaded(object sender, RoutedEventArgs e)
		{
			OverviewSurface.ZoomExtents();
		}
		private string GetDeviceSerialName(WDevice device)
		{
			// Produces "model name [serial]", used as the prefix of device log lines.
			return WDevice.GetDeviceModelName(device.DeviceModel) + " [" + device.Serial + "]";
		}

		void AddToLog(string msg, string type)
		{
			// Entries take the form "type: message"; log is created only in Init.
			log.Add(type + ": " + msg );
		}
		void AddDeviceLog(WDevice device, string msg, string type)
		{
			string msgComplete = GetDeviceSerialName(device) + ": ";
			msgComplete += msg;
			AddToLog(msgComplete, type);
		}

		/// <summary>
		/// Returns the union of all supported devices' ranges in Hz. Example: 170–960 MHz and
		/// 470–790 MHz give (170000000, 960000000). With no supported device it returns
		/// (int.MaxValue, int.MinValue); on an exception it returns null.
		/// </summary>
		private Tuple<int, int> CalcRangeDevicesConnected(List<WDevice> ListConnected)
		{
			try
			{
				int minFreq = int.MaxValue;
				int maxFreq = int.MinValue;
				for (int i = 0; i < ListConnected.Count; i++)
				{
					int minFreqDev;
					int maxFreqDev;
					// The remote-scan interface is checked first, so it takes precedence over the
					// model-specific branches.
					if (ListConnected[i].MainProcessor is IRemoteScanDevice remoteScanDevice)
					{
						minFreqDev = remoteScanDevice.RemoteScanRanges.MinFreqHz;
						maxFreqDev = remoteScanDevice.RemoteScanRanges.MaxFreqHz;
					}
					else if (ListConnected[i].DeviceModel == WDevice.Device.MCR42)
					{
						// These models report MHz from receiver Rx1, converted here to Hz to match
						// the other branches.
						minFreqDev = ((SeldeVo.MCR42.MCR42)ListConnected[i]).GetReceiver(SeldeVo.MCR42.TIProc.RX.Rx1).Config.MinFreqMHz * 1000000;
						maxFreqDev = ((SeldeVo.MCR42.MCR42)ListConnected[i]).GetReceiver(SeldeVo.MCR42.TIProc.RX.Rx1).Config.MaxFreqMHz * 1000000;
					}
					else if (ListConnected[i].DeviceModel == WDevice.Device.MCR4206)
					{
						minFreqDev = ((SeldeVo.MCR42.MCR42)ListConnected[i]).GetReceiver(SeldeVo.MCR42.TIProc.RX.Rx1).Config.MinFreqMHz * 1000000;
						maxFreqDev = ((SeldeVo.MCR42.MCR42)ListConnected[i]).GetReceiver(SeldeVo.MCR42.TIProc.RX.Rx1).Config.MaxFreqMHz * 1000000;
					}
					else if ((ListConnected[i].DeviceModel == WDevice.Device.MRK950)|| (ListConnected[i].DeviceModel == WDevice.Device.MRK960))
					{
						minFreqDev = ((SeldeVo.MRK9x0.FSProc)ListConnected[i].MainProcessor).ChMemValidationData.MinFreqHz;
						maxFreqDev = ((SeldeVo.MRK9x0.FSProc)ListConnected[i].MainProcessor).ChMemValidationData.MaxFreqHz;
					}
					else
					{
						// Unsupported devices do not affect the range.
						continue;
					}

					if (minFreq > minFreqDev)
					{
						minFreq = minFreqDev;
					}
					if (maxFreq < maxFreqDev)
					{
						maxFreq = maxFreqDev;
					}
				}
				return new Tuple<int, int>(minFreq, maxFreq);
			}
			catch (Exception err)
			{
				Log.WriteStringToLog(err, System.Reflection.MethodInfo.GetCurrentMethod().Name);
			}
			return null;
		}
		private void GetDevices(List<WDevice.Device> searchingDevices)
		{
			// A null or empty selection does nothing, not even stopping the scan.
			if (searchingDevices != null && searchingDevices.Count > 0)
			{
				StopScan();
				_ListDevices.Clear();
				List<WDevice> compatibleDevices = null;
				List<WDevice> connectedDevices = null;
				// Only the first type in the entry assembly implementing IPluginDeviceDataExchange
				// is used. It is created through its parameterless constructor.
				foreach (Type type in Assembly.GetEntryAssembly().GetTypes())
				{
					if (type.GetInterface(typeof(IPluginDeviceDataExchange).Name) != null)
					{
						IPluginDeviceDataExchange device = Activator.CreateInstance(type) as IPluginDeviceDataExchange;
						//We need a list of devices which know the possible firmware transfer configuration
						compatibleDevices = device.GetUpgradableDevices(searchingDevices);
						connectedDevices = device.GetConnectedDevices(searchingDevices);
						break;
					}
				}
				//We have finished to find connected(actually alive) devices
				if (connectedDevices != null)
				{
					// Exclusions are collected first and removed afterwards, because removing from
					// connectedDevices inside its own foreach would throw
					// InvalidOperationException.
					List<WDevice> DevicesExcluded = new List<WDevice>();
					//We will add only devices which we are working with this application
					foreach (WDevice device in connectedDevices)
					{
						if (device.MainProcessor is IRemoteScanDevice scanDevice)
						{
							if (!scanDevice.IsScanSupported)
							{
								DevicesExcluded.Add(device);
							}
						}
						else if (device.DeviceModel == WDevice.Device.MCR42 || 
								device.DeviceModel == WDevice.Device.MCR4206 ||
								device.DeviceModel == WDevice.Device.MRK950 ||
								device.DeviceModel == WDevice.Device.MRK960)
						{
							//Device is supported
						}
						else
						{
							DevicesExcluded.Add(device);
						}
					}
					foreach (WDevice device in DevicesExcluded)
					{
						connectedDevices.Remove(device);
					}
					Tuple<int, int> rangeFreq = CalcRangeDevicesConnected(connectedDevices);
					// Rejects both a null result and the empty (MaxValue, MinValue) range, so
					// devices are processed only when the range is valid.
					if (rangeFreq != null && rangeFreq.Item1 < rangeFreq.Item2)
					{
						for (int i = 0; i < connectedDevices.Count; i++)
						{
							ProcessDeviceFounded(connectedDevices[i],
								rangeFreq.Item1, rangeFreq.Item2,
								WDevice.GetIConnection(connectedDevices[i]).ConnectionData);
						}
					}
				}
				// Handlers are attached to every item now in the device list, which was cleared at
				// the start of this method.
				foreach (ScanDeviceItem dev in _ListDevices)
				{
					dev.SoloPressed += ScanMainWnd_SoloPressed;
					dev.RevertSoloPressed += ScanMainWnd_RevertSoloPressed;
					dev.HidePressed += ScanMainWnd_HidePressed;
				}

				// Connections are started and controls enabled even when no device was found.
				StartAllConnections();
				EnableControlsBeforeScan();
				if (connectedDevices == null || connectedDevices.Count == 0)
				{
					// The import warning appears only when no device is connected but the plugin
					// reports compatible ones.
					if (compatibleDevices != null && compatibleDevices.Count > 0)
					{
						MessageBox.Show("You have to import the devices from \"Discovery Devices\"",
							"Warning",
							MessageBoxButton.OK,
							MessageBoxImage.Warning);
					}
				}
			}
		}
		private void BtnFindDevices_Click(object sender, EventArgs e)
		{
			DeviceSearchWnd deviceSearchWnd = new DeviceSearchWnd()
			{
				AllowedDevices = PluginMgr.GetFreqScanDevices(),
				Owner = this,
				ShowInTaskbar = false,
				WindowStartupLocation = WindowStartupLocation.CenterOwner,
			};
			// The dialog is modal; the search result is used only when it returns true.
			if ((bool)deviceSearchWnd.ShowDialog())
			{
				GetDevices(deviceSearchWnd.SelectedDevices);
			}
		}
	}
}
