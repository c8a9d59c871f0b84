/*
 * Builds and runs a settings window for one device: a tree of settings pages on the left and, on
 * the right, the selected page's per-channel controls laid out side by side. Window_Loaded only
 * starts a 20 ms one-shot timer, so the window can appear before Load runs InitSettings.
 * InitSettings appends page descriptors to Settings according to the interfaces the device
 * implements. It then creates the controls by reflection from type names, wires their events,
 * builds the tree and starts a 500 ms timer that polls the visible controls for changes. Selecting
 * a node shows that descriptor's controls, and Apply and Revert walk the headers, common headers
 * and settings. The shared _controlEnabled flag follows the slave control mode and gates the grids
 * and buttons; Window_Unloaded detaches the handlers and releases the lists.
 */
using Log.Core;
using LogViewer.Core;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using Wpf_SelvaVio.Plugin.ViewModels;
using SeldeVo;
using SeldeVo.Alarms;
using Norberio.RemoteControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Threading.Tasks;
using Wpf_SelvaVio.Services;
using Wpf_SelvaVio.Views;
using ReactiveUI;

namespace Wpf_SelvaVio.Plugin
{
	public partial class DeviceSettingsWnd : ReactiveWindow<DeviceSettingsWindowViewModel>
	{
		/// <summary>
		/// Period of the change-evidence timer, and also the delay Apply waits after writing before
		/// it asks the main processor to save all parameters.
		/// </summary>
		private const Int32 CHECK_DIFFERENCES_TIME_MS = 500;

		/// <summary>
		/// Bound in BindApplicationCommands; both commands can execute only once the main
		/// processor's browse data reports Browsed.
		/// </summary>
		public static RoutedCommand LoadSettings = new RoutedCommand();
		public static RoutedCommand SaveSettings = new RoutedCommand();

		/// <summary>
		/// Raised by UpdateTreeNodeNames for each descriptor with NameCanChange; the string the
		/// handler returns becomes both the descriptor header and the node header.
		/// </summary>
		public event UpdateTreeNodeNameEventHandler UpdateTreeNodeNameRequired;
		/// <summary>
		/// Raised for each tree node whose descriptor is in Settings; the handler may change the
		/// descriptor's IsEnabled, which is then copied onto the node.
		/// </summary>
		public event UpdateTreeNodeEnableEventHandler UpdateTreeNodeEnableRequired;

		/// <summary>
		/// Type name of the per-channel header control, resolved with Type.GetType; it must be set
		/// before loading whenever a descriptor has HasChHeader, or InitSettings asserts.
		/// </summary>
		public   String                      HeaderTypeName;
		/// <summary>
		/// Page of the MASTER REMOTE CONTROL node; a model with a remote page of its own sets it.
		/// </summary>
		public   String                      RemoteSettingsTypeName = "Wpf_SelvaVio.Plugin.Remote.DeviceRemoteSettings";
		/// <summary>
		/// Indexed by ChMemViewData.ViewIndex, so valid indexes are 0 and 1; a slot stays null
		/// until its view window opens and is reset when that window closes.
		/// </summary>
		protected ChMemViewWnd[]             _chViewWnd = new ChMemViewWnd[2];                         // create one for each available ChMemViewWnd
		/// <summary>
		/// Starts at 800 by 600 and is overwritten with the size of the last closed view window, so
		/// the next one reopens at that size.
		/// </summary>
		protected Double                     _chMemWidth;                         // ChMem visualization window Width
		protected Double                     _chMemHeight;                        // ChMem visualization window Height

		/// <summary>
		/// Channel count used for the LOG page, one control per channel; read when InitSettings
		/// builds the descriptors.
		/// </summary>
		public Int32                         ChannelsNum;

		/// <summary>
		/// Descriptor order is tree order: CreateTreeView walks it front to back, so a child
		/// descriptor must come after its parent.
		/// </summary>
		public DeviceSettingsList            Settings { get; private set; }
		public WDevice                       Device { get; set; }

		/// <summary>
		/// One header control per channel in channel order, so ShowSetting can index it with a
		/// setting's ChIndex; a new list is made for each descriptor with HasChHeader.
		/// </summary>
		private List<DeviceSetting>          Headers;
		/// <summary>
		/// Every control InitSettings creates, including headers and common headers; the change
		/// timer polls this list and teardown walks it.
		/// </summary>
		private List<DeviceSetting>          DeviceSettings;
		protected System.Windows.Threading.DispatcherTimer _timerCheckDifferences;
		/// <summary>
		/// Descriptor whose controls are in the grid now; HideSettings, redraw requests and slave
		/// mode updates act on it.
		/// </summary>
		private DeviceSettingsDescr          _shownSettingsDescriptor;
		/// <summary>
		/// Set to false in monitoring-only and limited-access slave modes, which disables the grids
		/// and Apply/Revert except on descriptors with IsAlwaysEnabled.
		/// </summary>
		private Boolean                      _controlEnabled;
        /// <summary>
        /// Minimum width given to every setting column in ShowSetting.
        /// </summary>
        public Double MultipleColumnMinWidth { get; set; }

