/*
 * Wraps one WDevice for the walk-test view. The constructor takes the main processor as
 * IWalkTestDevice, fetches its walk-test channels and builds one ConfigParam for each displayed
 * value, all sharing that device and channel list. Changes from most of these parameters go
 * through OnConfigParamChanged and are re-raised as a single ChannelParamChanged event that adds
 * the device and the channel at the reported index. Started locks the model and one channel name
 * while a test runs, and Visible raises PropertyChanged for binding.
 */
namespace Wpf_SelvaVio.WalkTest
{
	using System;
	using System.Linq;
	using System.ComponentModel;
	using SeldeVo;
	using System.Windows.Media;

	public class WalkTestDevice : INotifyPropertyChanged
	{
		/// <summary>
		/// Read only inside the constructor; all later access goes through Device.
		/// </summary>
		private WDevice _device;
		private bool _visible;

		/// <summary>
		/// The single outlet for parameter changes. Subscribers receive the channel already looked
		/// up from WalkTestChannels.
		/// </summary>
		public event ChannelParaChangedEventHandler ChannelParamChanged;

		/// <summary>
		/// Null when no device was given or when its main processor does not implement
		/// IWalkTestDevice. Every ConfigParam receives this same reference.
		/// </summary>
		public IWalkTestDevice Device;
		/// <summary>
		/// Shared by all per-channel parameters and indexed with the event index in
		/// OnConfigParamChanged.
		/// </summary>
		public WalkTestChannels WalkTestChannels;
		public bool Visible
		{
			get
			{
				return this._visible;
			}
			set
			{
				// Equal assignments are ignored, so PropertyChanged fires only on a real change.
				if (this._visible != value)
				{
					this._visible = value;
					this.OnPropertyChanged(nameof(Visible));
				}
			}
		}

		public string DeviceName { get; private set; }
		public string Serial { get; private set; }
		public ConfigParam DeviceModel { get; private set; }
		public ConfigParam DeviceBattery { get; private set; }

		public ConfigParam ChName { get; private set; }
		public ConfigParam ChTuned { get; private set; }
		public ConfigParam Detector { get; private set; }
		public ConfigParam ChFreq { get; private set; }

		public ConfigParam RssiA { get; private set; }
		public ConfigParam RssiB { get; private set; }
		public ConfigParam ChannelNoiseA { get; private set; }
		public ConfigParam ChannelNoiseB { get; private set; }
		public ConfigParam ChannelMargin { get; private set; }
		public ConfigParam RssiSq { get; private set; }
		public ConfigParam NoiseSq { get; private set; }

		public ConfigParam ModRms { get; private set; }
		public ConfigParam ModPeak { get; private set; }
		public ConfigParam Ptt { get; private set; }
		public ConfigParam Battery { get; private set; }

		public ConfigParam Status { get; private set; }

