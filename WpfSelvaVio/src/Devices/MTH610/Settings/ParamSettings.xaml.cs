/*
 * Settings page for display, LED, battery and optional Bluetooth parameters of the processor.
 * IntilizeControls binds each control to a processor parameter and hides the Bluetooth group
 * unless parameter 209 is positive. Change notifications refresh the one matching control by
 * parameter ID, UpdateParameters refreshes all of them, and Apply writes each one, returning true
 * if any write reported a change.
 */
using System.Windows.Controls;
using Brarolio.Core.DataList;
using SeldeVo;
using SeldeVo.MTP61;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MTH610.Settings
{
	public partial class ParamSettings : MTH610DeviceSettings
	{
		/// <summary>
		/// Set once in IntilizeControls from parameter 209; when false, every Bluetooth refresh,
		/// change check and write is skipped.
		/// </summary>
		bool _btAvailable;
		public ParamSettings()
		{
			InitializeComponent();
			_gridMain = gridMain;
		}

		protected override void IntilizeControls()
		{
			_btAvailable = _proc.Parameters[209].GetDoubleValue() > 0;
			if (_btAvailable) DeviceSetting.InitializeComboBox(cmbBtEn, _proc.Parameters[208]);
			else grbBt.Visibility = System.Windows.Visibility.Collapsed;
			DeviceSetting.InitializeComboBox(cmbBatteryMode, _proc.Parameters[223], _proc.DataList.Enums);
			DeviceSetting.InitializeComboBox(cmbBatteryType, _proc.Parameters[232], _proc.DataList.Enums);
			DeviceSetting.InitializeNumericUpDown(updLedBrightness, _proc.Parameters[201]);
			DeviceSetting.InitializeComboBox(cmbLedStyle, _proc.Parameters[200], _proc.DataList.Enums);
			DeviceSetting.InitializeNumericUpDown(updDpyBrightness, _proc.Parameters[202]);
			DeviceSetting.InitializeNumericUpDown(updDpyLowTimeout, _proc.Parameters[203]);
			DeviceSetting.InitializeNumericUpDown(updDpyOffTimeout, _proc.Parameters[204]);
			// The combo is first initialized from parameter 205, then its items are cleared and
			// replaced by four fixed choices whose Tags are seconds, with 0 for OFF.
			DeviceSetting.InitializeComboBox(cmbDpyLockTimeout, _proc.Parameters[205]);
			cmbDpyLockTimeout.Items.Clear();

			cmbDpyLockTimeout.Items.Add(new ComboBoxItem
			{
				Content = "OFF",
				Tag = 0
			});
			cmbDpyLockTimeout.Items.Add(new ComboBoxItem
			{
				Content = "15s",
				Tag = 15
			});
			cmbDpyLockTimeout.Items.Add(new ComboBoxItem
			{
				Content = "30s",
				Tag = 30
			});
			cmbDpyLockTimeout.Items.Add(new ComboBoxItem
			{
				Content = "60s",
				Tag = 60
			});
		}

		public override void AttachEvents()
		{
			base.AttachEvents();
			// Only processor parameters are watched; the handler ignores any outside domain 0 or
			// with an ID not in its switch.
			foreach (var i in _proc.Parameters.Values) i.PropertyChanged += Parameter_ValueChanged;
		}

		public override void DetachEvents()
		{
			base.DetachEvents();
			foreach (var i in _proc.Parameters.Values) i.PropertyChanged -= Parameter_ValueChanged;
		}

		void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Off the UI thread, the handler re-runs itself through a synchronous
			// Dispatcher.Invoke and returns.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(()=> Parameter_ValueChanged(sender, e));
				return;
			}

			var param = sender as Parameter;
			// Parameter 208 (Bluetooth) refreshes cmbBtEn through UpdateBt, which checks
			// _btAvailable.
			if (param != null && param.DomainId == 0)
				switch (param.ID)
				{
					case 208:
						UpdateBt();
						break;
					case 202:
						UpdateDisplayBrightness();
						break;
					case 203:
						UpdateDisplayLowTimeout();
						break;
					case 204:
						UpdateDisplayOffTimeout();
						break;
					case 205:
						UpdateDisplayLockTimeout();
						break;
					case 201:
						UpdateLedBrightness();
						break;
					case 200:
						UpdateLedStyle();
						break;
					case 223:
						UpdateBatteryMode();
						break;
					case 232:
						UpdateBatteryType();
						break;
				}
		}

		/// <summary>
		/// Refreshes every control, in the same way as the per-ID cases in Parameter_ValueChanged.
		/// </summary>
		protected override void UpdateParameters()
		{
			UpdateDisplayBrightness();
			UpdateDisplayLowTimeout();
			UpdateDisplayOffTimeout();
			UpdateDisplayLockTimeout();
			UpdateLedBrightness();
			UpdateLedStyle();
			UpdateBatteryMode();
			UpdateBatteryType();
			UpdateBt();
		}

		protected override void EvidenceChanges()
		{
			DeviceSetting.CheckChanged(updDpyBrightness);
			DeviceSetting.CheckChanged(updDpyLowTimeout);
			DeviceSetting.CheckChanged(updDpyOffTimeout);
			DeviceSetting.CheckChanged(cmbDpyLockTimeout);
			DeviceSetting.CheckChanged(updLedBrightness);
			DeviceSetting.CheckChanged(cmbLedStyle);
			DeviceSetting.CheckChanged(cmbBatteryMode);
			DeviceSetting.CheckChanged(cmbBatteryType);
			// The Bluetooth combo is checked only when available, matching UpdateBt and Apply.
			if(_btAvailable)
				DeviceSetting.CheckChanged(cmbBtEn);
		}

		#region UpdateParameters

		void UpdateDisplayBrightness()
		{
			DeviceSetting.SetValue(updDpyBrightness);
		}

		void UpdateDisplayLowTimeout()
		{
			DeviceSetting.SetValue(updDpyLowTimeout);
		}

		void UpdateDisplayOffTimeout()
		{
			DeviceSetting.SetValue(updDpyOffTimeout);
		}

		void UpdateDisplayLockTimeout()
		{
			DeviceSetting.SetValue(cmbDpyLockTimeout);
		}

		void UpdateLedBrightness()
		{
			DeviceSetting.SetValue(updLedBrightness);
		}

		void UpdateLedStyle()
		{
			DeviceSetting.SetValue(cmbLedStyle);
		}

		void UpdateBatteryMode()
		{
			DeviceSetting.SetValue(cmbBatteryMode);
		}

		void UpdateBatteryType()
		{
			DeviceSetting.SetValue(cmbBatteryType);
		}

		void UpdateBt()
		{
			if(_btAvailable)
				DeviceSetting.SetValue(cmbBtEn);
		}

		#endregion

		#region Apply

		/// <summary>
		/// |= on bool does not short-circuit, so every write runs even after an earlier one returns
		/// true; Bluetooth is written first, and only when available.
		/// </summary>
		public override bool Apply()
		{
			var res = false;
			if(_btAvailable)
				res |= UpdateParameter(cmbBtEn);
			res |= UpdateParameter(cmbBatteryMode);
			res |= UpdateParameter(cmbBatteryType);
			res |= UpdateParameter(updDpyBrightness);
			res |= UpdateParameter(updDpyLowTimeout);
			res |= UpdateParameter(updDpyOffTimeout);
			res |= UpdateParameter(cmbDpyLockTimeout);
			res |= UpdateParameter(updLedBrightness);
			res |= UpdateParameter(cmbLedStyle);
			return res;
		}

		#endregion
	}
}
