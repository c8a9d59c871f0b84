/*
 * Shows one MTH610 transmitter as a single-channel row in the connection list, using an
 * unconnected device marked Offline when none is passed in. The constructor caches the device's
 * Proc and its Transmitter, and the Ch1 properties read name, group/channel and frequency from the
 * transmitter's parameters while online, or return their cached fields while offline. Periodic
 * polls the processor for status and a rotating set of parameters. Parameter change events are
 * moved onto the UI thread and turned into PropertyChanged for the matching Ch1 property, which
 * makes bindings re-read the device. The properties menu builds the settings window once, and
 * Ch1_Editing reports whether it is open.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SeldeVo;
using SeldeVo.MTP61;
using static Norberio.Protocol.Msg;
using Brarolio.Core.DataList;
using Wpf_SelvaVio.Plugin;

using MTH610Device = SeldeVo.MTH610.MTH610;

namespace Wpf_SelvaVio.Devices.MTH610
{
	/// <summary>
	/// Interaction logic for MTH610_ConnListCtrl.xaml
	/// </summary>
	public partial class MTH610_ConnListCtrl : ConnListCtrl
	{
		////////////////////////
		// INNER MEMBERS
		private const string LIST_CTRL_PRE_NAME = "MTH610";

		/// <summary>
		/// Main processor of the device cast to Proc; polling commands, event subscriptions and the
		/// channel count all go through it, and the constructor dereferences it at once.
		/// </summary>
		private Proc _proc;
		/// <summary>
		/// Transmitter block of _proc; its parameters 0 to 3 back the Ch1 name, group/channel and
		/// frequency strings.
		/// </summary>
		private Transmitter _transmitter;

		/// <summary>
		/// Cached Ch1 values, returned as they are while Offline and overwritten by every online
		/// read.
		/// </summary>
		private string _ch1_Name = "";
		private string _ch1_TunedFreq;
		private string _ch1_GrCh;
		private string _ch1_Type = "TX";

		/// <summary>
		/// Selection state of the only channel; Monitored reports this field directly.
		/// </summary>
		private bool _ch1_Selected;
		private bool _ch1_Visible;
		/// <summary>
		/// Holds the view status as an int, set by _SetViewStatus.
		/// </summary>
		private int _ch1_TypeWarning;
		/// <summary>
		/// True from opening the settings window until either close handler runs.
		/// </summary>
		private bool _Ch1_Editing;
		private bool _Ch1_Clicked;

		// the prescaler is used to read parameters from the device each N cycles
		private int _readPrescaler;

		#region Constructors
		/// <summary>
		/// device may be null, in which case the control works offline.
		/// </summary>
		public MTH610_ConnListCtrl(MTH610Device device, SeldeVo.Version minVersion) :
			base(LIST_CTRL_PRE_NAME, minVersion) 
		{
			InitializeComponent();

			// setting refresh rate
			AUTOSTATUS_MS = 250;

			// create the device
			if (device != null)
				_device = device;
			else
			{
				// No device given: a new unconnected MTH610 is created and Offline is set, so the
				// Ch1 getters skip parameter reads.
				_device = new MTH610Device();
				Offline = true;
			}

			// init the masked processor and the internal transmitter pointers
			_proc = _device.MainProcessor as Proc;
			// Requires the main processor to be a Proc, otherwise this dereference throws.
			_transmitter = _proc.Transmitter;

			// connect events
			AttachDeviceConnectionEvents(_device);

			// setup list
			_chActive = new List<bool>();
			// Both lists get one entry per processor channel, every channel active and none
			// selected; ActiveChannels indexes _chActive up to Channels.Count, so the counts must
			// match.
			_chSelected = new List<bool>();

			// Set through the property so bindings receive a PropertyChanged even though the field
			// already holds "TX".
			Ch1_Type = "TX";

			for (int i = 0; i < _proc.Channels.Count; i++)
			{
				_chActive.Add(true);
				_chSelected.Add(false);
			}

			// setting the context menu
			LayoutRoot.ContextMenu = _ctxMenu;

			// to avoid reg exps
			CanBeLiveMonitored = false;
		}
		#endregion

		#region CHANNELS

		/// <summary>
		/// Online, each read fetches transmitter parameter 3 (the one Parameter_ValueChanged treats
		/// as Freq), truncates its double value to int, formats it with Formatter.FreqMHz and
		/// caches the text; setting only updates the cache and notifies.
		/// </summary>
		public string Ch1_TunedFreq
		{
			get
			{
				if (!Offline && _device != null)
                {
					_ch1_TunedFreq = Formatter.FreqMHz((int)_transmitter.Parameters[3].GetDoubleValue());
                }
				return _ch1_TunedFreq;
			}
			set { _ch1_TunedFreq = value; OnPropertyChanged("Ch1_TunedFreq"); }
		}

		public string Ch1_Name
		{
			get
			{
				if (!Offline && _device != null)
                {
					// Parameter 0 is read as a string and cached on every online get.
					_ch1_Name = _transmitter.Parameters[0].GetStringValue();
                }
				return _ch1_Name;
			}
			set { _ch1_Name = value; OnPropertyChanged("Ch1_Name"); }
		}

		public string Ch1_GrCh
		{
			get
			{
				if (!Offline && _device != null)
                {
					// Parameters 1 and 2 are truncated to int and passed in that order with the
					// processor's SyncGroup to Formatter.GrCh.
					_ch1_GrCh = Formatter.GrCh((int)_transmitter.Parameters[1].GetDoubleValue(), (int)_transmitter.Parameters[2].GetDoubleValue(), _proc.SyncGroup);
                }
				return _ch1_GrCh;
            }
			set { _ch1_GrCh = value; OnPropertyChanged("Ch1_GrCh"); }
		}

		public string Ch1_Type
		{
			get { return _ch1_Type; }
			set { _ch1_Type = value; OnPropertyChanged("Ch1_Type"); }
		}

		public bool Ch1_Selected
		{
			get { return _ch1_Selected; }
			set
			{
				// The field changes before OpenCloseConnection runs, so the new value is kept even
				// if that call throws.
				_ch1_Selected = value;

				// A failure is logged, traced and handed to ExceptionHandler.Break, and the
				// PropertyChanged below still fires.
				try
				{
					OpenCloseConnection(0, _ch1_Selected);
				}
				catch (Exception ex)
				{
					Log.WriteStringToLog(ex, "Ch1_Selected");
					Norberio.Common.Log.TraceException(ex);
					
					ExceptionHandler.Break();
				}

				OnPropertyChanged("Ch1_Selected");
			}
		}

		public bool Ch1_Visible
		{
			get { return _ch1_Visible; }
			set { _ch1_Visible = value; OnPropertyChanged("Ch1_Visible"); }
		}

		public int Ch1_TypeWarning
		{
			get { return _ch1_TypeWarning; }
			set { _ch1_TypeWarning = value; OnPropertyChanged("Ch1_TypeWarning"); }
		}

		public bool Ch1_Editing
		{
			get { return _Ch1_Editing; }
			// Notifies only when the value really changes.
			set { if (_Ch1_Editing != value) { _Ch1_Editing = value; OnPropertyChanged("Ch1_Editing"); } }
		}

		public bool Ch1_Clicked
		{
			get
			{
				return _Ch1_Clicked;
			}
			set
			{
				// The guard keeps SetClicked from running again for the same value; channel index
				// 0 is the only channel.
				if (_Ch1_Clicked != value)
				{
					_Ch1_Clicked = value;
					OnPropertyChanged("Ch1_Clicked");
					SetClicked(0, value);
				}
			}
		}
		#endregion

		#region OVERRIDES
		/// <summary>
		/// Does nothing while disconnected or while a firmware upgrade runs.
		/// </summary>
		protected override void Periodic()
		{
			if (Connected)
			{
				if (IsFwUpgradeRunning())
				{
					return;
				}

				// As a child of a composite device, streaming is forced on; standalone, it follows
				// IsStreamingRequired.
				if ((_device as ICompositeChildDevice).ParentDevice != null)
				{
					if (!Streaming)
						Streaming = true;
				}
				else
					Streaming = IsStreamingRequired();

				// Extended status is read only when not streaming.
				if(!Streaming)
					_proc.SendCmd_ReadStatusExt();

				// _readPrescaler counts 0 to 9, so parameter 214 is read on count 0 and 224 on
				// count 2, each once every ten calls, while 217 and 216 below are read on every
				// call.
				switch (_readPrescaler)
				{
					case 0:
						_proc.SendCmd_DataListReadData(_proc.Parameters[214]);
						break;

					case 2:
						_proc.SendCmd_DataListReadData(_proc.Parameters[224]);
						break;
				}

				_proc.SendCmd_DataListReadData(_proc.Parameters[217]);
				_proc.SendCmd_DataListReadData(_proc.Parameters[216]);

				_readPrescaler += 1;

				// Wraps back to 0 after nine, e.g. counts run 8, 9, 0.
				if (_readPrescaler == 10)
					_readPrescaler = 0;
			}
		}

		/// <summary>
		/// Returns the indices of active channels as boxed ints, e.g. one active channel gives a
		/// list holding 0.
		/// </summary>
		public List<object> ActiveChannels
		{
			get
			{
				List<object> toRet = new List<object>();

				for (int i = 0; i < _proc.Channels.Count; i++)
				{
					if (_chActive[i])
						toRet.Add(i);
				}
				return toRet;
			}
		}

		public override bool Monitored
		{
			get { return _ch1_Selected; }
		}
		
		/// <summary>
		/// Only when auto-status is enabled: the connection is flushed, with any error logged and
		/// handled, and auto-status is then switched off on the device regardless.
		/// </summary>
		protected override void _Disconnect()
		{
			// on disconnect stop the track update from the plugged device
			if (_proc.AutoStatus.Enabled)
			{
				try
				{
					((IDeviceConnection)_device).FlushConnection();
				}
				catch (Exception ex)
				{
					Log.WriteStringToLog(ex, "_Disconnect");
					ExceptionHandler.Handle(ex);
				}

				_proc.SendCmd_WriteAutoStatus(false);
			}
		}

		/// <summary>
		/// Subscribes to processor data and error events, to every processor parameter's
		/// PropertyChanged and to each channel's DataChanged; _DetachEvents must remove the same
		/// set.
		/// </summary>
		protected override void _AttachEvents()
		{
			_proc.DataChanged += new DataChangedEventHandler(On_DeviceDataChanged);
			_proc.ErrorResponse += new ErrorEventHandler(On_ErrorResponse);

			foreach (Parameter par in _proc.Parameters.Values)
				par.PropertyChanged += Parameter_ValueChanged;

			foreach (Channel chan in _proc.Channels)
				chan.DataChanged += new DataChangedEventHandler(On_ChannelDataChanged);
		}

		protected override void _DetachEvents()
		{
			// Removing with a new delegate works because delegates compare equal by target and
			// method.
			_proc.DataChanged -= new DataChangedEventHandler(On_DeviceDataChanged);
			_proc.ErrorResponse -= new ErrorEventHandler(On_ErrorResponse);

			foreach (Parameter par in _proc.Parameters.Values)
				par.PropertyChanged -= Parameter_ValueChanged;

			foreach (Channel chan in _proc.Channels)
				chan.DataChanged -= new DataChangedEventHandler(On_ChannelDataChanged);
		}

		/// <summary>
		/// Going through the setter also calls OpenCloseConnection(0, false) and notifies bindings.
		/// </summary>
		protected override void _Close()
		{
			Ch1_Selected = false;
		}

		protected void On_DeviceDataChanged(object sender, DataChangedEventArgs e)
		{
			// Control may not can be accessed from a different thread
			if (!this.Dispatcher.CheckAccess())
			{
				// BeginInvoke queues the same call on the UI thread and returns without waiting.
				this.Dispatcher.BeginInvoke(new Action(() => On_DeviceDataChanged(sender, e)));
				return;
			}

			// A true result means the shared handler has already dealt with the message, so
			// nothing further is done.
			if (_OnNetv21_DeviceDataChanged(sender, e))
				return;

			// device error
			if ((e.Group == 0) && (e.Command == 12))
				UpdateErrors(_proc.Errors);
		}

		private void Parameter_ValueChanged(object sender, PropertyChangedEventArgs e)
		{
			// Control may not can be accessed from a different thread
			if (!this.Dispatcher.CheckAccess())
			{
				// Unlike the data-change handlers, this uses synchronous Invoke, so the raising
				// thread waits until the UI thread has handled the change.
				this.Dispatcher.Invoke(new Action(() => Parameter_ValueChanged(sender, e)));
				return;
			}

			Parameter par = sender as Parameter;
			if (par != null)
			{
				// Notifying makes bindings call the Ch getters, which re-read the parameter; any
				// other ID is ignored.
				switch (par.ID)
				{
					case 3: // Freq
						// The property name comes from the parameter index, e.g. Index 0 (or -1 for a
						// single parameter) gives "Ch1_TunedFreq".
						OnPropertyChanged("Ch" + (Math.Max(par.Index, 0) + 1) + "_TunedFreq");
						break;

					case 0: // Name
						OnPropertyChanged("Ch" + (Math.Max(par.Index, 0) + 1) + "_Name");
						break;

					case 1: // CH
					case 2: // GR
						OnPropertyChanged("Ch" + (Math.Max(par.Index, 0) + 1) + "_GrCh");
						break;

					default:
						break;
				}
			}
		}

		private void On_ChannelDataChanged(object sender, DataChangedEventArgs e)
		{
			// Control may not can be accessed from a different thread
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.BeginInvoke(new Action(() => On_ChannelDataChanged(sender, e)));
				return;
			}
		}

		protected void OpenCloseConnection(int i_ch, bool isChecked)
		{
		}

		/// <summary>
		/// A Normal status is always applied; any other status is applied only for the common view
		/// or the main processor.
		/// </summary>
		protected override void _SetViewStatus(object sender, bool ovr)
		{
			// sender == null -> common view status
			// sender == _device.MainProcessor -> device->processor view status 
			if ((_viewStatus == ViewStatus.Normal) || (sender == null) || (sender == _device.MainProcessor))
				Ch1_TypeWarning = (int)_viewStatus;
		}

		protected override void InitCheckAllChild()
		{
		}

		/// <summary>
		/// Selects the channel when connected; an exception shows a message box titled with the
		/// device model name and serial.
		/// </summary>
		protected override void CheckAllChild()
		{
			try
			{
				if (Connected)
				{
					Ch1_Selected = true;
				}
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "CheckAllChild");

				MessageBox.Show("Error enabling live controls", 
					SeldeVo.WDevice.GetDeviceModelName(_device.DeviceModel) + " " + _device.Serial.Value,
					MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Pairs live monitor control i with processor channel i, skipping null entries; any
		/// exception is only logged.
		/// </summary>
		protected override void InitAllChild()
		{
			// pre-initialization of the liveMonitor control
			try
			{
				if (Connected)
				{
					// only the first one let it has some sense
					for (int i = 0; i < _liveMonitorControls.Count; i++)
						if (_liveMonitorControls[i] != null)
							_liveMonitorControls[i].Init(_device, _proc.Channels[i]);
				}
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "InitAllChild");
			}
		}

		protected override void UpgradeItem()
		{
		}

		protected override void OnBrowseCompleted()
		{
		}

		/// <summary>
		/// Returns 1 whenever a device is set, which the constructor does in both branches.
		/// </summary>
		public override int GetChannelsNumber()
		{
			if (_device != null)
				return 1;

			return (base.GetChannelsNumber());
		}

		/// <summary>
		/// Values are taken through the getters, so online they are read from the device at call
		/// time.
		/// </summary>
		public override Dictionary<string, object> GetPropertyDict()
		{
			return new Dictionary<string, object>
			{
				{"Serial", Serial},
				{"Ch1_TunedFreq", Ch1_TunedFreq},
				{"Ch1_Name", Ch1_Name},
				{"Ch1_GrCh", Ch1_GrCh},
				{"Ch1_Type", Ch1_Type},
			};
		}

		/// <summary>
		/// The first call builds the settings window; later calls restore it if minimized or focus
		/// it, so only one window exists at a time.
		/// </summary>
		protected override void OnContexMenuProperties(object sender, RoutedEventArgs e)
		{
			if (_settingsWnd == null)
			{
				// ********** SETTINGS WINDOW
				_settingsWnd = new DeviceSettingsWnd();
				_settingsWnd.Device = _device;
				_settingsWnd.MultipleColumnMinWidth = 120;
				_settingsWnd.HeaderTypeName = "Wpf_SelvaVio.Devices.MTH610.Settings.ParamName";

				_settingsWnd.Settings.Add(
					new DeviceSettingsDescr
					{
						Header = "RF",
						Title = "Radio frequency settings",
						TypeName = "Wpf_SelvaVio.Devices.MTH610.Settings.ParamRf",
						Level = 0,
						ChannelsNum = 1,
						HasChHeader = true
					});
				// Level 1 with ParentHeader "RF" nests this section under the RF section.
				_settingsWnd.Settings.Add(
					new DeviceSettingsDescr
					{
						Header = "POWER PROFILES",
						Title = "RF power profiles vs frequency",
						TypeName = "Wpf_SelvaVio.Devices.MTH610.Settings.ParamPwrProfile",
						Level = 1,
						ChannelsNum = 1,
						ParentHeader = "RF"
					});
				_settingsWnd.Settings.Add(
					new DeviceSettingsDescr
					{
						Header = "AUDIO",
						Title = "Audio settings",
						TypeName = "Wpf_SelvaVio.Devices.MTH610.Settings.ParamAudio",
						Level = 0,
						ChannelsNum = 1,
						HasChHeader = true
					});
				_settingsWnd.Settings.Add(
					new DeviceSettingsDescr
					{
						Header = "SETTINGS",
						Title = "Miscellaneous settings",
						TypeName = "Wpf_SelvaVio.Devices.MTH610.Settings.ParamSettings",
						Level = 0,
						ChannelsNum = 1
					});
				_settingsWnd.Settings.Add(
					new DeviceSettingsDescr
					{
						Header = "INFO",
						Title = "Device information",
						TypeName = "Wpf_SelvaVio.Devices.MTH610.Settings.ParamInfo",
						Level = 0,
						ChannelsNum = 1
					});

				// The window's channel count comes from the processor, while each section declares
				// one channel.
				_settingsWnd.ChannelsNum = _proc.Channels.Count;

				ShowParamWnd(670, 720);
				// Cleared again by OnSettingsWnd_Closed or OnParamWndClosed after their base
				// handling.
				Ch1_Editing = true;
			}
			else
			{
				if (_settingsWnd.WindowState == WindowState.Minimized)
					_settingsWnd.WindowState = WindowState.Normal;
				else
					_settingsWnd.Focus();
			}
		}

		protected override void OnSettingsWnd_Closed(object sender, EventArgs e)
		{
			base.OnSettingsWnd_Closed(sender, e);
			Ch1_Editing = false;
		}

		protected override void OnParamWndClosed(object sender, EventArgs e)
		{
			base.OnParamWndClosed(sender, e);
			Ch1_Editing = false;
		}
		#endregion
	}
}
