/*
 * Common base for the MTH610 settings pages. InitDevice caches the device's Proc and Transmitter,
 * and AttachEvents and DetachEvents subscribe or remove the same data and error handlers on both,
 * doing nothing without a device.
 */
using System.Windows;
using System.Windows.Controls;
using Brarolio.Core.DataList;
using SeldeVo;
using SeldeVo.MTP61;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MTH610.Settings
{
	public abstract class MTH610DeviceSettings : DeviceSetting
	{
		protected Proc _proc;
		protected Transmitter _transmitter;

		protected override void InitDevice()
		{
			_proc = _device.MainProcessor as Proc;
			ExceptionHandler.Assert(_proc != null);
			_transmitter = _proc.Transmitter;
		}

		public override void AttachEvents()
		{
			if (_device != null)
			{
				_proc.DataChanged += OnDeviceDataChanged;
				_proc.ErrorResponse += OnDeviceErrorResponse;

				_transmitter.DataChanged += OnDeviceDataChanged;
				_transmitter.ErrorResponse += OnDeviceErrorResponse;
			}
		}

		public override void DetachEvents()
		{
			if (_device != null)
			{
				// Background reading is stopped before handlers are removed, and only when the
				// processor implements IBackgroundReader.
				IBackgroundReader bgReader = _proc as IBackgroundReader;
				if (bgReader != null)
					bgReader.BackgroundReaderStop();

				_proc.DataChanged -= OnDeviceDataChanged;
				_proc.ErrorResponse -= OnDeviceErrorResponse;

				_transmitter.DataChanged -= OnDeviceDataChanged;
				_transmitter.ErrorResponse -= OnDeviceErrorResponse;
			}
		}
	}
}
