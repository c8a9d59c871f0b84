/*
 * Provides the MTH610 audio settings page, binding seven controls to device parameters: mic gain
 * from the processor, the rest from the transmitter. UpdateParameters refreshes every control at
 * once, while parameter change events refresh only the control for that parameter. EvidenceChanges
 * marks edited controls, and Apply writes all seven back to the device.
 */
using MahApps.Metro.Controls;
using System;
using System.ComponentModel;
using System.Windows.Controls;
using Brarolio.Core.Data;
using Brarolio.Core.DataList;
using SeldeVo;
using SeldeVo.MTP61;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MTH610.Settings
{
	/// <summary>
	/// Interaction logic for ParamAudio.xaml
	/// </summary>
	public partial class ParamAudio : MTH610DeviceSettings
	{
		public ParamAudio()
		{
			InitializeComponent();
			_gridMain = this.gridMain;
		}

		/// <summary>
		/// Mic gain uses processor parameter 103 and the others transmitter parameters; the limiter
		/// combo gets no enum table, unlike the other combos, and PTT uses InitializeCheckBox.
		/// </summary>
		protected override void IntilizeControls()
		{
			// mic gain
			DeviceSetting.InitializeNumericUpDown(updMicGain, _proc.Parameters[103]);

			// mod BW
			DeviceSetting.InitializeComboBox(cmbModBw, _transmitter.Parameters[5], _proc.DataList.Enums);

			// limiter
			DeviceSetting.InitializeComboBox(cmbLimiter, _transmitter.Parameters[101]);

			// high pass filter
			DeviceSetting.InitializeComboBox(cmbHpf, _transmitter.Parameters[108], _proc.DataList.Enums);

			// mic phase
			DeviceSetting.InitializeComboBox(cmbMicPh, _transmitter.Parameters[106], _proc.DataList.Enums);

			// PTT
			DeviceSetting.InitializeCheckBox(cmbPtt, _transmitter.Parameters[105]);

			// mic power
			DeviceSetting.InitializeComboBox(cmbMicPwr, _transmitter.Parameters[102], _proc.DataList.Enums);
		}

		#region Device Connection
		/// <summary>
		/// Subscribes to both parameter sets after the base handlers, so a change in either reaches
		/// Parameter_ValueChanged.
		/// </summary>
		public override void AttachEvents()
		{
			base.AttachEvents();

			foreach (Parameter par in _transmitter.Parameters.Values)
				par.PropertyChanged += Parameter_ValueChanged;

			foreach (Parameter par in _proc.Parameters.Values)
				par.PropertyChanged += Parameter_ValueChanged;
		}

		public override void DetachEvents()
		{
			// Base handlers and the background reader are stopped before the parameter handlers
			// are removed.
			base.DetachEvents();

			foreach (Parameter par in _proc.Parameters.Values)
				par.PropertyChanged -= Parameter_ValueChanged;

			foreach (Parameter par in _transmitter.Parameters.Values)
				par.PropertyChanged -= Parameter_ValueChanged;
		}

		protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
		{
		}
		#endregion

		#region Parameters
		protected override void UpdateParameters()
		{
			UpdateGain();
			UpdateChMod();
			UpdateLimiter();
			UpdateHPF();
			UpdateSigPhase();
			UpdatePtt();
			UpdateMicPwr();
		}

		/// <summary>
		/// Runs synchronously on the UI thread, then refreshes only the control whose parameter ID
		/// matches; IDs without a case are ignored.
		/// </summary>
		private void Parameter_ValueChanged(object sender, PropertyChangedEventArgs e)
		{
			// Control may not can be accessed from a different thread
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(new Action(() => Parameter_ValueChanged(sender, e)));
				return;
			}

			Parameter par = sender as Parameter;
			// System parameters
			if ((par != null) && (par.DomainId == 0))
			{
				switch (par.ID)
				{
					case 103:	// mic gain
						UpdateGain();
						break;
					case 5:		// mod BW
						UpdateChMod();
						break;
					case 101:   // limiter 
						UpdateLimiter();
						break;
					case 108:	// high pass filter 
						UpdateHPF();
						break;
					case 106:   // mic phase
						UpdateSigPhase();
						break;
					case 105:	// PTT
						UpdatePtt();
						break;
					case 102:	// mic power
						UpdateMicPwr();
						break;
				}
			}
		}

		/// <summary>
		/// Each control is checked separately so every edited one is marked.
		/// </summary>
		protected override void EvidenceChanges()
		{
			DeviceSetting.CheckChanged(updMicGain);
			DeviceSetting.CheckChanged(cmbModBw);
			DeviceSetting.CheckChanged(cmbLimiter);
			DeviceSetting.CheckChanged(cmbHpf);
			DeviceSetting.CheckChanged(cmbMicPh);
			DeviceSetting.CheckChanged(cmbPtt);
			DeviceSetting.CheckChanged(cmbMicPwr);
		}

		private void UpdateGain()
		{
			DeviceSetting.SetValue(updMicGain);
		}

		private void UpdateChMod()
		{
			DeviceSetting.SetValue(cmbModBw);
		}

		private void UpdateLimiter()
		{
			DeviceSetting.SetValue(cmbLimiter);
		}

		private void UpdateHPF()
		{
			DeviceSetting.SetValue(cmbHpf);
		}

		private void UpdateSigPhase()
		{
			DeviceSetting.SetValue(cmbMicPh);
		}

		private void UpdatePtt()
		{
			DeviceSetting.SetValue(cmbPtt);
		}

		private void UpdateMicPwr()
		{
			DeviceSetting.SetValue(cmbMicPwr);
		}
		#endregion

		#region Data
		/// <summary>
		/// Returns true if any control's update returned true; because |= does not short-circuit,
		/// all seven are always attempted.
		/// </summary>
		public override bool Apply()
		{
			bool res = false;

			res |= UpdateParameter(updMicGain);
			res |= UpdateParameter(cmbModBw);
			res |= UpdateParameter(cmbLimiter);
			res |= UpdateParameter(cmbPtt);
			res |= UpdateParameter(cmbMicPwr);
			res |= UpdateParameter(cmbHpf);
			res |= UpdateParameter(cmbMicPh);

			return res;
		}
		#endregion
	}
}