		public WalkTestDevice(WDevice device)
		{
			this._device = device;
			// The backing field starts false, so this raises PropertyChanged, although no handler
			// can be attached yet.
			this.Visible = true;

			// With a null device every parameter property stays null. Started uses DeviceModel and
			// ChName, so it needs a non-null device.
			if (this._device is not null)
			{
				// The main processor must implement IWalkTestDevice. The cast yields null
				// otherwise, and WalkTestChannels below then stays null.
				this.Device = this._device.MainProcessor as IWalkTestDevice;
				this.DeviceName = WDevice.GetCommercialName(this._device.DeviceModel);

				// Serial is left null when the device reports none.
				if (_device.Serial != null)
					this.Serial = this._device.Serial.Value;

                // DeviceModel and DeviceBattery apply to the whole device and get no
                // WalkTestChannels. Their changes are still forwarded with the channel found at
                // the event's index.
                this.DeviceModel = new ConfigParam
                {
                    Device = this.Device,
                    ParamType = ConfigParamType.DeviceModel
                };
                this.DeviceModel.ConfigParamChanged += this.OnConfigParamChanged;

                this.DeviceBattery = new ConfigParam
                {
                    Device = this.Device,
                    ParamType = ConfigParamType.DeviceBattery
                };
                this.DeviceBattery.ConfigParamChanged += this.OnConfigParamChanged;

                // The null-conditional leaves this null when Device is null, and every channel
                // parameter below then shares that null list.
                this.WalkTestChannels = this.Device?.GetWalkTestChannels;
                this.ChName = new ConfigParam
                {
                    Device = this.Device,
                    WalkTestChannels = this.WalkTestChannels,
                    ParamType = ConfigParamType.ChName
                };
                this.ChName.ConfigParamChanged += this.OnConfigParamChanged;

                // ChTuned and ChFreq are the only parameters built without a ConfigParamChanged
                // subscription, so their changes never reach ChannelParamChanged.
                ChTuned = new ConfigParam
                {
                    Device = this.Device,
                    WalkTestChannels = this.WalkTestChannels,
                    ParamType = ConfigParamType.GrCh,
                };

                ChFreq = new ConfigParam
                {
                    Device = this.Device,
                    WalkTestChannels = this.WalkTestChannels,
                    ParamType = ConfigParamType.Freq,
                };

                this.Detector = new ConfigParam
                {
                    Device = this.Device,
                    WalkTestChannels = this.WalkTestChannels,
                    ParamType = ConfigParamType.Detector
                };
                this.Detector.ConfigParamChanged += this.OnConfigParamChanged;

                // Every DefaultColor given to the curve parameters (Blue, Green, Gray, Cyan,
                // White, Red, Yellow) is among the colors CurveSelector offers in its palette.
                this.RssiA = new ConfigParam
                {
                    Device = this.Device,
                    WalkTestChannels = this.WalkTestChannels,
                    ParamType = ConfigParamType.RssiA,
                    DefaultColor = Colors.Blue
                };
                this.RssiA.ConfigParamChanged += this.OnConfigParamChanged;

                this.RssiB = new ConfigParam
                {
                    Device = this.Device,
                    WalkTestChannels = this.WalkTestChannels,
                    ParamType = ConfigParamType.RssiB,
                    DefaultColor = Colors.Green
                };
                this.RssiB.ConfigParamChanged += this.OnConfigParamChanged;

                this.ChannelNoiseA = new ConfigParam
                {
                    Device = this.Device,
                    WalkTestChannels = this.WalkTestChannels,
                    ParamType = ConfigParamType.ChannelNoiseA,
                    DefaultColor = Colors.Gray
                };
                this.ChannelNoiseA.ConfigParamChanged += this.OnConfigParamChanged;

                this.ChannelNoiseB = new ConfigParam
                {
                    Device = this.Device,
                    WalkTestChannels = this.WalkTestChannels,
                    ParamType = ConfigParamType.ChannelNoiseB,
                    DefaultColor = Colors.Gray
                };
                this.ChannelNoiseB.ConfigParamChanged += this.OnConfigParamChanged;

                this.ChannelMargin = new ConfigParam
                {
                    Device = this.Device,
                    WalkTestChannels = this.WalkTestChannels,
                    ParamType = ConfigParamType.ChannelMargin,
                    DefaultColor = Colors.Cyan
                };
                this.ChannelMargin.ConfigParamChanged += this.OnConfigParamChanged;

                this.RssiSq = new ConfigParam
                {
                    Device = this.Device,
                    WalkTestChannels = this.WalkTestChannels,
                    ParamType = ConfigParamType.RssiSq,
                    DefaultColor = Colors.White
                };
                this.RssiSq.ConfigParamChanged += this.OnConfigParamChanged;

                this.NoiseSq = new ConfigParam
                {
                    Device = this.Device,
                    WalkTestChannels = this.WalkTestChannels,
                    ParamType = ConfigParamType.NoiseSq,
                    DefaultColor = Colors.White
                };
                this.NoiseSq.ConfigParamChanged += this.OnConfigParamChanged;

                this.ModRms = new ConfigParam
                {
                    Device = this.Device,
                    WalkTestChannels = this.WalkTestChannels,
                    ParamType = ConfigParamType.ModRms,
                    DefaultColor = Colors.Green
                };
                this.ModRms.ConfigParamChanged += this.OnConfigParamChanged;

                this.ModPeak = new ConfigParam
                {
                    Device = this.Device,
                    WalkTestChannels = this.WalkTestChannels,
                    ParamType = ConfigParamType.ModPeak,
                    DefaultColor = Colors.Red
                };
                this.ModPeak.ConfigParamChanged += this.OnConfigParamChanged;

                this.Ptt = new ConfigParam
                {
                    Device = this.Device,
                    WalkTestChannels = this.WalkTestChannels,
                    ParamType = ConfigParamType.Ptt,
                    DefaultColor = Colors.Yellow
                };
                this.Ptt.ConfigParamChanged += this.OnConfigParamChanged;

                this.Battery = new ConfigParam
                {
                    Device = this.Device,
                    WalkTestChannels = this.WalkTestChannels,
                    ParamType = ConfigParamType.Battery,
                    DefaultColor = Colors.Blue
                };
                this.Battery.ConfigParamChanged += this.OnConfigParamChanged;

                this.Status = new ConfigParam
                {
                    Device = this.Device,
                    WalkTestChannels = this.WalkTestChannels,
                    ParamType = ConfigParamType.Status
                };
                this.Status.ConfigParamChanged += this.OnConfigParamChanged;
            }
		}

		/// <summary>
		/// Locks editing while a test runs and unlocks it afterwards. For example, Started(2, true)
		/// disables DeviceModel for the whole device and, through SetIsEnabled, only channel 2's
		/// name; Started(2, false) re-enables both. The other channel names keep their state.
		/// </summary>
		public void Started(int index, bool started)
		{
			this.DeviceModel.IsEnabled = !started;
			this.ChName.SetIsEnabled(index, !started);
		}

		/// <summary>
		/// Nothing is built when there are no listeners. When there are, e.Index both selects the
		/// channel from WalkTestChannels and is passed on as Index, so the list must be non-null
		/// and the index valid for it.
		/// </summary>
		private void OnConfigParamChanged(object sender, ConfigParamEventArgs e)
		{
			if (this.ChannelParamChanged != null)
			{
				this.ChannelParamChanged(this, new ChannelParamEventArgs
				{
					Device = this.Device,
					Channel = this.WalkTestChannels[e.Index],
					Index = e.Index,
					ParamChangedType = e.ParamChangedType,
					ParamType = e.ParamType
				});
			}
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Public, so callers can raise a notification for any property name; inside this class
		/// only Visible calls it.
		/// </summary>
		public void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
