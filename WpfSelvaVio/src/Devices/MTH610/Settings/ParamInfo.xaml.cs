using System;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MTH610.Settings
{
	/// <summary>
	/// Device information: serial, versions and the frequency bands of the configuration. Filled
	/// once; nothing here is sent to the device.
	/// </summary>
	public partial class ParamInfo : MTH610DeviceSettings
	{
		public ParamInfo()
		{
			InitializeComponent();
		}

		protected override void IntilizeControls()
		{
			lblSerial.Text = Formatter.Serial(_device);
			lblVersion.Text = Formatter.Version(_device.ProductVer);
			lblBootVersion.Text = Formatter.Version(_device.BootloaderVer);

			// One line per band, in MHz.
			foreach (var range in _proc.Config.Ranges)
				lblRange.Text += Formatter.FreqRange(DataConverter.FreqHzToMHz(range.Min, 3), DataConverter.FreqHzToMHz(range.Max, 3)) + Environment.NewLine;
		}
	}
}