        public DeviceSettingsWnd() : base()
		{
			InitializeComponent();

			ViewModel = new DeviceSettingsWindowViewModel();

			_controlEnabled = true;
			_chMemWidth = 800;
			_chMemHeight = 600;
			Settings = new DeviceSettingsList();
			DeviceSettings = new List<DeviceSetting>();

			// Bound to this window's dispatcher, so ticks run on the UI thread and may touch the
			// controls directly.
			_timerCheckDifferences = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal, this.Dispatcher);
			_timerCheckDifferences.Interval = new TimeSpan(0, 0, 0, 0, CHECK_DIFFERENCES_TIME_MS);
			_timerCheckDifferences.Tick += new EventHandler(ParamChangeEvidenceTick);

			// Commands are bound in the constructor so the buttons can query CanExecute as soon as
			// they exist.
			BindApplicationCommands();

			// One-shot timer: its tick stops it and runs Load, deferring page creation until after
			// the window has opened.
			_tmrLoad = new System.Windows.Threading.DispatcherTimer();
			_tmrLoad.Interval = TimeSpan.FromMilliseconds(20);
			_tmrLoad.Tick += TmrLoad_Tick;
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			IconHelper.RemoveIcon(this);
		}

		private void Window_Loaded(Object sender, RoutedEventArgs e)
		{
			// Device must be assigned by the creator before the window loads; Load and the command
			// handlers use it without null checks.
			ExceptionHandler.Assert(Device != null, "");

			// ho aggiunto questo meccanismo per permettere alla finestra di aprirsi mentre i parametri vengono caricati, prima bloccava.
			_tmrLoad.Start();
		}

		private System.Windows.Threading.DispatcherTimer _tmrLoad;
		private void TmrLoad_Tick(object sender, EventArgs e)
		{
			// Stopping first makes the tick run Load exactly once.
			_tmrLoad.Stop();
			Load();
		}

		private void Load()
		{
			// Wait cursor while every page is built; InitSettings catches its own exceptions, so
			// the reset at the end is still reached.
			Mouse.OverrideCursor = Cursors.Wait;

			String cname = WDevice.GetCommercialName(Device.DeviceModel);
			// Title is "commercial name - serial".
			Title = String.Format("{0} - {1}", cname, Device.Serial.Value);

			// Lets a slave control mode change update enablement while the window is open; removed
			// again in Window_Unloaded.
			Device.PropertyChanged += OnDevice_PropertyChanged;

			InitSettings();

			// The load/save buttons are shown only for ISettingsDevice, because the command
			// handlers cast Device to that interface.
			if (Device is ISettingsDevice)
			{
				btnLoadConfig.Visibility = Visibility.Visible;
				btnSaveConfig.Visibility = Visibility.Visible;
				((ISettingsDevice)Device).SettingsWriteCompleted += DeviceSettingsWnd_SettingsWriteCompleted;
			}
			else
			{
				btnLoadConfig.Visibility = Visibility.Collapsed;
				btnSaveConfig.Visibility = Visibility.Collapsed;
			}

			Mouse.OverrideCursor = null;
		}

		private void DeviceSettingsWnd_SettingsWriteCompleted(object sender, EventArgs e)
		{
			// The device may raise this on another thread; the call is replayed synchronously on
			// the UI thread before the message box is shown.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke((Action)(() => { DeviceSettingsWnd_SettingsWriteCompleted(sender, e); }));
				return;
			}

