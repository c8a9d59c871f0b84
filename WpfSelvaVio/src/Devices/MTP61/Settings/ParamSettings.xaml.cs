/*
 * Provides an MTP61 settings page for display, LED, battery mode and Bluetooth parameters.
 * IntilizeControls binds each control to a parameter by its ID, and UpdateParameters copies every
 * value into its control. Parameter_ValueChanged refreshes a single control when a domain-0
 * parameter changes, and EvidenceChanges marks controls whose values differ. Apply writes the
 * controls back through UpdateParameter and returns true if any write returned true. The Bluetooth
 * group exists only when parameter 210 is above 0, and each Bluetooth step checks _btAvailable.
 */
using Brarolio.Core.DataList;
using SeldeVo;
using static Norberio.Protocol.Msg;
using SeldeVo.Extensions;
using System.Windows;
using System.Windows.Controls;
using SeldeVo.MTP61;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MTP61.Settings
{
	/// <summary>
	/// Interaction logic for ParamSettings.xaml
	/// </summary>
	public partial class ParamSettings : MTP61DeviceSettings
	{
		// ================================================================================
		// ПОЛЯ
		// ================================================================================
		private bool _btAvailable;

		// ================================================================================
		// КОНСТРУКТОРЫ
		// ================================================================================
		public ParamSettings()
			: base()
		{
			InitializeComponent();

			// Stores the XAML root grid in the base-class field _gridMain.
			_gridMain = gridMain;
		}

		// ================================================================================
		// ПРОТЕКТЕД МЕТОДЫ
		// ================================================================================
		protected override void IntilizeControls()
		{
			// For example, a value of 0 in parameter 210 gives false, so cmbBtEn is never
			// initialized and the Bluetooth group is hidden. Every later use of cmbBtEn is guarded
			// by this flag.
			_btAvailable = _proc.Parameters[210].GetDoubleValue() > 0;
			if (_btAvailable)
			{
				DeviceSetting.InitializeComboBox(cmbBtEn, _proc.Parameters[209]);
			}
			else
			{
				grbBt.Visibility = Visibility.Collapsed;
			}

			// Настройка режима батареек
			DeviceSetting.InitializeComboBox(cmbBatteryMode, _proc.Parameters[224], _proc.DataList.Enums);

			// Настройка яркости индикации батарейки
			DeviceSetting.InitializeNumericUpDown(updLedBrightness, _proc.Parameters[201]);
			// Combos with enumerated values receive DataList.Enums; cmbBtEn and cmbDpyLockTimeout
			// are initialized without it.
			DeviceSetting.InitializeComboBox(cmbLedStyle, _proc.Parameters[200], _proc.DataList.Enums);

			// Настройки дисплея
			DeviceSetting.InitializeNumericUpDown(updDpyBrightness, _proc.Parameters[202]);
			DeviceSetting.InitializeNumericUpDown(updDpyLowTimeout, _proc.Parameters[203]);
			DeviceSetting.InitializeNumericUpDown(updDpyOffTimeout, _proc.Parameters[204]);
			DeviceSetting.InitializeComboBox(cmbDpyDir, _proc.Parameters[205], _proc.DataList.Enums);
			DeviceSetting.InitializeComboBox(cmbDpyLockTimeout, _proc.Parameters[206]);
			// Clear drops any items the call above placed, so the lock timeout always shows
			// exactly these four fixed choices. Each Tag holds the number shown in its label, with
			// 0 for OFF.
			cmbDpyLockTimeout.Items.Clear();

			cmbDpyLockTimeout.Items.Add(new ComboBoxItem { Content = "OFF", Tag = 0 });
			cmbDpyLockTimeout.Items.Add(new ComboBoxItem { Content = "15s", Tag = 15 });
			cmbDpyLockTimeout.Items.Add(new ComboBoxItem { Content = "30s", Tag = 30 });
			cmbDpyLockTimeout.Items.Add(new ComboBoxItem { Content = "60s", Tag = 60 });
		}

		// ================================================================================
		// ПАБЛИК МЕТОДЫ
		// ================================================================================
		public override void AttachEvents()
		{
			base.AttachEvents();

			// Subscribes to every parameter, not just the ones on this page; the handler filters
			// them by domain and ID.
			foreach (Parameter item in _proc.Parameters.Values)
			{
				// Подключение к событию изменения значения
				item.PropertyChanged += Parameter_ValueChanged;
			}
		}

		public override void DetachEvents()
		{
			base.DetachEvents();

			foreach (Parameter item in _proc.Parameters.Values)
			{
				// Отключение от события изменения значения
				item.PropertyChanged -= Parameter_ValueChanged;
			}
		}

		// ================================================================================
		// ОБРАБОТЧИКИ СОБЫТИЙ УСТРОЙСТВА
		// ================================================================================
		private void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// PropertyChanged can fire off the UI thread. Invoke re-runs this handler
			// synchronously on the dispatcher thread, and the return keeps the body from running
			// twice.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(() => Parameter_ValueChanged(sender, e));
				return;
			}

			// Получение запрошенного параметра
			Parameter parameter = sender as Parameter;

			// Проверка на общий домен и номер параметра
			if ((parameter != null) && (parameter.DomainId == 0))
			{
				// Parameter 209 (Bluetooth) refreshes cmbBtEn through UpdateBt, which checks
				// _btAvailable.
				switch (parameter.ID)
				{
					case 209:
						{
							UpdateBt();
						}
						break;
					// Each case refreshes exactly one control. IDs not listed, including 210, are
					// ignored.
					case 202:
						{
							UpdateDisplayBrightness();
						}
						break;
					case 203:
						{
							UpdateDisplayLowTimeout();
						}
						break;
					case 204:
						{
							UpdateDisplayOffimeout();
						}
						break;
					case 205:
						{
							UpdateDisplayDirection();
						}
						break;
					case 206:
						{
							UpdateDisplayLockTimeout();
						}
						break;
					case 201:
						{
							UpdateLedBrightness();
						}
						break;
					case 200:
						{
							UpdateLedStyle();
						}
						break;
					case 224:
						{
							UpdateBatteryMode();
						}
						break;
				}
			}
		}

		/// <summary>
		/// Pulls the current value of every parameter into its control. UpdateBt does nothing when
		/// Bluetooth is unavailable.
		/// </summary>
		protected override void UpdateParameters()
		{
			UpdateDisplayBrightness();
			UpdateDisplayLowTimeout();
			UpdateDisplayOffimeout();
			UpdateDisplayDirection();
			UpdateDisplayLockTimeout();
			UpdateLedBrightness();
			UpdateLedStyle();
			UpdateBatteryMode();
			UpdateBt();
		}

		/// <summary>
		/// cmbBtEn is checked only when _btAvailable is true, because otherwise it was never bound
		/// to parameter 209.
		/// </summary>
		protected override void EvidenceChanges()
		{
			DeviceSetting.CheckChanged(updDpyBrightness);
			DeviceSetting.CheckChanged(updDpyLowTimeout);
			DeviceSetting.CheckChanged(updDpyOffTimeout);
			DeviceSetting.CheckChanged(cmbDpyDir);
			DeviceSetting.CheckChanged(cmbDpyLockTimeout);
			DeviceSetting.CheckChanged(updLedBrightness);
			DeviceSetting.CheckChanged(cmbLedStyle);
			DeviceSetting.CheckChanged(cmbBatteryMode);
			if (_btAvailable)
			{
				DeviceSetting.CheckChanged(cmbBtEn);
			}
		}

		// ================================================================================
		// ИНТЕРФЕЙС
		// ================================================================================
		private void UpdateDisplayBrightness()
		{
			DeviceSetting.SetValue(updDpyBrightness);
		}

		private void UpdateDisplayLowTimeout()
		{
			DeviceSetting.SetValue(updDpyLowTimeout);
		}

		private void UpdateDisplayOffimeout()
		{
			DeviceSetting.SetValue(updDpyOffTimeout);
		}

		private void UpdateDisplayDirection()
		{
			DeviceSetting.SetValue(cmbDpyDir);
		}

		private void UpdateDisplayLockTimeout()
		{
			DeviceSetting.SetValue(cmbDpyLockTimeout);
		}

		private void UpdateLedBrightness()
		{
			DeviceSetting.SetValue(updLedBrightness);
		}

		private void UpdateLedStyle()
		{
			DeviceSetting.SetValue(cmbLedStyle);
		}

		private void UpdateBatteryMode()
		{
			DeviceSetting.SetValue(cmbBatteryMode);
		}

		private void UpdateBt()
		{
			if (_btAvailable)
			{
				DeviceSetting.SetValue(cmbBtEn);
			}
		}

		/// <summary>
		/// The non-short-circuit |= makes UpdateParameter run for every control even after one
		/// returns true. For example, if only cmbDpyDir returns true, the result is true and all
		/// the other writes still run.
		/// </summary>
		public override bool Apply()
		{
			bool result = false;

			if (_btAvailable)
			{
				result |= UpdateParameter(cmbBtEn);
			}
			result |= UpdateParameter(cmbBatteryMode);
			result |= UpdateParameter(updDpyBrightness);
			result |= UpdateParameter(updDpyLowTimeout);
			result |= UpdateParameter(updDpyOffTimeout);
			result |= UpdateParameter(cmbDpyDir);
			result |= UpdateParameter(cmbDpyLockTimeout);
			result |= UpdateParameter(updLedBrightness);
			result |= UpdateParameter(cmbLedStyle);

			return result;
		}
	}
}
