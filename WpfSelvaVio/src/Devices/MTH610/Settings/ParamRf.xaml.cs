/*
 * Code-behind for an RF settings page that ties a receive-frequency up/down control, group and
 * channel combo boxes and a power combo box to transmitter and processor parameters. A
 * channel-memory helper fills the group and channel lists and raises a selection event, which
 * pushes the stored channel frequency into the tuned-frequency view model. Parameter change
 * notifications are moved onto the UI thread and refresh controls by parameter ID. Apply saves the
 * frequency first, then writes a changed group/channel unless it is hidden or blocked by the power
 * profile, then writes power. While channel memory is still being read, the group and channel
 * controls stay disabled until the read-done event.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Brarolio.Core;
using Brarolio.Core.DataList;
using SeldeVo;
using SeldeVo.MTP61;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.Plugin.ViewModels;
using Wpf_SelvaVio.UC;

namespace Wpf_SelvaVio.Devices.MTH610.Settings
{
	public partial class ParamRf : MTH610DeviceSettings
	{
		/// <summary>
		/// Created in IntilizeControls and used for every group/channel read and write; its
		/// selected index is treated as "no selection" when it is -1.
		/// </summary>
		Wpf_SelvaVio.Plugin.ChMemHelper _chMemHelper;
		
		/// <summary>
		/// Wraps processor parameter 3, which is two-way bound to updRxFreq in MHz and supplies
		/// FrequencyHz when saving; it is disposed in DetachEvents.
		/// </summary>
		public LegacyTunedFrequencyViewModel LegacyTunedFrequencyViewModel { get; private set; }

		public ParamRf()
		{
			InitializeComponent();
			_gridMain = gridMain;
		}

		protected override void IntilizeControls()
		{
			_chMemHelper = new ChMemHelper
			(
				this, _device, cmbGr, cmbCh,
				true, txtGrDescr, _transmitter
			)
			{
				ShowGroupDescr = true
			};

			cmbGr.SelectionChanged += _chMemHelper.OnGroupSelectionChanged;
			cmbCh.SelectionChanged += _chMemHelper.OnChannelSelectionChanged;

			LegacyTunedFrequencyViewModel = new LegacyTunedFrequencyViewModel(_proc.Parameters[3] as NumericParameter);
			
			// One range step per configured range, with limits converted from Hz to MHz at 3
			// decimals and the PLL step as the increment for every range.
			foreach (var i in _proc.Config.Ranges)
			{
				updRxFreq.RangeSteps.Add(new NumericUpDownRangeStep
				{
					Max = DataConverter.FreqHzToMHz(i.Max, 3),
					Min = DataConverter.FreqHzToMHz(i.Min, 3),
					Step = DataConverter.FreqHzToMHz(_proc.Config.PllStep, 3),
					DecimalPlaces = 3
				});
			}
			updRxFreq.SetBinding(MahApps.Metro.Controls.NumericUpDown.ValueProperty, new System.Windows.Data.Binding("FrequencyMHz")
			{
				Source = LegacyTunedFrequencyViewModel,
				Mode = System.Windows.Data.BindingMode.TwoWay
			});
			updRxFreq.Tag = LegacyTunedFrequencyViewModel;
			
			_chMemHelper.CreateGroupChannels(_transmitter.TunedChannel);

			Plugin.DeviceSetting.InitializeComboBox(cmbPower, _transmitter.Parameters[4]);
			var i2 = 0;
			// Labels are added in order with a zero-based Tag; the first empty label stops the
			// loop, so no label after it is shown.
			foreach (var i in _proc.PowerTable.Labels.Values)
			{
				string power = i.GetStringValue();
				
				if (string.IsNullOrEmpty(power)) break;

				cmbPower.Items.Add(new ComboBoxItem
				{
					Content = power,
					Tag = i2++
				});
			}

			IChMemMgr chMem = _proc;

			// If channel memory is being read or not fully read, a fresh read starts and the
			// channel controls stay disabled until OnChMem_RdDone re-enables them.
			if (chMem.Running || !chMem.ChMem.AllRead())
			{
				chMem.RdDone += OnChMem_RdDone;
				_proc.Activity += OnProcessorActivity;
				_chMemHelper.AttachEvents();
				chMem.ReadChMem(true);
				btnViewChMem.IsEnabled = false;
				cmbCh.IsEnabled = false;
				cmbGr.IsEnabled = false;
			}
			
			// The subscription comes before Init, so a selection change raised during Init already
			// reaches OnChGrSelectionChanged.
			_chMemHelper.ChGrSelectionChanged += OnChGrSelectionChanged;
			_chMemHelper.Init(_transmitter.TunedChannel);
		}

		public override void AttachEvents()
		{
			var proc = _proc;
			base.AttachEvents();

			// Transmitter and processor parameters share one handler, which filters by DomainId 0
			// and by ID.
			foreach (var i in _transmitter.Parameters.Values) i.PropertyChanged += Parameter_ValueChanged;
			foreach (var i in _proc.Parameters.Values) i.PropertyChanged += Parameter_ValueChanged;
		}

		public override void DetachEvents()
		{
			var proc = _proc;
			base.DetachEvents();
			((IChMemMgr) proc).RdDone -= OnChMem_RdDone;
			_proc.Activity -= OnProcessorActivity;
			_chMemHelper.DetachEvents();
			
			LegacyTunedFrequencyViewModel.Dispose();

			foreach (var i in _proc.Parameters.Values) i.PropertyChanged -= Parameter_ValueChanged;
			foreach (var i in _transmitter.Parameters.Values) i.PropertyChanged -= Parameter_ValueChanged;
		}

		protected override void _OnDeviceDataChanged(Norberio.Protocol.Msg.DataChangedEventArgs e)
		{
		}

		protected override void UpdateParameters()
		{
			// Pending edits in the view model are discarded before the controls are refreshed from
			// device values.
			LegacyTunedFrequencyViewModel.Revert();
			UpdateTunedFrequency();
			UpdateTunedChannel();
			UpdatePower();
		}

		void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// When raised off the UI thread, the handler calls itself again through a synchronous
			// Dispatcher.Invoke and then returns.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(() => Parameter_ValueChanged(sender, e));
				return;
			}

			var param = sender as Parameter;
			if (param != null && param.DomainId == 0)
				switch (param.ID)
				{
					// IDs 1 and 2 are the parameters EvidenceChanges pairs with cmbGr and cmbCh,
					// so either one refreshes the whole group/channel display.
					case 1:
						UpdateTunedChannel();
						break;
					case 2:
						UpdateTunedChannel();
						break;
					case 3:
						UpdateTunedFrequency();
						break;
					case 4:
						UpdatePower();
						break;
				}
		}

		void OnChMem_RdDone(object sender, ActivityDoneEventArgs e)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(()=> OnChMem_RdDone(sender, e));
				return;
			}

			btnViewChMem.IsEnabled = true;
			cmbCh.IsEnabled = true;
			cmbGr.IsEnabled = true;
			UpdateTunedChannel();
		}

		protected override void EvidenceChanges()
		{
			DeviceSetting.CheckChanged(updRxFreq);
			DeviceSetting.CheckChanged(cmbGr, _transmitter.Parameters[1]);
			DeviceSetting.CheckChanged(cmbCh, _transmitter.Parameters[2]);
			DeviceSetting.CheckChanged(cmbPower);
		}

		void ControlFrequencyRange()
		{
		}

		void OnChGrSelectionChanged(object sender, EventArgs e)
		{
			// A zero frequency from the helper leaves the current view model value unchanged.
			if (_chMemHelper.SelectetFreq != 0)
			{
				LegacyTunedFrequencyViewModel.FrequencyMHz = DataConverter.FreqHzToMHz(_chMemHelper.SelectetFreq, 3);
			}

			// Only an editable group/channel slot allows typing a frequency; otherwise the control
			// is disabled and its buttons are hidden.
			updRxFreq.IsEnabled = _chMemHelper.IsSelectedGrChEditable;
			updRxFreq.HideUpDownButtons = !_chMemHelper.IsSelectedGrChEditable;
		}

		void UpdateTunedFrequency()
		{
			DeviceSetting.SetValue(updRxFreq);
		}

		void UpdateTunedChannel()
		{
			UpdateTunedFrequency();
			
			_chMemHelper.SetGroupChannel
			(
				cmbGr,
				_transmitter.TunedChannel.Group
			);
			// For the SYNC group no channel is shown: cmbCh is cleared and disabled instead of
			// selected.
			if (_transmitter.TunedChannel.Group != _proc.SyncGroup)
				_chMemHelper.SetGroupChannel
				(
					cmbCh,
					_transmitter.TunedChannel.Channel
				);
			else
			{
				cmbCh.IsEnabled = false;
				cmbCh.SelectedIndex = -1;
			}

			UpdateGrDescr();
			ControlFrequencyRange();
		}

		void UpdateGrDescr()
		{
			var grId = _chMemHelper.GetSelGroupChannel(cmbGr);
			if (grId >= 0)
			{
				// The SYNC group gets a fixed label rather than a memory group description.
				var descr = grId != _proc.SyncGroup ? _proc.ChMem.Groups[grId].Descr : "SYNC group";

				txtGrDescr.Text = descr;
			}
		}

		void UpdatePower()
		{
			DeviceSetting.SetValue(cmbPower);
		}

		public override bool Apply()
		{
			var res = true;

			var wr = false;

			// wr becomes true when SaveFrequency reports a successful save.
			wr = SaveFrequency();

			var grId = _chMemHelper.GetSelGroupChannel(cmbGr);
			var chId = _chMemHelper.GetSelGroupChannel(cmbCh);

			// && binds tighter than ||, so tuning is attempted when a selected group differs from
			// the tuned group, or a selected channel differs from the tuned channel.
			if (grId != -1 && grId != _transmitter.TunedChannel.Group || chId != -1 && chId != _transmitter.TunedChannel.Channel)
			{
				if (grId != _proc.SyncGroup && _proc.ChMem.Groups[grId].IsHidden)
				{
					string e;
					e = "Selected group is hidden.\n";

					e += "Please select another one";
					MyMessageBox.Show(this, e, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				}
				else if (grId != _proc.SyncGroup && chId != -1 && _proc.ChMem.Groups[grId].Channels[chId].IsHidden)
				{
					string e;
					e = "Selected channel is hidden.\n";

					e += "Please select another one";
					MyMessageBox.Show(this, e, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				}
				// A memory group is tuned only with a selected channel.
				else if (chId != -1 || grId == _proc.SyncGroup)
				{
					// The SYNC group is tuned with frequency 0 and skips the power-profile check
					// below.
					var Freq = grId != _proc.SyncGroup ? _proc.ChMem.Groups[grId].Channels[chId].Freq : 0;

					if (grId != _proc.SyncGroup && !IsFrequencyAlloweByPwrProfile(Freq))
					{
						var str = string.Format("Frequency {0:F3} MHz not allowed by current power profile.", DataConverter.FreqHzToMHz(Freq, 3));

						str += Environment.NewLine;

						str += "Channel can not be loaded.";
						MyMessageBox.Show(this, str, MessageBoxButton.OK, MessageBoxImage.Exclamation);
					}
					else
					{
						try
						{
							// After a frequency write, the thread waits 2 s before sending the
							// tune command.
							if (wr) Thread.Sleep(2000);
							_transmitter.SendCmd_WriteTuneCh(grId, chId);
							// res is always true here, so a tune command that did not throw makes
							// Apply return true.
							wr |= res;
						}
						catch (Exception ex)
						{
							Log.WriteStringToLog(ex, "Apply");
							ExceptionHandler.Handle(ex, true);
						}
					}
				}
			}

			// Power is written last; the result is true if the frequency save, the tune or the
			// power write reported a write.
			wr |= UpdateParameter(cmbPower);
			
			return wr;
		}

		private void BtnSaveFrequency_Click(object sender, RoutedEventArgs e)
		{
			SaveFrequency();
		}

		/// <summary>
		/// The helper receives the profile check and the error callback. On success it tunes to the
		/// selected channel only if that is a visible memory slot outside the SYNC group, waits 500
		/// ms, then requests parameter 3 again so the shown frequency follows the device.
		/// </summary>
		private bool SaveFrequency()
		{
			if (_chMemHelper.SaveFreqOnCurrentChannel(this, null, LegacyTunedFrequencyViewModel.FrequencyHz, IsFrequencyAlloweByPwrProfile, ShowFreqProfileError))
			{
				var groupIdx = _chMemHelper.GetSelGroupChannel(cmbGr);
				var chIdx = _chMemHelper.GetSelGroupChannel(cmbCh);

				if (groupIdx != -1 && chIdx != -1 && groupIdx != _proc.SyncGroup
				                   && !_proc.ChMem.Groups[groupIdx].IsHidden
				                   && !_proc.ChMem.Groups[groupIdx].Channels[chIdx].IsHidden)
				{
					_transmitter.SendCmd_WriteTuneCh(groupIdx, chIdx);
				}

				Thread.Sleep(500);
				_proc.SendCmd_DataListReadData(_transmitter.Parameters[3]);

				return true;
			}
			else return false;
		}
		
		private bool IsFrequencyAlloweByPwrProfile(int freqHz)
		{
			// Parameter 207 holds the active power profile index. A negative value allows every
			// frequency; otherwise a frequency passes only if that profile's maximum power there
			// is above 0.
			int pwrProf = (int)_proc.Parameters[207].GetDoubleValue();
			return (pwrProf < 0) || (_proc.PwrProfiles[pwrProf].GetMaxPowerOnFreq(freqHz) > 0);
		}

		/// <summary>
		/// Message used as the callback when a frequency save is refused; it ends with "Frequency
		/// can not be saved" instead of Apply's channel wording.
		/// </summary>
		private void ShowFreqProfileError(int freqHz)
		{
			var str = string.Format("Frequency {0:F3} MHz not allowed by current power profile.", DataConverter.FreqHzToMHz(freqHz, 3));

			str += Environment.NewLine;

			str += "Frequency can not be saved.";

			MyMessageBox.Show(this, str, MessageBoxButton.OK, MessageBoxImage.Exclamation);
		}
	}
}
