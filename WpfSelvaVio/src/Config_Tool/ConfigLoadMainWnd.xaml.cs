using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SeldeVo;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Config_Tool
{
	/// <summary>
	/// The load side of the configuration tool: a configuration file (.xwcf) is checked against
	/// each found device by its model's config plug-in, and loaded into the selected devices that
	/// match it. The counterpart of ConfigSaveMainWnd, with the same rows and plug-in calls.
	/// </summary>
	public partial class ConfigLoadMainWnd : Window
	{
		private const string EXT_FILE = ".xwcf";
		private readonly ObservableCollection<UpgradeSaveDeviceItem> _ListDevices = new ObservableCollection<UpgradeSaveDeviceItem>();
		private string _FileLoadPath;
		/// <summary>
		/// Config controls whose load is still running; empty when idle.
		/// </summary>
		private readonly System.Collections.Generic.HashSet<UserControl> _Running = new System.Collections.Generic.HashSet<UserControl>();

		public Wpf_SelvaVio.Classes.Settings Settings { get; set; }

		public ConfigLoadMainWnd()
		{
			InitializeComponent();
			lvwDevices.ItemsSource = _ListDevices;
		}

		private void btnFindDevices_Click(object sender, RoutedEventArgs e)
		{
			Tools.DeviceSearchWnd dl = new Tools.DeviceSearchWnd()
			{
				AllowedDevices = PluginMgr.GetConfigurableDevices(EXT_FILE),
				Owner = this,
				ShowInTaskbar = false,
				WindowStartupLocation = WindowStartupLocation.CenterOwner
			};
			if (dl.ShowDialog() != true || dl.SelectedDevices == null)
				return;

			_ListDevices.Clear();
			foreach (WDevice device in new PluginDeviceDataExchange().GetConnectedDevices(dl.SelectedDevices))
			{
				UserControl configCtrl = null;
				try
				{
					configCtrl = PluginMgr.GetConfigInterface(device.DeviceModel).GetSaveConfigControl(device);
				}
				catch (Exception ex)
				{
					Log.WriteStringToLog(ex, "btnFindDevices_Click");
				}
				Norberio.Physical.ConnectionData connData = WDevice.GetIConnection(device)?.ConnectionData;
				UpgradeSaveDeviceItem item = new UpgradeSaveDeviceItem()
				{
					DeviceName = WDevice.GetDeviceModelName(device.DeviceModel),
					Serial = device.Serial?.Value ?? "",
					Version = device.ProductVer?.ToString() ?? "",
					Device = device,
					ConnectionData = connData,
					TextConnection = connData?.LinkName ?? "",
					CheckEnabled = configCtrl != null,
					Data = configCtrl,
					ItemVisibility = Visibility.Visible
				};
				item.PropertyChanged += (s, ev) => VerifyEnableStartAction();
				_ListDevices.Add(item);
			}
			MatchFile();
		}

		private void btnBrowse_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.OpenFileDialog open = new System.Windows.Forms.OpenFileDialog();
			open.Filter = "Norberio configuration file (*.xwcf)|*.xwcf";
			if (open.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				_FileLoadPath = open.FileName;
				lblPath.Content = _FileLoadPath;
				MatchFile();
			}
		}

		/// <summary>
		/// A device may be loaded only when its plug-in accepts the chosen file.
		/// </summary>
		private void MatchFile()
		{
			foreach (UpgradeSaveDeviceItem item in _ListDevices)
			{
				bool matched = false;
				if (item.Data != null && !string.IsNullOrEmpty(_FileLoadPath))
				{
					try
					{
						matched = PluginMgr.GetConfigInterface(item.Device.DeviceModel).ControlLoadingFile(item.Data, _FileLoadPath);
					}
					catch (Exception ex)
					{
						Log.WriteStringToLog(ex, "MatchFile");
					}
				}
				item.FileMatched = matched;
				if (!matched)
					item.SelectedSerial = false;
			}
			VerifyEnableStartAction();
		}

		private void VerifyEnableStartAction()
		{
			m_btnStart.IsEnabled = _Running.Count == 0 && _ListDevices.Any(x => x.SelectedSerial && x.FileMatched);
		}

		private void SelectAllDevices(bool selected)
		{
			foreach (UpgradeSaveDeviceItem item in _ListDevices)
				item.SelectedSerial = selected && item.FileMatched;
		}

		private void m_btnSelectAll_Click(object sender, RoutedEventArgs e)
		{
			SelectAllDevices(true);
		}

		private void m_btnDeselectAll_Click(object sender, RoutedEventArgs e)
		{
			SelectAllDevices(false);
		}

		private void btnStart_Click(object sender, RoutedEventArgs e)
		{
			var items = _ListDevices.Where(x => x.SelectedSerial && x.FileMatched).ToList();
			// All are counted as running before the first starts, so a load that ends at once does
			// not end the run while others are still to start.
			foreach (UpgradeSaveDeviceItem item in items)
				_Running.Add(item.Data);
			foreach (UpgradeSaveDeviceItem item in items)
			{
				try
				{
					IPluginConfigDevice config = PluginMgr.GetConfigInterface(item.Device.DeviceModel);
					// The completion handler goes first, or an early completion would be missed.
					config.InitializeActivityComplete(item.Data, On_ActivityEnded);
					if (!config.StartConfigLoadAction(item.Data, _FileLoadPath))
						_Running.Remove(item.Data);
				}
				catch (Exception ex)
				{
					_Running.Remove(item.Data);
					Log.WriteStringToLog(ex, "btnStart_Click");
				}
			}
			SetRunning(_Running.Count > 0);
		}

		private void SetRunning(bool running)
		{
			btnFindDevices.IsEnabled = !running;
			btnBrowse.IsEnabled = !running;
			m_btnSelectAll.IsEnabled = !running;
			m_btnDeselectAll.IsEnabled = !running;
			lvwDevices.IsEnabled = !running;
			VerifyEnableStartAction();
		}

		/// <summary>
		/// Each plug-in raises this with its own control as sender when its load ends.
		/// </summary>
		private void On_ActivityEnded(object sender, EventArgs e)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke((Action)delegate () { On_ActivityEnded(sender, e); });
				return;
			}
			if (_Running.Remove(sender as UserControl) && _Running.Count == 0)
			{
				SetRunning(false);
				MessageBox.Show(this, "Configuration loaded", Title, MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			if (_Running.Count > 0)
			{
				MessageBox.Show(this, "Loading in progress!", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
				e.Cancel = true;
			}
		}
	}
}