			MyMessageBox.Show(this, "Settings data written on target.", MessageBoxButton.OK, MessageBoxImage.Information);
		}

		private void Window_Unloaded(Object sender, RoutedEventArgs e)
		{
			// Removes the handlers InitSettings wired, so the setting controls stop calling back
			// into this window.
			foreach (DeviceSetting ds in DeviceSettings)
			{
				ds.DetachEvents();
				ds.ChMemShowRequired -= OnSettings_ChMemShowRequired;
				ds.Activity -= OnSettings_Activity;
				ds.TreeViewUpdateRequired -= OnSettings_TreeViewUpdateRequired;
				ds.WindowRedrawRequired -= OnSettings_WindowRedrawRequired;
				ds.TreeViewEnableRequired -= OnSetting_TreeViewEnableRequired;
			}
			if (Headers != null)
				foreach (DeviceSetting ds in Headers)
				{
					ds.DetachEvents();
					ds.ChMemShowRequired -= OnSettings_ChMemShowRequired;
					ds.Activity -= OnSettings_Activity;
					ds.TreeViewUpdateRequired -= OnSettings_TreeViewUpdateRequired;
					ds.WindowRedrawRequired -= OnSettings_WindowRedrawRequired;
					ds.TreeViewEnableRequired -= OnSetting_TreeViewEnableRequired;
				}

			// The lists are set to null, so the window cannot rebuild or show pages after
			// unloading.
			if (Settings != null)
			{
				Settings.Clear();
				Settings = null;
			}
			if (DeviceSettings != null)
			{
				DeviceSettings.Clear();
				DeviceSettings = null;
			}
			if (Headers != null)
			{
				Headers.Clear();
				Headers = null;
			}
			tvwSettings.SelectedItemChanged -= OnSettings_ViewChanged;
			tvwSettings.Items.Clear();

			// The timer is stopped before its handler is removed, so no tick reaches the cleared
			// DeviceSettings list.
			_timerCheckDifferences.Stop();
			_timerCheckDifferences.Tick -= new EventHandler(ParamChangeEvidenceTick);

			if (Device != null)
			{
				Device.PropertyChanged -= OnDevice_PropertyChanged;
				if (Device is ISettingsDevice)
				{
					((ISettingsDevice)Device).SettingsWriteCompleted -= DeviceSettingsWnd_SettingsWriteCompleted;
				}
			}
		}

		/// <summary>
		/// Appends the built-in pages after any descriptors already in Settings, then creates
		/// controls for every descriptor. Only DeviceSettings is cleared here, so Settings must be
		/// cleared before a second call, as RecreateTreeNodes does.
		/// </summary>
		private void InitSettings()
		{
			try
			{
				DeviceSettings.Clear();

				if (Device is IRemotableDevice)
				{
					IRemotableDevice rd = (IRemotableDevice)Device;

					// SLAVE CONTROL - PRESENT ONLY ON SLAVE REMOTE CONTROLLED DEVICES
					if (rd.SlaveControlMode != SlaveControlMode.None)
					{
						panelRemote.Visibility = Visibility.Visible;
						_txtRemoteControlMode.Text = "SLAVE CONTROL: ";
						switch (rd.SlaveControlMode)
						{
							case SlaveControlMode.Monitoring:
								_txtRemoteControlMode.Text += "monitoring only";
								_controlEnabled = false;
								break;

							case SlaveControlMode.Control:
								_txtRemoteControlMode.Text += "full access";
								_controlEnabled = true;
								break;

							case SlaveControlMode.CustomControl:
								_txtRemoteControlMode.Text += "limited access";
								_controlEnabled = false;
								break;
						}

						// IsAlwaysEnabled keeps this page's grids and Apply/Revert buttons usable
						// even when _controlEnabled is false.
						Settings.Add(new DeviceSettingsDescr()
						{
							Header = "SLAVE REMOTE CONTROL",
							Title = "Device Slave remote control configuration",
							TypeName = "Wpf_SelvaVio.Plugin.Remote.SlaveDeviceSettings",
							Level = 0,
							ChannelsNum = 1,
							EnableApply = false,
							EnableRevert = false,
							IsAlwaysEnabled = true
						});
					}
					// MASTER CONTROL - PRESENT ONLY ON DEVICES CONTROLLABLE REMOTELY (EXCLUDE CUSTOM TRANSMITTERS)
					else if (!(Device is ICustomRemotableDevice))
					{
						// exclude the auxiliary module
						Boolean isfirstchild = true;
						// A composite child that has a parent gets no master remote page; only
						// devices without a parent do.
						if (Device is ICompositeChildDevice)
						{
							ICompositeChildDevice child = (ICompositeChildDevice)Device;
							if (child.ParentDevice != null)
							{
								isfirstchild = false;
							}
						}
						if (isfirstchild)
						{
							panelRemote.Visibility = Visibility.Collapsed;
							Settings.Add(new DeviceSettingsDescr()
							{
								Header = "MASTER REMOTE CONTROL",
								Title = "Device Master remote control configuration",
								TypeName = RemoteSettingsTypeName,
								Level = 0,
								ChannelsNum = 1
							});
						}
					}
				}

				if (Device is IBridgeService)
				{
					Settings.Add(new DeviceSettingsDescr()
					{
						Header = "IR COMMUNICATION BRIDGE",
						Title = "Enabling communication bridge",
						TypeName = "Wpf_SelvaVio.Plugin.Bridge.BridgeCommEnabling",
						Level = 0,
						ChannelsNum = 1
					});
				}

				// Per-channel page. It relies on ChannelsNum being set before the window loads; its
				// channels get headers where the model has a header class (HeaderTypeName).
				if (Device is IStatusLoggerDevice)
				{
					Settings.Add(new DeviceSettingsDescr()
					{
						Header = "LOG",
						Title = "Enabling device status log",
						TypeName = "Wpf_SelvaVio.Plugin.DeviceStatusLog.DeviceStatusLogEnabling",
						Level = 0,
						ChannelsNum = ChannelsNum,
						HasChHeader = HeaderTypeName != null,
					});
				}

				// This page and ALARMS depend on the device's main processor, not on the device
				// type.
				if (Device.MainProcessor is IMemoryReaderProcessor)
				{
					Settings.Add(new DeviceSettingsDescr()
					{
						Header = "DUMP MEMORIES",
						Title = "Dump memories content to file",
						TypeName = "Wpf_SelvaVio.Plugin.ReadMemory.ReadMemory",
						Level = 0,
						ChannelsNum = 1,
						HasChHeader = false,
						EnableApply = false,
						EnableRevert = false,
					});
				}

				if (Device is Norberio.EmberPlusServer.IEmberPlusDevice)
				{
					Settings.Add(new DeviceSettingsDescr()
					{
						Header = "EMBER+",
						Title = "Ember+ provider enabling",
						TypeName = "Wpf_SelvaVio.Plugin.EmberPlus.EmberPlusMonitor",
						Level = 0,
						ChannelsNum = 1,
						HasChHeader = false,
						EnableApply = true,
						EnableRevert = true,
					});
				}

				// Level 1 places this node under the node whose header equals ParentHeader, here
				// "INFO"; CreateTreeView asserts that such a node exists earlier in the tree.
				if (Device.MainProcessor is IDeviceNewAlarmManager)
				{
					Settings.Add(new DeviceSettingsDescr()
					{
						Header = "ALARMS",
						Title = "Alarms history",
						TypeName = "Wpf_SelvaVio.Plugin.Alarms.SettingsAlarms",
						Level = 1,
						ChannelsNum = 1,
						ParentLevel = 0,
						ParentHeader = "INFO",
						HasChHeader = false,
						EnableApply = false,
						EnableRevert = false,
					});
				}

				foreach (DeviceSettingsDescr dsd in Settings)
				{
					// Type.GetType with a name that has no assembly part looks only in the calling
					// assembly and the core library; a null result makes Activator.CreateInstance
					// throw, which the catch below logs and shows.
					Type dst = Type.GetType(dsd.TypeName);
					Type hst = null;

					dsd.Settings = new List<DeviceSetting>();

					if (dsd.HasChHeader)
					{
						ExceptionHandler.Assert(!String.IsNullOrEmpty(HeaderTypeName), "");
						hst = Type.GetType(HeaderTypeName);
						Headers = new List<DeviceSetting>();
					}

					// One control per channel: ChannelsNum 4 gives ChIndex 0 to 3, all sharing
					// this descriptor's InitParameter and device.
					for (Int32 i = 0; i < dsd.ChannelsNum; i++)
					{
						DeviceSetting ds = Activator.CreateInstance(dst) as DeviceSetting;

						DeviceSettings.Add(ds);
						ds.Owner = dsd;
						ds.ChIndex = i;
						ds.HorizontalAlignment = HorizontalAlignment.Stretch;
						ds.InitParameter = dsd.InitParameter;
						ds.Device = Device;
						ds.ApplyRequired += new EventHandler(OnSettings_ApplyRequired);
						ds.ChMemShowRequired += new EventHandler<ChMemViewData>(OnSettings_ChMemShowRequired);
						ds.Activity += OnSettings_Activity;
						ds.TreeViewUpdateRequired += OnSettings_TreeViewUpdateRequired;
						ds.WindowRedrawRequired += OnSettings_WindowRedrawRequired;
						ds.TreeViewEnableRequired += OnSetting_TreeViewEnableRequired;

						dsd.Settings.Add(ds);

						if (dsd.HasChHeader)
						{
							ExceptionHandler.Assert(hst != null, "");

							// The header for channel i is added to Headers at position i, which
							// keeps Headers[ChIndex] aligned with the settings of this descriptor.
							DeviceSetting hd = Activator.CreateInstance(hst) as DeviceSetting;

							DeviceSettings.Add(hd);
							ds.Owner = dsd;
							hd.ChIndex = i;
							hd.Device = Device;
							hd.ApplyRequired += new EventHandler(OnSettings_ApplyRequired);
							hd.ChMemShowRequired += new EventHandler<ChMemViewData>(OnSettings_ChMemShowRequired);
							hd.Activity += OnSettings_Activity;

							Headers.Add(hd);
						}
						// The common header is wired only once, on channel 0, and joins
						// DeviceSettings so it is also polled and attached.
						if (dsd.CommonHeader != null && i == 0)
						{
							dsd.CommonHeader.Owner = dsd;
							dsd.CommonHeader.Device = Device;
							dsd.CommonHeader.ApplyRequired += new EventHandler(OnSettings_ApplyRequired);
							dsd.CommonHeader.ChMemShowRequired += new EventHandler<ChMemViewData>(OnSettings_ChMemShowRequired);
							dsd.CommonHeader.Activity += OnSettings_Activity;

							DeviceSettings.Add(dsd.CommonHeader);
						}
					}
				}

				CreateTreeView();

				// Events are attached only after every control and the tree exist.
				foreach (DeviceSetting ds in DeviceSettings)
				{
					ds.AttachEvents();
				}

				// Reached only on success; if anything above throws, polling is not started.
				_timerCheckDifferences.Start();
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "InitSettings");
				ExceptionHandler.ShowError(ex, "");
			}
		}

		private void OnDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke((Action)(() => { OnDevice_PropertyChanged(sender, e); }));
				return;
			}

			// Only a change of SlaveControlMode affects this window.
			if (e.PropertyName == "SlaveControlMode")
			{
				UpdateSlaveMasterControl();
			}
		}

		/// <summary>
		/// Level 0 descriptors become roots; other descriptors are placed under the node found by
		/// ParentHeader. The first root is then selected, so a page shows at once. Failures are
		/// only logged, not shown.
		/// </summary>
		private void CreateTreeView()
		{
			try
			{
				tvwSettings.Items.Clear();
				foreach (DeviceSettingsDescr dsd in Settings)
				{
					TreeViewItem item = new TreeViewItem()
					{
						Tag = dsd,
						Header = dsd.Header,
						IsEnabled = dsd.IsEnabled
					};
					if (dsd.Level == 0)
					{
						tvwSettings.Items.Add(item);
					}
					else
					{
						TreeViewItem parent = FindTreeParent(dsd);
						ExceptionHandler.Assert(parent != null, "");
						parent.Items.Add(item);
					}
				}
				if (tvwSettings.Items.Count > 0)
				{
					((TreeViewItem)tvwSettings.Items[0]).IsSelected = true;
				}
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "CreateTreeView");
			}
		}

		private TreeViewItem FindTreeParent(DeviceSettingsDescr dsd)
		{
			return FindTreeItem(tvwSettings.Items, dsd.ParentHeader);
		}

		/// <summary>
		/// Depth-first search by header text; with duplicate headers the first match in tree order
		/// wins.
		/// </summary>
		TreeViewItem FindTreeItem(ItemCollection items, String header)
		{
			foreach (TreeViewItem item in items)
			{
				if ((String)item.Header == header)
					return item;
				if (item.Items.Count > 0)
				{
					TreeViewItem ret = FindTreeItem(item.Items, header);
					if (ret != null)
						return ret;
				}
			}
			return null;
		}

		TreeViewItem FindTreeItem(ItemCollection items, DeviceSettingsDescr dsd)
		{
			foreach (TreeViewItem item in items)
			{
				if ((DeviceSettingsDescr)item.Tag == dsd)
					return item;
				if (item.Items.Count > 0)
					return FindTreeItem(item.Items, dsd);
			}
			return null;
		}

		/// <summary>
		/// Hides the previous page, sets the button state from the descriptor and shows its
		/// controls, or an empty page if the descriptor is disabled.
		/// </summary>
		private void OnSettings_ViewChanged(Object sender, RoutedPropertyChangedEventArgs<Object> e)
		{
			lock (Settings)
			{
				if (tvwSettings.SelectedItem != null)
				{
					HideSettings();
					DeviceSettingsDescr dsd = ((TreeViewItem)tvwSettings.SelectedItem).Tag as DeviceSettingsDescr;
					if (dsd != null)
					{
						// Example: in monitoring mode a page with EnableApply true still gets a
						// disabled Apply, unless it is IsAlwaysEnabled.
						btnApply.IsEnabled = (dsd.EnableApply && _controlEnabled) || dsd.IsAlwaysEnabled;
						btnRevert.IsEnabled = (dsd.EnableRevert && _controlEnabled) || dsd.IsAlwaysEnabled;

						if (dsd.IsEnabled)
							ShowSetting(dsd);
						else
							ShowSetting(null);
					}
				}
			}
		}

		/// <summary>
		/// With a null descriptor only the grids are cleared and their enablement set; the title
		/// and common header are left as they were.
		/// </summary>
		private void ShowSetting(DeviceSettingsDescr dsd)
		{
			gridHeaders.Children.Clear();
			gridHeaders.ColumnDefinitions.Clear();
			gridSetting.Children.Clear();
			gridSetting.RowDefinitions.Clear();
			gridSetting.ColumnDefinitions.Clear();

			if (dsd != null)
			{
				txtTitle.Text = dsd.Title;

				gridCommonHeader.Children.Clear();
				if (dsd.CommonHeader != null)
				{
					dsd.CommonHeader.Margin = new Thickness(5);
					gridCommonHeader.Children.Add(dsd.CommonHeader);
					gridCommonHeader.Visibility = Visibility.Visible;
				}
				else
					gridCommonHeader.Visibility = Visibility.Collapsed;

				gridHeaders.Visibility = dsd.HasChHeader ? Visibility.Visible : Visibility.Collapsed;

				// 1 single row
				gridSetting.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

				// Columns alternate between settings and 10 px separators. With three visible
				// settings, seq places the settings in columns 0, 2 and 4 and the separators in 1
				// and 3. edx stops a separator after the last setting of the list.
				Int32 seq = 0;
				Int32 hidx = 0;
				Int32 edx = 0;
				foreach (DeviceSetting ds in dsd.Settings)
				{
					if (ds.IsVisible)
					{
						ds.MakeVisible(true);
						// Header and setting columns at the same seq get the same SharedSizeGroup
						// name, so WPF can give them a common width.
						gridSetting.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto), MinWidth = MultipleColumnMinWidth, SharedSizeGroup = String.Format("Header_{0}", seq) });
						Grid.SetRow(ds, 0);
						Grid.SetColumn(ds, seq);
						ds.HorizontalAlignment = HorizontalAlignment.Left;
						ds.HorizontalContentAlignment = HorizontalAlignment.Right;
						ds.Margin = new Thickness(5);
						gridSetting.Children.Add(ds);

						// LoadParameter is copied to each control every time the page is shown.
						ds.LoadParameter = dsd.LoadParameter;

						if (dsd.HasChHeader)
						{
							gridHeaders.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto), SharedSizeGroup = String.Format("Header_{0}", seq) });
							// Headers is indexed by the setting's channel, so Headers must
							// hold one entry per channel in the same order as dsd.Settings.
							hidx = ds.ChIndex;
							Headers[hidx].Margin = new Thickness(5);
							Grid.SetRow(Headers[hidx], 0);
							Grid.SetColumn(Headers[hidx], seq);
							gridHeaders.Children.Add(Headers[hidx]);
						}

						hidx++;

						if (edx < dsd.Settings.Count - 1)
						{
							edx++;
							seq++;
							if (dsd.HasChHeader)
							{
								gridHeaders.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Pixel) });

								Line ln = CreateVerticalSeparatorLine();
								Grid.SetRow(ln, 0);
								Grid.SetColumn(ln, seq);
								gridHeaders.Children.Add(ln);
							}

							gridSetting.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Pixel) });

							Line line = CreateVerticalSeparatorLine();
							Grid.SetRow(line, 0);
							Grid.SetColumn(line, seq);
							gridSetting.Children.Add(line);
						}

						seq++;
					}
				}
			}
			// A null descriptor leaves the grids enabled only when _controlEnabled is true.
			gridHeaders.IsEnabled = _controlEnabled || (dsd != null && dsd.IsAlwaysEnabled);
			gridSetting.IsEnabled = _controlEnabled || (dsd != null && dsd.IsAlwaysEnabled);

			_shownSettingsDescriptor = dsd;
		}

		/// <summary>
		/// Only the controls of the page currently on display are hidden.
		/// </summary>
		private void HideSettings()
		{
			if (_shownSettingsDescriptor != null)
			{
				foreach (DeviceSetting ds in _shownSettingsDescriptor.Settings)
				{
					ds.MakeVisible(false);
				}
			}
		}

		/// <summary>
		/// Dashed 1 px line, 2 units on and 4 off; Y1 = 1 gives it a nonzero height that
		/// Stretch.Fill scales to the row.
		/// </summary>
		private Line CreateVerticalSeparatorLine()
		{
			Line line = new Line()
			{
				Stroke = (SolidColorBrush)Resources["BorderControlBrush"],
				StrokeThickness = 1,
				StrokeDashArray = new DoubleCollection() { 2, 4 },
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Stretch,
				Stretch = Stretch.Fill,
				Y1 = 1,
			};
			return line;
		}

		private void OnSettings_TreeViewUpdateRequired(object sender, EventArgs e)
		{
			UpdateTreeNodeNames(tvwSettings.Items);
		}

		/// <summary>
		/// Recurses through every nested level, so child nodes are renamed as well.
		/// </summary>
		private void UpdateTreeNodeNames(ItemCollection items)
		{
			if (items != null)
			{
				foreach (TreeViewItem item in items)
				{
					if (item.Tag != null && item.Tag is DeviceSettingsDescr)
					{
						DeviceSettingsDescr dsd = item.Tag as DeviceSettingsDescr;
						if (dsd.NameCanChange && UpdateTreeNodeNameRequired != null)
						{
							dsd.Header = UpdateTreeNodeNameRequired(this, dsd.LoadParameter);
							item.Header = dsd.Header;
						}
					}
					UpdateTreeNodeNames(item.Items);
				}
			}
		}

		/// <summary>
		/// Only nodes whose descriptor is still in Settings are refreshed; the handler runs before
		/// IsEnabled is copied.
		/// </summary>
		private void UpdateTreeNodeEnable(ItemCollection items)
		{
			if (items != null)
			{
				foreach (TreeViewItem item in items)
				{
					if (item.Tag != null && item.Tag is DeviceSettingsDescr)
					{
						DeviceSettingsDescr dsd = item.Tag as DeviceSettingsDescr;
						foreach (DeviceSettingsDescr d in Settings)
						{
							if (dsd == d)
							{
								OnUpdateTreeNodeEnableChangeRequired(dsd);
								item.IsEnabled = dsd.IsEnabled;
								break;
							}
						}
					}
					UpdateTreeNodeEnable(item.Items);
				}
			}
		}

		private void OnUpdateTreeNodeEnableChangeRequired(DeviceSettingsDescr dsd)
		{
		if (UpdateTreeNodeEnableRequired != null)
			UpdateTreeNodeEnableRequired(this, new UpdateTreeNodeEnableEventArgs { DeviceSettingsDescr = dsd });
		}

		private void OnSetting_TreeViewEnableRequired(object sender, EventArgs e)
		{
			UpdateTreeNodeEnable(tvwSettings.Items);
		}

		/// <summary>
		/// Only a change on the page on display is redrawn at once; other pages pick it up the next
		/// time they are shown.
		/// </summary>
		private void OnSettings_WindowRedrawRequired(object sender, EventArgs e)
		{
			DeviceSetting ds = sender as DeviceSetting;
			if (ds != null && ds.Owner == _shownSettingsDescriptor)
			{
				ShowSetting(ds.Owner);
			}
		}

		private void OnSetting_TreeViewUpdateRequired(object sender, EventArgs e)
		{
		}

		private void OnSettings_ApplyRequired(object sender, EventArgs e)
		{
			Apply();
		}

		/// <summary>
		/// Applies headers, then common headers, then page controls. IsLoaded limits this to
		/// controls that are currently in the visual tree. The |= operator still calls every Apply;
		/// if any returns true, the code waits one poll period and then saves all parameters once.
		/// </summary>
		private async void Apply()
		{
			try
			{
				Boolean needsave = false;

				if (Headers != null)
				{
					foreach (DeviceSetting header in Headers)
					{
						if (header.IsLoaded)
							needsave |= header.Apply();
					}
				}
				foreach (DeviceSettingsDescr dsd in Settings)
				{
					if (dsd.CommonHeader != null && dsd.CommonHeader.IsLoaded)
					{
						needsave |= dsd.CommonHeader.Apply();
					}
					foreach (DeviceSetting ds in dsd.Settings)
					{
						if (ds.IsLoaded)
							needsave |= ds.Apply();
					}
				}

				if (needsave)
				{
					// we need to pass through poll period to be sure that all necessary data has been written
					await Task.Delay(CHECK_DIFFERENCES_TIME_MS);

					Device.MainProcessor.SaveAllParameters();
				}
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "Apply");
				ExceptionHandler.ShowError(ex, "");
			}
		}

		private void BtnApply_Click(Object sender, RoutedEventArgs e)
		{
			Apply();
		}

		/// <summary>
		/// Unlike Apply, Revert runs on every control, whether loaded or not.
		/// </summary>
		private void BtnRevert_Click(Object sender, RoutedEventArgs e)
		{
			try
			{
				if (Headers != null)
				{
					foreach (DeviceSetting header in Headers)
					{
						header.Revert();
					}
				}
				foreach (DeviceSettingsDescr dsd in Settings)
				{
					if (dsd.CommonHeader != null)
					{
						dsd.CommonHeader.Revert();
					}
					foreach (DeviceSetting ds in dsd.Settings)
					{
						ds.Revert();
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "BtnRevert_Click");
				ExceptionHandler.ShowError(ex, "");
			}
		}

		private void BtnClose_Click(Object sender, RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// A negative percentage shows an indeterminate bar with its message. Values from 0 to 99
		/// show a determinate bar; the label appears at once, but a hidden bar appears only above
		/// 0. Values of 100 or more hide both and reset them.
		/// </summary>
		private void OnSettings_Activity(Object sender, ActivityEventArgs e)
		{
			if (e.Percentage < 0)
			{
				pbActivity.Visibility = Visibility.Visible;
				lblActivity.Visibility = Visibility.Visible;
				pbActivity.IsIndeterminate = true;
				lblActivity.Text = e.Message;
				pbActivity.Value = 0;
			}
			else
			{
				pbActivity.IsIndeterminate = false;
				if (e.Percentage < 100)
				{
					if (pbActivity.Visibility != Visibility.Visible)
					{
						if (e.Percentage > 0)
						{
							pbActivity.Visibility = Visibility.Visible;
						}
						lblActivity.Visibility = Visibility.Visible;
					}
					if (lblActivity.Visibility != Visibility.Visible)
					{
						lblActivity.Visibility = Visibility.Visible;
					}
					// The message updates only with a new percentage, so a new message at the same
					// percentage is not shown.
					if (pbActivity.Value != e.Percentage)
					{
						pbActivity.Value = e.Percentage;
						lblActivity.Text = e.Message;
					}
				}
				else
				{
					if (pbActivity.Visibility != Visibility.Hidden)
					{
						pbActivity.Visibility = Visibility.Hidden;
						lblActivity.Visibility = Visibility.Hidden;
						pbActivity.Value = 0;
						lblActivity.Text = "";
					}
				}
			}
		}

		private void OnSettings_ChMemShowRequired(Object sender, ChMemViewData e)
		{
			ShowChMemView(e);
		}

		/// <summary>
		/// A null data argument uses slot 0 and passes no memory manager or processor. Each slot
		/// holds at most one window; asking again restores or focuses the existing one.
		/// </summary>
		protected void ShowChMemView(ChMemViewData data)
		{
			Int32 idx = (data != null) ? data.ViewIndex : 0;
			if (_chViewWnd[idx] == null)
			{
				Cursor = Cursors.Wait;
				ChMemViewWnd chView = new ChMemViewWnd();
				chView.ShowInTaskbar = true;
				chView.Topmost = false;
				chView.Width = _chMemWidth;
				chView.Height = _chMemHeight;
				chView.Owner = this;
				chView.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				chView.InjectChMemDependencies(Device, data != null ? data.ChMemMgr : null, data != null ? data.ChMemProcessor : null);
				chView.Closed += OnChViewWnd_Closed;
				chView.Show();

				_chViewWnd[idx] = chView;

				Cursor = Cursors.Arrow;
			}
			else
			{
				// else - if minimized, resume to normal, otherwise bring it into focus
				if (_chViewWnd[idx].WindowState == WindowState.Minimized)
				{
					_chViewWnd[idx].WindowState = WindowState.Normal;
				}
				else
				{
					_chViewWnd[idx].Focus();
				}
			}
		}

		/// <summary>
		/// Saves the closing window's size for the next view and frees its slot, so a later request
		/// creates a new window.
		/// </summary>
		private void OnChViewWnd_Closed(Object sender, EventArgs e)
		{
			ChMemViewWnd chView = (ChMemViewWnd)sender;

			for (Int32 i = 0; i < _chViewWnd.Length; i++)
			{
				if (chView == _chViewWnd[i])
				{
					_chMemWidth = chView.Width;
					_chMemHeight = chView.Height;
					chView.Closed -= OnChViewWnd_Closed;
					// bring the focus to Owner window (DeviceSettingsWnd) before dying
					if (chView.Owner != null)
					{
						chView.Owner.Focus();
					}
					chView = null;
					_chViewWnd[i] = null;
					break;
				}
			}
		}

		/// <summary>
		/// Only visible controls are checked, once every CHECK_DIFFERENCES_TIME_MS.
		/// </summary>
		private void ParamChangeEvidenceTick(Object sender, EventArgs e)
		{
			foreach (DeviceSetting ds in DeviceSettings)
			{
				if (ds.IsVisible)
				{
					ds.CheckChangeEvidence();
				}
			}
		}

		/// <summary>
		/// Replaces the descriptors with the given list and rebuilds everything. Because
		/// InitSettings appends its built-in pages, the given descriptors come first in the tree.
		/// selectNode is a header text; when found, that node is selected and expanded.
		/// </summary>
		public void RecreateTreeNodes(DeviceSettingsList settings, String selectNode = "")
		{
			lock (Settings)
			{
				foreach (DeviceSetting ds in DeviceSettings)
				{
					ds.DetachEvents();
				}

				// InitSettings restarts the timer once the new controls exist.
				_timerCheckDifferences.Stop();

				Settings.Clear();
				Settings.AddRange(settings);

				InitSettings();

				if (!String.IsNullOrEmpty(selectNode))
				{
					TreeViewItem item = FindTreeItem(tvwSettings.Items, selectNode);
					if (item != null)
					{
						item.IsSelected = true;
						item.IsExpanded = true;
					}
				}
			}
		}

		/// <summary>
		/// Uses the same mode mapping as InitSettings; a mode outside the three cases leaves
		/// _controlEnabled unchanged and the banner reading "SLAVE CONTROL: ".
		/// </summary>
		private void UpdateSlaveMasterControl()
		{
			if (Device is IRemotableDevice)
			{
				IRemotableDevice rd = (IRemotableDevice)Device;

				_txtRemoteControlMode.Text = "SLAVE CONTROL: ";
				switch (rd.SlaveControlMode)
				{
					case SlaveControlMode.Monitoring:
						_controlEnabled = false;
						_txtRemoteControlMode.Text += "monitoring only";
						break;
					case SlaveControlMode.Control:
						_controlEnabled = true;
						_txtRemoteControlMode.Text += "full access";
						break;
					case SlaveControlMode.CustomControl:
						_txtRemoteControlMode.Text += "limited access";
						_controlEnabled = false;
						break;
				}

				gridHeaders.IsEnabled = _controlEnabled || (_shownSettingsDescriptor != null && _shownSettingsDescriptor.IsAlwaysEnabled);
				gridSetting.IsEnabled = _controlEnabled || (_shownSettingsDescriptor != null && _shownSettingsDescriptor.IsAlwaysEnabled);
				if (_shownSettingsDescriptor != null)
				{
					btnApply.IsEnabled = (_shownSettingsDescriptor.EnableApply && _controlEnabled) || _shownSettingsDescriptor.IsAlwaysEnabled;
					btnRevert.IsEnabled = (_shownSettingsDescriptor.EnableRevert && _controlEnabled) || _shownSettingsDescriptor.IsAlwaysEnabled;
				}
			}
		}

		private void BindApplicationCommands()
		{
			CommandBindings.Add(new CommandBinding(
				LoadSettings,
				LoadSettings_Executed,
				LoadSettings_Enabled
				));
			CommandBindings.Add(new CommandBinding(
				SaveSettings,
				SaveSettings_Executed,
				SaveSettings_Enabled
				));
		}

		/// <summary>
		/// A load failure is logged and shown with one line per exception in the InnerException
		/// chain.
		/// </summary>
		private void LoadSettings_Executed(Object sender, ExecutedRoutedEventArgs e)
		{
			System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog()
			{
				Filter = "Norberio device settings file (*.xwsf)|*.xwsf",
				Multiselect = false
			};
			if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				try
				{
					((ISettingsDevice)Device).LoadDeviceSettings(ofd.FileName);
				}
				catch (Exception ex)
				{
					global::Log.Core.LogWrapper.LogMessage(LogEventLevel.Error, LogDomains.ID.Devices, LogEvents.Devices.CONFIG, ex, "{Device:l}: error loading device settings to file '{File:l}'.", Device, ofd.FileName);

					StringBuilder sb = new StringBuilder();
					sb.AppendLine("Error loading device settings from file: '" + ofd.FileName + "'.");
					for (Exception inner = ex; inner != null; inner = inner.InnerException)
					{
						sb.AppendLine(inner.Message);
					}

					MyMessageBox.Show(this, sb.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
				}

			}
		}

		/// <summary>
		/// Both commands wait until the main processor reports its data as browsed.
		/// </summary>
		private void LoadSettings_Enabled(Object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = Device.MainProcessor.BrowseData.Browsed;
		}

		/// <summary>
		/// The success notification is shown only if saving does not throw; errors are logged and
		/// shown the same way as for loading.
		/// </summary>
		private async void SaveSettings_Executed(Object sender, ExecutedRoutedEventArgs e)
		{
			System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog()
			{
				Filter = "Norberio device settings file (*.xwsf)|*.xwsf"
			};
			if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				try
			{
					((ISettingsDevice)Device).SaveDeviceSettings(sfd.FileName);
					await NotificationService.ShowAsync("DeviceSettings", "Device settings saved.", NotificationType.Success);
				}
				catch (Exception ex)
				{
					global::Log.Core.LogWrapper.LogMessage(LogEventLevel.Error, LogDomains.ID.Devices, LogEvents.Devices.CONFIG, ex, "{Device:l}: error saving device settings to file '{File:l}'.", Device, sfd.FileName);

					StringBuilder sb = new StringBuilder();
					sb.AppendLine("Error saving device settings from file: '" + sfd.FileName + "'.");
					for (Exception inner = ex; inner != null; inner = inner.InnerException)
					{
						sb.AppendLine(inner.Message);
					}

					MyMessageBox.Show(this, sb.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		private void SaveSettings_Enabled(Object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = Device.MainProcessor.BrowseData.Browsed;
		}
	}
}
