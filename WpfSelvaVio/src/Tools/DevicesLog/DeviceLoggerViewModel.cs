/*
 * Wraps one status logger device as a row of the logger window, exposing its channels, serial and
 * one ConfigParam object per column: model, channel name, tuned group/channel, frequency and
 * status. Changes raised by the model, name and status columns are re-raised as
 * ChannelParamChanged with the device and the channel picked by index, and Visible notifies
 * bindings when it changes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using SeldeVo;
namespace Wpf_SelvaVio.Tools.DevicesLog
{
    public class DeviceLoggerViewModel : INotifyPropertyChanged
    {
        private readonly WDevice _device;
        public event EventHandler<ChannelParamEventArgs> ChannelParamChanged;
        public IStatusLoggerDevice Device;
        public StatusLoggerChannels Channels;
        bool _visible;
        public bool Visible
        {
            get => _visible;
            set
            {
                if (_visible != value)
                {
                    _visible = value;
                    OnPropertyChanged(nameof(Visible));
                }
            }
        }

        public String Serial { get; private set; }

        public ConfigParam DeviceModel { get; private set; }
        public ConfigParam ChName { get; private set; }
        public ConfigParam ChTuned { get; private set; }
        public ConfigParam ChFreq { get; private set; }
        public ConfigParam Status { get; private set; }
        /// <summary>
        /// Visible is set before anything else, so rows start shown. A null device leaves every
        /// member null; a non-null device is cast with as and then dereferenced, so it must
        /// implement IStatusLoggerDevice or a NullReferenceException follows.
        /// </summary>
        public DeviceLoggerViewModel(WDevice device)
        {
            _device = device;

            Visible = true;

            if (_device != null)
            {
                Device = _device as IStatusLoggerDevice;
                Channels = Device.StatusLoggerChannels;

                if (_device.Serial != null)
                    Serial = _device.Serial.Value;

                DeviceModel = new ConfigParam() { Device = _device, ParamType = ConfigParamType.DeviceModel };
                DeviceModel.ConfigParamChanged += OnConfigParamChanged;
                ChName = new ConfigParam() { Device = _device, Channels = Device.StatusLoggerChannels, ParamType = ConfigParamType.ChName };
                ChName.ConfigParamChanged += OnConfigParamChanged;
                // ChTuned and ChFreq are not subscribed, so their changes are not forwarded to the
                // window.
                ChTuned = new ConfigParam() { Device = _device, Channels = Device.StatusLoggerChannels, ParamType = ConfigParamType.GrCh };
                ChFreq = new ConfigParam() { Device = _device, Channels = Device.StatusLoggerChannels, ParamType = ConfigParamType.Freq };
                Status = new ConfigParam() { Device = _device, Channels = Device.StatusLoggerChannels, ParamType = ConfigParamType.Status };
                Status.ConfigParamChanged += OnConfigParamChanged;
            }
        }

        private void OnConfigParamChanged(object sender, ConfigParamEventArgs e)
        {
            if (ChannelParamChanged != null)
                ChannelParamChanged(this, new ChannelParamEventArgs
                {
                    Device = Device,
                    Channel = Channels[e.Index],
                    Index = e.Index,
                    ParamChangedType = e.ParamChangedType,
                    ParamType = e.ParamType
                });
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
