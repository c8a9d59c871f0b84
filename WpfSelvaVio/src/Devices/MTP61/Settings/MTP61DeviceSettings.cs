/*
 * Provides the shared base for MTP61 settings pages. InitDevice casts the device's main processor
 * to the MTP61 processor and caches its transmitter. AttachEvents and DetachEvents then add or
 * remove the same data-changed and error handlers on both objects. InitDevice must run before
 * either of them, because they check only _device and then use _proc and _transmitter directly.
 */
using IBackgroundReader = SeldeVo.IBackgroundReader;
using SeldeVo;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MTP61.Settings
{
	public abstract class MTP61DeviceSettings : DeviceSetting
	{
		// ================================================================================
		// ПРОТЕКТЕД ПОЛЯ
		// ================================================================================
		protected SeldeVo.MTP61.Proc _proc;
		protected SeldeVo.MTP61.Transmitter _transmitter;

		// ================================================================================
		// ПРОТЕКТЕД МЕТОДЫ
		// ================================================================================
		protected override void InitDevice()
		{
			_proc = _device.MainProcessor as SeldeVo.MTP61.Proc;
			// Every later method dereferences _proc, so the cast must succeed.
			ExceptionHandler.Assert(_proc != null, "");

			_transmitter = _proc.Transmitter;
		}

		// ================================================================================
		// ПАБЛИК МЕТОДЫ
		// ================================================================================
		public override void AttachEvents()
		{
			if (_device != null)
			{
				// The same two handlers are attached to both processor and transmitter, so a
				// change or error from either one reaches the page.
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
				//Остановка обработки DataBitsMessage
				IBackgroundReader reader = _proc as IBackgroundReader;
				// Only a processor that implements IBackgroundReader is stopped; any other
				// processor skips straight to unsubscribing.
				if (reader != null)
					reader.BackgroundReaderStop();

				_proc.DataChanged -= OnDeviceDataChanged;
				_proc.ErrorResponse -= OnDeviceErrorResponse;
				_transmitter.DataChanged -= OnDeviceDataChanged;
				_transmitter.ErrorResponse -= OnDeviceErrorResponse;
			}
		}
	}
}
