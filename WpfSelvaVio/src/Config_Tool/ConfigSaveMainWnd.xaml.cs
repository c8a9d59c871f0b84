/*
 * Lists connected configurable devices, lets the user pick a target file and mark devices for a
 * serial or clone save, then collects each device's configuration into one XML file. Discovery
 * goes through the first IPluginDeviceDataExchange type found by reflection in the entry assembly,
 * and ProcessDeviceFounded merges the results into the observable list bound to lvwDevices. Start
 * asks each selected device's plugin control to gather its data, and completions return through
 * On_ActivityEnded, which writes the file once every selected device has reported. A 500 ms
 * dispatcher timer advances _SavingTick while a save runs and, after about 20 seconds, asks
 * whether to write the partial result. Action buttons are disabled during a save and re-enabled
 * when it ends or is abandoned.
 */
using Wpf_SelvaVio.Plugin;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Xml.Linq;
using SeldeVo;
using Norberio.Physical;
using MsgEventArgs = Norberio.Protocol.Msg.MsgEventArgs;
using Wpf_SelvaVio.Classes;
using Wpf_SelvaVio.Tools;

namespace Wpf_SelvaVio.Config_Tool
{
	public partial class ConfigSaveMainWnd : Window
	{
		Settings _settings;
		private List<WDevice.Device> _searchingDevices;
		/// <summary>
		/// Every device passed to ProcessDeviceFounded is appended here; nothing in this class
		/// removes entries.
		/// </summary>
		private List<WDevice> _DeviceFounded;
		/// <summary>
		/// Bound to lvwDevices in the constructor; every item added gets
		/// UpgradeMainWnd_PropertyChanged attached, and ClearDevices detaches it again before
		/// emptying the list.
		/// </summary>
		private ObservableCollection<UpgradeSaveDeviceItem> _ListDevices;
		private Dictionary<WDevice, UpgradeSaveDeviceItem> _runningDevices;
		private List<string> log;
		string _ProductName;
		public Wpf_SelvaVio.Classes.Settings Settings
		{
			get { return _settings; }
			set { _settings = value; }
		}

		string _FileSavePath;

		/// <summary>
		/// The setter also picks the save dialog filter: only a value starting with ".xwpf"
		/// (IndexOf returns 0) selects the preset filter, so ".xwpf" gives presets while anything
		/// else, including "xwpf" without the dot, gives the configuration filter.
		/// </summary>
		public string ExtFile
		{
			get
			{
				return _extFile;
			}

			set
			{
				_extFile = value;
				if (_extFile.IndexOf(".xwpf") == 0)
				{
					_filterFile = "Norberio preset file (*.xwpf)|*.xwpf";
				}
				else
				{
					_filterFile = "Norberio configuration file (*.xwcf)|*.xwcf";
				}
			}
		}

		/// <summary>
		/// These defaults must agree, because _filterFile only changes when ExtFile is assigned.
		/// </summary>
		string _extFile = ".xwcf";
		string _filterFile = "Norberio configuration file (*.xwcf)|*.xwcf";

		/// <summary>
		/// One inner list per device that finished collecting, in order of arrival; SaveFile
		/// flattens them in that order under the root element.
		/// </summary>
		List<List<XElement>> _ListXElements;

		private readonly System.Windows.Threading.DispatcherTimer _SaveCompleteTimer;
		/// <summary>
		/// Doubles as the "save in progress" flag and the elapsed-time counter: 0 means idle,
		/// btnStart_Click sets 1, and each timer tick adds one up to 41.
		/// </summary>
		int _SavingTick;
		/// <summary>
		/// MessageBox.Show runs a nested message loop in which the timer keeps firing, so this flag
		/// stops a second timeout question from opening while the first is still shown.
		/// </summary>
		bool _AskingQuestion;

		/// <summary>
		/// Application.Current.MainWindow must already exist, since the product name used for
		/// message captions and the XML header is read from its assembly.
		/// </summary>
		public ConfigSaveMainWnd()
		{
			InitializeComponent();

			log = new List<string>();

			_searchingDevices = null;

			_runningDevices = new Dictionary<WDevice, UpgradeSaveDeviceItem>();
			_DeviceFounded = new List<SeldeVo.WDevice>();

			_ProductName = string.Empty;
			object[] customAttributes = Application.Current.MainWindow.GetType().Assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), true);
			if (customAttributes != null && (customAttributes.Length != 0))
			{
				//Accede all'attributo personalizzato del primo e unico elemento trovato
				_ProductName = ((AssemblyProductAttribute)customAttributes[0]).Product;
			}

