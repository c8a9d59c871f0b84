/*
 * Drives a diagnostics settings panel for one optical channel of a BFLx2 device. It shows the
 * channel label and, for transmit channels, the laser current and its allowed range at each
 * optical power setting. After the base class initialises the device, the channel is resolved and
 * the controls are filled. Parameter change events then redraw only the affected parts.
 * UpdateSelectedPower and UpdateAntennaIdColour both end by calling UpdateTxLaserCurrent. Through
 * that call, the limit colouring always follows the current power choice and on/off state.
 */
using System.Windows;
using System.Windows.Media;
using Brarolio.Core.DataList;
using SeldeVo.BFLx2;
using static SeldeVo.BFLx2.DataId;
using SeldeVo.Extensions;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.BFLx2.Settings
{
	public partial class ParamOptChDiagnostic : BFLx2DeviceSettings
	{
		#region members

		protected OpticalChannel _channel;
		/// <summary>
		/// Holds the TX_LINK_PWR value, which selects the limit pair: 0 for the first and 1 for the
		/// second. UpdateTxLaserCurrent reads it, so it must be set before limits are coloured.
		/// </summary>
		private int _activePower;

		#endregion  members

		public ParamOptChDiagnostic()
		{
			InitializeComponent();
			_gridMain = gridMain;
		}

		protected override void InitDevice()
		{
			base.InitDevice();

			// The cast throws if the channel at ChIndex is not an OpticalChannel.
			_channel = (OpticalChannel)_proc.Channels[ChIndex];
			ExceptionHandler.Assert(_channel != null, string.Empty);
		}

		protected override void IntilizeControls()
		{
			anntennaId.Label = _channel.Label;

			if (_channel is TxOpticalChannel ch)
			{
				txtLaserCurrent.Tag = ch.DiagnosticParameters[(ushort)UserBasic.UserId.DIAGNO_TX_LAS_DET_I];

				var hide = true;
				var config = _proc.Config.ChannelsConfig[ChIndex] as TxChannelConfig;
				if (config != null)
				{
					// A negative bound marks a limit pair as unset. For example, limits {-1, 50}
					// leave the first pair's labels empty, and if both pairs are unset, the limits
					// row is collapsed.
					if (config.LaserCurrentLimits[0][0] >= 0 && config.LaserCurrentLimits[0][1] >= 0)
					{
						lblPwrLimit1.Text = $"@{config.OpticalPower_mW[0]} mW:";
						txtPwrLimit1.Text = $"[{config.LaserCurrentLimits[0][0]} - {config.LaserCurrentLimits[0][1]}] mA";
						hide = false;
					}
					if (config.LaserCurrentLimits[1][0] >= 0 && config.LaserCurrentLimits[1][1] >= 0)
					{
						lblPwrLimit2.Text = $"@{config.OpticalPower_mW[1]} mW:";
						txtPwrLimit2.Text = $"[{config.LaserCurrentLimits[1][0]} - {config.LaserCurrentLimits[1][1]}] mA";
						hide = false;
					}

					// When the config is not a TxChannelConfig, this is skipped and the row keeps
					// its height.
					if (hide) rowLimits.Height = new(0);
				}
			}
			else
			{
				lblLaserCurrent.Visibility = Visibility.Collapsed;
				txtLaserCurrent.Visibility = Visibility.Collapsed;
				rowLimits.Height = new(0);
			}
		}

		public override void AttachEvents()
		{
			base.AttachEvents();

			foreach (var param in _channel.DiagnosticParameters.Values) param.PropertyChanged += Parameter_ValueChanged;
			foreach (var param in _channel.UserParameters.Values) param.PropertyChanged += Parameter_ValueChanged;
			foreach (var param in _channel.DiagnosticParameters.Values) param.PropertyChanged += Parameter_ValueChanged;
		}

		public override void DetachEvents()
		{
			base.DetachEvents();

			foreach (var param in _channel.DiagnosticParameters.Values) param.PropertyChanged -= Parameter_ValueChanged;
			foreach (var param in _channel.UserParameters.Values) param.PropertyChanged -= Parameter_ValueChanged;
			foreach (var param in _channel.DiagnosticParameters.Values) param.PropertyChanged -= Parameter_ValueChanged;
		}

		protected override void UpdateParameters()
		{
			UpdateTxLaserCurrent();
			UpdateAntennaIdColour();
			UpdateSelectedPower();
		}
    
		private void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Events can arrive on non-UI threads. The handler re-enters itself on the dispatcher
			// thread before it touches any controls.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(() => Parameter_ValueChanged(sender, e));
				return;
			}

			if (sender is Parameter param)
			{
				// Only parameters in domain 0 are routed; others are ignored.
				if (param.DomainId == 0)
				{
					switch ((UserBasic.UserId)param.ID)
					{
						case UserBasic.UserId.TX_LINK_ENABLE:
						case UserBasic.UserId.MODE:
						case UserBasic.UserId.BOOST_DC:
							UpdateAntennaIdColour();
							break;
              
						case UserBasic.UserId.TX_LINK_PWR:
							UpdateSelectedPower();
							break;
                  
						case UserBasic.UserId.DIAGNO_TX_LAS_DET_I:
							UpdateTxLaserCurrent();
							break;
					}
				}
			}
		}

		private void UpdateTxLaserCurrent()
		{
			if (_channel is TxOpticalChannel ch)
			{
				if (ch.IsOn)
				{
					UpdateCurrentMilliAmpere(txtLaserCurrent);
					
					var laserCurrmA = ch.DiagnosticParameters[(uint)UserBasic.UserId.DIAGNO_TX_LAS_DET_I].GetInt();
					var config = _proc.Config.ChannelsConfig[ChIndex] as TxChannelConfig;
					if (config != null)
					{
						// The measured current passes when it is inside the active pair's range,
						// bounds included. With limits [40, 60] mA, 60 passes and 65 turns that
						// pair's text red. The inactive pair always keeps the normal colour. For
						// any _activePower other than 0 or 1, the colours stay unchanged.
						switch (_activePower)
						{
							case 0:
								txtPwrLimit1.Foreground = (config.LaserCurrentLimits[_activePower][0] <= laserCurrmA &&
								                           laserCurrmA <= config.LaserCurrentLimits[_activePower][1])
									? DeviceSetting._colorParamNotChanged
									: Brushes.Red;
								txtPwrLimit2.Foreground = DeviceSetting._colorParamNotChanged;
								break;
							case 1:
								txtPwrLimit1.Foreground = DeviceSetting._colorParamNotChanged;
								txtPwrLimit2.Foreground = (config.LaserCurrentLimits[_activePower][0] <= laserCurrmA &&
								                           laserCurrmA <= config.LaserCurrentLimits[_activePower][1])
									? DeviceSetting._colorParamNotChanged
									: Brushes.Red;
								break;
						}
					}
				}

				else
				{
					txtLaserCurrent.Text =  "-";
					txtPwrLimit1.Foreground = DeviceSetting._colorParamNotChanged;
					txtPwrLimit2.Foreground = DeviceSetting._colorParamNotChanged;
				}
			}
		}

		private void UpdateSelectedPower()
		{
			try
			{
				// The finally block still refreshes the laser current display if reading the
				// parameter throws.
				_activePower = _channel.UserParameters[(uint)UserBasic.UserId.TX_LINK_PWR].GetInt();
				switch (_activePower)
				{
					case 0:
						// The label for the active power setting takes the header brush, and the
						// other label takes the normal colour.
						lblPwrLimit1.Foreground = (Brush)Application.Current.Resources["HeaderForegroundBrush"];
						lblPwrLimit2.Foreground = DeviceSetting._colorParamNotChanged;
						break;

					case 1:
						lblPwrLimit2.Foreground = (Brush)Application.Current.Resources["HeaderForegroundBrush"];
						lblPwrLimit1.Foreground = DeviceSetting._colorParamNotChanged;
						break;
				}
			}
			finally
			{
				UpdateTxLaserCurrent();
			}
		}

		private void UpdateAntennaIdColour()
		{
			if (_channel.IsOn)
			{
				anntennaId.PowerColor = GetAntennaOnColour();
			}
			else
			{
				anntennaId.PowerColor = Brushes.Gray;
			}

			UpdateTxLaserCurrent();
		}

		private Brush GetAntennaOnColour()
		{
			// Returns blue when the booster is active, green when the channel is on without it,
			// and gray when it is off.
			return (_channel.IsOn) ? ((_channel.IsBoosterActive) ? Brushes.Blue : Brushes.Green) : Brushes.Gray;
		}
	}
}