			_ListXElements = new List<List<XElement>>();

			// The timer runs for the window's whole lifetime, but SaveComplete does nothing while
			// _SavingTick is 0; Window_Closing stops it.
			_SaveCompleteTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, Dispatcher);
			_SaveCompleteTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
			_SaveCompleteTimer.Tick += HandleAnimationTick;
			_SaveCompleteTimer.Start();

			_ListDevices = new ObservableCollection<UpgradeSaveDeviceItem>();
			lvwDevices.ItemsSource = _ListDevices;
		}


		/// <summary>
		/// Only drives the save timeout through SaveComplete.
		/// </summary>
		void HandleAnimationTick(object sender, EventArgs e)
		{
			SaveComplete();
		}

		/// <summary>
		/// Produces text such as "&lt;model name&gt; [&lt;serial&gt;]" for log entries.
		/// </summary>
		string GetDeviceSerialName(SeldeVo.WDevice device)
		{
			return SeldeVo.WDevice.GetDeviceModelName(device.DeviceModel) + " [" + device.Serial + "]";
		}

		private void AddToLog(string msg, string type)
		{
			log.Add(type + ": " + msg);
		}

		void AddDeviceLog(SeldeVo.WDevice device, string msg, string type)
		{
			string message = GetDeviceSerialName(device) + ": ";
			message += msg;
			AddToLog(message, type);
		}

		/// <summary>
		/// Only the first plugin type found is instantiated, through its parameterless constructor.
		/// A non-null connected list replaces the current items; a null one leaves them untouched.
		/// When nothing is connected but upgradable devices exist, the user is told to import them
		/// first. A null or empty request changes no items and only refreshes the button states.
		/// </summary>
		private void GetDevices(List<WDevice.Device> searchingDevices)
		{
			if (searchingDevices != null && searchingDevices.Count > 0)
			{

				// Controllo se ci sono dispositivi che è possibile aggiornare e
				// mostro il messaggio di informazione
				List<SeldeVo.WDevice> UpgradableDevices = null;
				List<SeldeVo.WDevice> ConnectedDevices = null;

				foreach (System.Type _type in System.Reflection.Assembly.GetEntryAssembly().GetTypes())
				{
					if (_type.GetInterface("IPluginDeviceDataExchange") != null)
					{
						IPluginDeviceDataExchange sysObj = Activator.CreateInstance(_type) as IPluginDeviceDataExchange;
						List<WDevice.Device> searchDevices = searchingDevices;
						UpgradableDevices = sysObj.GetUpgradableDevices(searchDevices);
						ConnectedDevices = sysObj.GetConnectedDevices(searchDevices);
						break;
					}
				}

				// A null list, meaning no plugin type was found or it returned null, keeps the
				// current items instead of clearing them.
				if (ConnectedDevices != null)
				{
					ClearDevices();

					for (int i = 0; i < ConnectedDevices.Count; i++)
					{
						// Processo il dispositivo trovato
						ProcessDeviceFounded(ConnectedDevices[i], WDevice.GetIConnection(ConnectedDevices[i]).ConnectionData);
					}
				}

				if (ConnectedDevices == null || ConnectedDevices.Count == 0)
				{
					if (UpgradableDevices != null)
					{
						if (UpgradableDevices.Count > 0)
						{
							// Se trovo dispositivi che possono essere aggiornati
							// la ricerca non è completa per cui mostro il messaggio
							MessageBox.Show("You have to import the devices from \"Discovery Devices\"", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
						}
					}
				}
				// Start needs at least one checked item; Select All and Deselect All only need a
				// non-empty list.
				if (_ListDevices.Count > 0)
				{
					m_btnStart.IsEnabled = EnableStartAction();
					m_btnSelectAll.IsEnabled = true;
					m_btnDeselectAll.IsEnabled = true;
				}
				else
				{
					m_btnStart.IsEnabled = false;
					m_btnSelectAll.IsEnabled = false;
					m_btnDeselectAll.IsEnabled = false;
				}

			}
			else
			{
				if (_ListDevices.Count > 0)
				{
					m_btnStart.IsEnabled = EnableStartAction();
					m_btnSelectAll.IsEnabled = true;
					m_btnDeselectAll.IsEnabled = true;
				}
				else
				{
					m_btnStart.IsEnabled = false;
					m_btnSelectAll.IsEnabled = false;
					m_btnDeselectAll.IsEnabled = false;
				}
			}
		}

		/// <summary>
		/// If the dialog is cancelled, dlgModel stays null, so GetDevices only refreshes the
		/// buttons and the list is kept.
		/// </summary>
		private void btnFindDevices_Click(object sender, EventArgs e)
		{
			Tools.DeviceSearchWnd dl = new Tools.DeviceSearchWnd()
			{
				AllowedDevices = PluginMgr.GetConfigurableDevices(ExtFile),
				Owner = this,
				ShowInTaskbar = false,
				WindowStartupLocation = WindowStartupLocation.CenterOwner
			};
			List<WDevice.Device> dlgModel = null;
			if (dl.ShowDialog().Value)
			{
				dlgModel = dl.SelectedDevices;
				_searchingDevices = dl.SelectedDevices;
			}
			GetDevices(dlgModel);
		}

		/// <summary>
		/// isSelected ends up false on every path, so new items start unchecked. An item whose
		/// ConnectionData equals ConnData and has no device is filled in place. An item with the
		/// same connection but a different serial (a null serial counts as "") causes a new item to
		/// be appended. When no item has this connection, or every one found has the same serial,
		/// bFound stays false and the block below appends the device.
		/// </summary>
		private void ProcessDeviceFounded(SeldeVo.WDevice Device, Norberio.Physical.ConnectionData ConnData)
		{
			SeldeVo.WDevice device = null;
			bool isSelected = false;
			// Marks the item as file-matched when a save path has already been chosen before the
			// device appeared.
			bool isFileMatch = (_FileSavePath != null && _FileSavePath.Trim() != string.Empty);
			if (Device != null)
			{
				device = Device;
				if (ConnData.LogicalPort == Norberio.Physical.ConnectionData.LogicPort.UPK300)
				{
					isSelected = false;
				}
				_DeviceFounded.Add(device);


				UserControl configCtrl = null;

				// A plugin failure is only logged, so the item is still listed, with null Data.
				try
				{
					configCtrl = PluginMgr.GetConfigInterface(Device.DeviceModel).GetSaveConfigControl(Device);
				}
				catch (Exception ex)
				{
					Log.WriteStringToLog(ex, "ProcessDeviceFounded");
				}

				// Create the UpgradeDeviceItem with the specific device information
				string softver = "";
				if (Device.ProductVer != null)
				{
					softver = Device.ProductVer.ToString();
				}
				string ser = "";
				if (Device.Serial != null)
				{
					ser = Device.Serial.Value;
				}

				bool bFound = false;
				for (int i = 0; i < _ListDevices.Count; i++)
				{
					if (_ListDevices[i].ConnectionData == ConnData)
					{
						if (_ListDevices[i].Device == null)
						{
							_ListDevices[i].DeviceName = SeldeVo.WDevice.GetDeviceModelName(device.DeviceModel);
							_ListDevices[i].Device = device;
							_ListDevices[i].CheckEnabled = true;
							_ListDevices[i].SelectedSerial = isSelected;
							_ListDevices[i].Serial = ser;
							_ListDevices[i].Version = softver;
							_ListDevices[i].FileMatched = isFileMatch;
							_ListDevices[i].Data = configCtrl;
							_ListDevices[i].ItemVisibility = Visibility.Visible;
							bFound = true;
							break; // exit for loop;
						}
						else if ((_ListDevices[i].Device.Serial == null ? "" : _ListDevices[i].Device.Serial.Value) != ser)
						{
							string textconnection = "";
							if (ConnData != null)
							{
								textconnection = ConnData.LinkName;
							}
							// La connessione è la stessa per cui aggiungo ugualmente il device
							_ListDevices.Add(new UpgradeSaveDeviceItem()
							{
								DeviceName = SeldeVo.WDevice.GetDeviceModelName(device.DeviceModel),
								CheckEnabled = true,
								SelectedSerial = isSelected,
								Serial = ser,
								Device = device,
								TextConnection = textconnection,
								ConnectionData = ConnData,
								Version = softver,
								FileMatched = isFileMatch,
								Data = configCtrl,
								ItemVisibility = Visibility.Visible
							});
							// Subscribing lets checkbox changes on this item re-evaluate whether
							// Start is enabled.
							_ListDevices[_ListDevices.Count - 1].PropertyChanged += new PropertyChangedEventHandler(UpgradeMainWnd_PropertyChanged);
							bFound = true;
							break; // exit for loop;
						}
					}
				}

				if (!bFound)
				{
					// Qui aggiungo l'item solo se il dispositivo è unico

					string textconnection = "";
					if (ConnData != null)
					{
						textconnection = ConnData.LinkName;
					}
					_ListDevices.Add(new UpgradeSaveDeviceItem()
					{
						DeviceName = SeldeVo.WDevice.GetDeviceModelName(device.DeviceModel),
						CheckEnabled = true,
						SelectedSerial = isSelected,
						Serial = ser,
						Device = device,
						TextConnection = textconnection,
						ConnectionData = ConnData,
						Version = softver,
						FileMatched = isFileMatch,
						Data = configCtrl,
						ItemVisibility = Visibility.Visible
					});
					_ListDevices[_ListDevices.Count - 1].PropertyChanged += new PropertyChangedEventHandler(UpgradeMainWnd_PropertyChanged);
				}
			}
		}

		/// <summary>
		/// Only the two selection properties can change the Start button state; other property
		/// changes are ignored.
		/// </summary>
		private void UpgradeMainWnd_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				UpgradeSaveDeviceItem item = (UpgradeSaveDeviceItem)sender;

				if (e.PropertyName == "SelectedSerial")
				{
					VerifyEnableStartAction();
				}
				if (e.PropertyName == "SelectedClone")
				{
					VerifyEnableStartAction();
				}
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "UpgradeMainWnd_PropertyChanged");
			}
		}

		/// <summary>
		/// Marshals to the UI thread, then unsubscribes so each open triggers one full
		/// configuration browse with the stored password.
		/// </summary>
		void OnDeviceConnectionOpened(object sender, EventArgs e)
		{
			if (!Dispatcher.CheckAccess())
			{
				EventHandler _delegate = new EventHandler(OnDeviceConnectionOpened);
				Dispatcher.Invoke(_delegate, sender, e);
				return;
			}

			SeldeVo.IDeviceConnection conn = sender as SeldeVo.IDeviceConnection;
			if (conn != null)
			{
				// Dallo sender ricavo la connessione ed il dispositivo

				conn.ConnectionOpened -= OnDeviceConnectionOpened;
				conn.Browse(WDevice.BrowsingMode.FullConfiguration, conn.ConnectionData.Psw);
			}
		}
		/// <summary>
		/// Runs on the raising thread; a failing Disconnect is only logged.
		/// </summary>
		void OnDeviceCommTimeout(object sender, MsgEventArgs e)
		{
			SeldeVo.IDeviceConnection conn = sender as SeldeVo.IDeviceConnection;
			if (conn != null)
			{
				try
				{
					conn.Disconnect();
				}
				catch (Exception ex)
				{
					Log.WriteStringToLog(ex, "OnDeviceCommTimeout");
				}
			}
		}
		/// <summary>
		/// Detaches itself only when the sender is both a device and a connection, the case
		/// subscribed in OnDeviceBrowseCompleted.
		/// </summary>
		void OnDeviceConnectionClosed(object sender, EventArgs e)
		{
			if (!Dispatcher.CheckAccess())
			{
				EventHandler _delegate = new EventHandler(OnDeviceConnectionClosed);
				Dispatcher.Invoke(_delegate, sender, e);
				return;
			}
			if (sender is SeldeVo.WDevice && sender is SeldeVo.IDeviceConnection)
			{
				(sender as IDeviceConnection).ConnectionClosed -= new EventHandler(OnDeviceConnectionClosed);
			}
		}
		/// <summary>
		/// Each device in the built rack is listed under the rack's connection data, and then the
		/// rack is disconnected and all four handlers are detached.
		/// </summary>
		void OnRackBuilded(object sender, EventArgs e)
		{
			WRack rack = sender as SeldeVo.WRack;
			if (rack != null)
			{
				foreach (SeldeVo.WDevice device in rack.Devices)
				{
					ProcessDeviceFounded(device, rack.ConnectionData);
				}
				rack.Disconnect();

				rack.BrowseCompleted -= OnDeviceBrowseCompleted;
				rack.ConnectionOpened -= OnDeviceConnectionOpened;
				rack.Timeout -= OnDeviceCommTimeout;
				rack.RackBuilt -= OnRackBuilded;
			}
		}
		/// <summary>
		/// After a browse the connection is closed and its handlers detached, then the list item
		/// holding this same device instance is updated. Its checkbox is enabled only when a
		/// product version was read; for example, a null ProductVer leaves CheckEnabled false and
		/// Version empty.
		/// </summary>
		void OnDeviceBrowseCompleted(object sender, EventArgs e)
		{
			if (!Dispatcher.CheckAccess())
			{
				EventHandler _delegate = new EventHandler(OnDeviceBrowseCompleted);
				Dispatcher.Invoke(_delegate, sender, e);
				return;
			}
			if (sender is WDevice)
			{
				WDevice Device = (WDevice)sender;

				if (sender is SeldeVo.IDeviceConnection)
				{
					SeldeVo.IDeviceConnection devConn = sender as SeldeVo.IDeviceConnection;
					try
					{
						devConn.ConnectionClosed += OnDeviceConnectionClosed;
						devConn.Disconnect();
					}
					catch (Exception ex)
					{
						Log.WriteStringToLog(ex, "OnDeviceBrowseCompleted");
					}
					devConn.BrowseCompleted -= OnDeviceBrowseCompleted;
					devConn.ConnectionOpened -= OnDeviceConnectionOpened;
					devConn.Timeout -= OnDeviceCommTimeout;
				}

				WDevice d = (WDevice)sender;
				d.BrowseCompleted -= OnDeviceBrowseCompleted;

				string softver = "";
				bool chkEnable = false;
				if (d.ProductVer != null)
				{
					chkEnable = true;
					softver = d.ProductVer.ToString();
				}
				string ser = "";
				if (d.Serial != null)
				{
					ser = d.Serial.Value;
				}
				for (int i = 0; i < _ListDevices.Count; i++)
				{
					if (_ListDevices[i].Device == d)
					{
						_ListDevices[i].CheckEnabled = chkEnable;
						_ListDevices[i].Serial = ser;
						_ListDevices[i].Version = softver;
						return; // Exit from for
					}
				}
			}
		}
		/// <summary>
		/// The FileData's Tag must be the UpgradeSaveDeviceItem that owns the control. The plugin
		/// decides whether its control accepts the file, and any exception counts as no match.
		/// CheckEnabled is raised again afterwards so bindings that depend on the match state
		/// refresh.
		/// </summary>
		private void File_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "FilePath")
			{
				try
				{
					FileData _multifile = (FileData)sender;
					UserControl configCtrl = ((UpgradeSaveDeviceItem)_multifile.Tag).Data;
					try
					{
						if (PluginMgr.GetConfigInterface(((UpgradeSaveDeviceItem)_multifile.Tag).Device.DeviceModel).ControlLoadingFile(configCtrl, _multifile.FilePath))
						{
							((UpgradeSaveDeviceItem)_multifile.Tag).FileMatched = true;
						}
						else
						{
							((UpgradeSaveDeviceItem)_multifile.Tag).FileMatched = false;
						}
					}
					catch (Exception ex)
					{
						Log.WriteStringToLog(ex, "File_PropertyChanged");
						((UpgradeSaveDeviceItem)_multifile.Tag).FileMatched = false;
					}
					((UpgradeSaveDeviceItem)_multifile.Tag).OnPropertyChanged("CheckEnabled");
				}
				catch (Exception ex)
				{
					Log.WriteStringToLog(ex, "File_PropertyChanged");
				}
			}
		}
		/// <summary>
		/// Stops when no path is set or a save is running, and clears data from the previous run.
		/// Each selected device gets the completion handler registered before its save starts. One
		/// device failing is logged and the rest still start; if none starts, _SavingTick stays 0
		/// and the buttons stay enabled.
		/// </summary>
		private void btnStart_Click(System.Object sender, System.EventArgs e)
		{
			try
			{
				if (_FileSavePath == null || _FileSavePath.Trim() == string.Empty)
				{
					string msg = "Select a file name";
					MessageBox.Show(this, msg, _ProductName, MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}
				if (_SavingTick > 0)
				{
					string msg = "Saving in progress!";
					MessageBox.Show(this, msg, _ProductName, MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}
				_ListXElements.Clear();
				for (int i = 0; i < _ListDevices.Count; i++)
				{
					UpgradeSaveDeviceItem listItem = _ListDevices[i];
					if (listItem != null && listItem.Device != null)
					{
						if (listItem.SelectedSerial || listItem.SelectedClone)
						{
							try
							{
								PluginMgr.GetConfigInterface(listItem.Device.DeviceModel).InitializeActivityComplete(listItem.Data, new EventHandler(On_ActivityEnded));
								// Set before StartConfigSaveAction so that a completion raised
								// during that call already finds a save in progress and can write
								// the file.
								_SavingTick = 1;
								PluginMgr.GetConfigInterface(listItem.Device.DeviceModel).StartConfigSaveAction(listItem.Data, _FileSavePath, listItem.SelectedSerial, listItem.SelectedClone);
							}
							catch (Exception ex)
							{
								Log.WriteStringToLog(ex, "btnStart_Click");
							}
						}
					}
				}
				if (_ListDevices.Count > 0 && _SavingTick == 1)
				{
					m_btnStart.IsEnabled = false;
					btnBrowse.IsEnabled = false;
					btnFindDevices.IsEnabled = false;
					m_btnSelectAll.IsEnabled = false;
					m_btnDeselectAll.IsEnabled = false;
				}
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "btnStart_Click");
				string msg = "Start operation failed";
				MessageBox.Show(this, msg, _ProductName, MessageBoxButton.OK, MessageBoxImage.Warning);
				m_btnStart.IsEnabled = true;
				btnBrowse.IsEnabled = true;
				btnFindDevices.IsEnabled = true;
				m_btnSelectAll.IsEnabled = true;
				m_btnDeselectAll.IsEnabled = true;
			}
		}

		/// <summary>
		/// The first search covers every device type configurable for the current file extension.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			_searchingDevices = Wpf_SelvaVio.Plugin.PluginMgr.GetConfigurableDevices(ExtFile);
			GetDevices(_searchingDevices);
		}

		/// <summary>
		/// Affects only serial selection and only items whose checkbox is enabled; each change
		/// raises PropertyChanged, which re-evaluates Start.
		/// </summary>
		private void SelectAllDevices(bool Selected)
		{
			try
			{
				for (int i = 0; i < _ListDevices.Count; i++)
				{
					UpgradeSaveDeviceItem listItem = _ListDevices[i];
					if (listItem != null)
					{
						if (listItem.CheckEnabled)
						{
							listItem.SelectedSerial = Selected;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "SelectAllDevices");
			}
		}

		private void EnableAllDevices(bool CheckEnabled)
		{
			try
			{
				for (int i = 0; i < _ListDevices.Count; i++)
				{
					UpgradeSaveDeviceItem listItem = _ListDevices[i];
					if (listItem != null)
					{
						listItem.CheckEnabled = CheckEnabled;
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "EnableAllDevices");
			}
		}

		/// <summary>
		/// True as soon as any item with a device has either selection; unlike FindSelectedDevices,
		/// it does not look at CheckEnabled.
		/// </summary>
		private bool EnableStartAction()
		{
			try
			{
				for (int i = 0; i < _ListDevices.Count; i++)
				{
					UpgradeSaveDeviceItem listItem = _ListDevices[i];
					if (listItem != null && listItem.Device != null)
					{
						if (listItem.SelectedClone || listItem.SelectedSerial)
						{
							return true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "EnableStartAction");
			}
			return false;
		}

		private void VerifyEnableStartAction()
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(
					(Action)delegate ()
					{
						VerifyEnableStartAction();
					}
				);
				return;
			}
			try
			{
				m_btnStart.IsEnabled = EnableStartAction();
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "VerifyEnableStartAction");
			}
		}

		/// <summary>
		/// Handlers are detached before Clear so removed items no longer call back into this
		/// window.
		/// </summary>
		private void ClearDevices()
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(
					(Action)delegate ()
					{
						ClearDevices();
					}
				);
				return;
			}
			try
			{
				for (int i = 0; i < _ListDevices.Count; i++)
				{
					UpgradeSaveDeviceItem listItem = _ListDevices[i];
					if (listItem != null)
					{
						listItem.PropertyChanged -= UpgradeMainWnd_PropertyChanged;
					}
				}
				_ListDevices.Clear();

				return;
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "ClearDevices");
			}
		}

		/// <summary>
		/// Appends to the caller's list, and on an exception clears it completely, including
		/// entries it held before the call.
		/// </summary>
		private void FindSelectedDevices(ref List<UpgradeSaveDeviceItem> ListDevices)
		{
			try
			{
				for (int i = 0; i < _ListDevices.Count; i++)
				{
					UpgradeSaveDeviceItem listItem = _ListDevices[i];
					if (listItem != null)
					{
						if (listItem.CheckEnabled)
						{
							if (listItem.SelectedSerial || listItem.SelectedClone)
							{
								if (listItem.Device != null)
								{
									ListDevices.Add(listItem);
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				ListDevices.Clear();
				Log.WriteStringToLog(ex, "FindSelectedDevices");
			}
		}

		private void m_btnSelectAll_Click(System.Object sender, System.Windows.RoutedEventArgs e)
		{
			SelectAllDevices(true);
		}

		private void m_btnDeselectAll_Click(System.Object sender, System.Windows.RoutedEventArgs e)
		{
			SelectAllDevices(false);
		}

		/// <summary>
		/// On OK the path is stored and every item with both a device and a config control is
		/// marked as matched; a cancel keeps the previous path.
		/// </summary>
		private void btnBrowse_Click(System.Object sender, System.Windows.RoutedEventArgs e)
		{
			System.Windows.Forms.SaveFileDialog save = new System.Windows.Forms.SaveFileDialog();
			save.Filter = _filterFile;
			if (save.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				_FileSavePath = save.FileName;
				lblPath.Content = _FileSavePath;
				bool isMatched = (_FileSavePath != null && _FileSavePath.Trim() != string.Empty);
				for (int i = 0; i < _ListDevices.Count; i++)
				{
					UpgradeSaveDeviceItem listItem = _ListDevices[i];
					if (listItem != null && listItem.Device != null && listItem.Data != null)
					{
						listItem.FileMatched = isMatched;
					}
				}
			}
		}

		/// <summary>
		/// sender must be the UserControl that was passed to StartConfigSaveAction. Each call
		/// recounts the selected items and appends the data of the one whose control matches. For
		/// example, with 3 selected devices, the third completion makes selected 3 and
		/// _ListXElements.Count 3, so the file is written. A device whose plugin returns null data
		/// keeps the counts apart, and the timer question then decides.
		/// </summary>
		void On_ActivityEnded(object sender, EventArgs e)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(
					(Action)delegate ()
					{
						On_ActivityEnded(sender, e);
					}
				);
				return;
			}
			int selected = 0;
			UserControl config = (UserControl)sender;
			for (int i = 0; i < _ListDevices.Count; i++)
			{
				UpgradeSaveDeviceItem listItem = _ListDevices[i];
				if (listItem != null && listItem.Device != null)
				{
					if (listItem.SelectedSerial || listItem.SelectedClone)
					{
						selected++;
						if (listItem.Data == config)
						{
							// Get file data and save 
							try
							{
								List<XElement> configData = PluginMgr.GetConfigInterface(listItem.Device.DeviceModel).GetSaveConfigData(listItem.Data);
								if (configData != null)
								{
									_ListXElements.Add(configData);
								}
							}
							catch (Exception ex)
							{
								Log.WriteStringToLog(ex, "On_ActivityEnded");
							}
						}
					}
				}
			}
			if (selected == _ListXElements.Count)
			{
				// A 0 here means the timeout question already ended this save, so a late
				// completion does not write the file again.
				if (_SavingTick > 0)
				{
					m_btnStart.IsEnabled = true;
					btnBrowse.IsEnabled = true;
					btnFindDevices.IsEnabled = true;
					m_btnSelectAll.IsEnabled = true;
					m_btnDeselectAll.IsEnabled = true;
					_SavingTick = 0;
					SaveFile();
				}
			}
		}


		/// <summary>
		/// Any existing file is deleted first. The document holds a comment with the product name
		/// and a FileConfig root with Format="1" that contains every collected element. Errors are
		/// logged and shown, and false is returned.
		/// </summary>
		bool SaveFile()
		{
			try
			{
				if (File.Exists(_FileSavePath))
				{
					File.Delete(_FileSavePath);
				}
				XDocument xdoc = new XDocument();
				XComment comm = new XComment(string.Format("This file is generated by {0}", _ProductName));
				xdoc.Add(comm);
				XElement xeleroot = new XElement("FileConfig");
				xeleroot.Add(new XAttribute("Format", "1"));
				for (int model = 0; model < _ListXElements.Count; model++)
				{
					for (int device = 0; device < _ListXElements[model].Count; device++)
					{
						xeleroot.Add(_ListXElements[model][device]);
					}
				}
				xdoc.Add(xeleroot);
				xdoc.Save(_FileSavePath);
				MessageBox.Show("File Saved", "File", MessageBoxButton.OK, MessageBoxImage.Information);
				return true;
			}
			catch (Exception sfex)
			{
				Log.WriteStringToLog(sfex, "SaveFile");
				MessageBox.Show(sfex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}
		}

		/// <summary>
		/// Worked example: Start sets 1, and each 500 ms tick adds one until 41, which takes 40
		/// ticks (about 20 seconds); the next tick asks the question. Yes writes what has been
		/// collected, No drops it, and Cancel or closing the box resets the counter to 1 for
		/// another wait.
		/// </summary>
		void SaveComplete()
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(
					(Action)delegate ()
					{
						SaveComplete();
					}
				);
				return;
			}
			try
			{
				if (_AskingQuestion == false && _SavingTick > 0)
				{
					if (_SavingTick < 41)
					{
						_SavingTick += 1;
					}
					else
					{
						_AskingQuestion = true;
						switch (MessageBox.Show("Not all devices are completed.\r\nDo you want to save",
							"SelvaVio",
							MessageBoxButton.YesNoCancel,
							MessageBoxImage.Question))
						{
							case MessageBoxResult.Yes:
								SaveFile();
								_SavingTick = 0;
								break;
							case MessageBoxResult.No:
								_SavingTick = 0;
								break;
							default:
								_SavingTick = 1;
								break;
						}
						// The buttons come back only when the question ended the save; after
						// Cancel they stay disabled.
						if (_SavingTick == 0)
						{
							m_btnStart.IsEnabled = true;
							btnBrowse.IsEnabled = true;
							btnFindDevices.IsEnabled = true;
							m_btnSelectAll.IsEnabled = true;
							m_btnDeselectAll.IsEnabled = true;
						}
						_AskingQuestion = false;
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "SaveComplete");
			}
		}

		/// <summary>
		/// Stopping the timer first keeps a timeout question from appearing while the window
		/// closes.
		/// </summary>
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			if (_SaveCompleteTimer != null)
			{
				_SaveCompleteTimer.Stop();
			}
			ClearDevices();
		}
		/// <summary>
		/// Clone selection is exclusive: checking one item's clone box clears the clone flag on
		/// every item holding a different device. The checkbox's Tag must carry the WDevice, and
		/// errors are shown to the user.
		/// </summary>
		private void chkSelClone_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				CheckBox sel = (CheckBox)sender;
				WDevice curr = (WDevice)sel.Tag;
				if ((bool)sel.IsChecked)
				{
					for (int i = 0; i < _ListDevices.Count; i++)
					{
						UpgradeSaveDeviceItem listItem = _ListDevices[i];
						if (listItem != null)
						{
							if (listItem.Device != curr)
							{
								if (listItem.SelectedClone == true)
								{
									listItem.SelectedClone = false;
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, _ProductName, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
	}
}
