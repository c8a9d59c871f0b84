/*
 * A WPF settings page for an MTP61 device that edits the receive frequency, the tuned group and
 * channel, and the transmit power. IntilizeControls connects a channel-memory helper to the group
 * and channel combo boxes, builds frequency range steps from the processor config, binds the
 * frequency control to a view model, and fills the power list. If channel memory is still being
 * read, the channel controls stay disabled until RdDone arrives. Parameter change events from the
 * transmitter and processor are moved to the UI thread and routed by ID to the Update methods.
 * Apply saves the frequency, writes a new tuned channel if the selection allows it, then applies
 * power.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.IconPacks;
using Brarolio.Core.DataList;
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using SeldeVo;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.Plugin.ViewModels;
using Wpf_SelvaVio.UC;

namespace Wpf_SelvaVio.Devices.MTP61.Settings
{
	public partial class ParamRf : MTP61DeviceSettings
    {
		/// <summary>
		/// Created in IntilizeControls and then used by the selection handlers, the Update methods,
		/// Apply and SaveFrequency, so none of these can run before IntilizeControls.
		/// </summary>
		private ChMemHelper _chMemHelper;

		public LegacyTunedFrequencyViewModel LegacyTunedFrequencyViewModel { get; private set; }

		public ParamRf() : base()
        {
            InitializeComponent();
			_gridMain = gridMain;
		}

		protected override void IntilizeControls()
		{
			_chMemHelper = new ChMemHelper(this, _device,
				cmbGr, cmbCh, true, txtGrDescr,
				_transmitter, null)
			{
				ShowGroupDescr = true,
			};
			cmbGr.SelectionChanged += _chMemHelper.OnGroupSelectionChanged;
			cmbCh.SelectionChanged += _chMemHelper.OnChannelSelectionChanged;

            // Wraps processor parameter 3, which Parameter_ValueChanged routes to
            // UpdateTunedFrequency; the `as` cast passes null if that parameter is not a
            // NumericParameter.
            LegacyTunedFrequencyViewModel = new LegacyTunedFrequencyViewModel(_proc.Parameters[3U] as Brarolio.Core.DataList.NumericParameter);

            // range
            foreach (FreqRange r in _proc.Config.Ranges)
			{
				// Adds one step per configured range, converted from Hz to MHz, and all ranges
				// share the PLL step; three decimal places in MHz gives 1 kHz resolution.
				updRxFreq.RangeSteps.Add(new NumericUpDownRangeStep
				{
					Max = DataConverter.FreqHzToMHz(r.Max),
					Min = DataConverter.FreqHzToMHz(r.Min),
					Step = DataConverter.FreqHzToMHz(_proc.Config.PllStep),
					DecimalPlaces = 3
				});
			}

            // TwoWay, so typed values reach FrequencyMHz, which OnChGrSelectionChanged also sets
            // and SaveFrequency reads back as FrequencyHz.
            updRxFreq.SetBinding(NumericUpDown.ValueProperty, new System.Windows.Data.Binding
            {
                Source = LegacyTunedFrequencyViewModel,
                Path = new PropertyPath(nameof(LegacyTunedFrequencyViewModel.FrequencyMHz)),
                Mode = System.Windows.Data.BindingMode.TwoWay,
            });
            updRxFreq.Tag = LegacyTunedFrequencyViewModel;

			_chMemHelper.CreateGroupChannels(_transmitter.TunedChannel);

            // tran power
            DeviceSetting.InitializeComboBox(cmbPower, _transmitter.Parameters[4U]);
            // Each item's Tag is its position among the added labels: the first label gets 0, the
            // second 1. The loop stops at the first null or empty label, so any labels after it
            // are not added.
            int i = 0;
            foreach (Brarolio.Core.DataList.Parameter prm in _proc.PowerTable.Labels.Values)
            {
                string txt = prm.GetStringValue();
                if (string.IsNullOrEmpty(txt))
                {
                    break;
                }

                cmbPower.Items.Add(
                    new ComboBoxItem
                    {
                        Content = txt,
                        Tag = i++,
                    }
                );
            }

            // chmem
            IChMemMgr chMemMgr = _proc;
            // Channel memory is reread when the manager is busy or not every entry has been read,
            // and the channel controls stay disabled until OnChMem_RdDone re-enables them.
            // DetachEvents removes these handlers even when this branch did not add them, and
            // removing a handler that was never added has no effect.
            if (chMemMgr.Running || !chMemMgr.ChMem.AllRead())
            {
                chMemMgr.RdDone += OnChMem_RdDone;
                _proc.Activity += OnProcessorActivity;
                _chMemHelper.AttachEvents();
                chMemMgr.ReadChMem(true);
                btnViewChMem.IsEnabled = false;
                cmbCh.IsEnabled = false;
                cmbGr.IsEnabled = false;
            }

            _chMemHelper.ChGrSelectionChanged += OnChGrSelectionChanged;
            // Init runs after ChGrSelectionChanged is subscribed, so OnChGrSelectionChanged can
            // respond to the selection Init makes.
            _chMemHelper.Init(_transmitter.TunedChannel);
        }

        public override void AttachEvents()
		{
			// Every transmitter and processor parameter shares one handler, which filters by
			// DomainId and ID.
			base.AttachEvents();

			// tran
			foreach (var v in _transmitter.Parameters.Values)
			{
				v.PropertyChanged += Parameter_ValueChanged;
			}

			// proc
			foreach (var v in _proc.Parameters.Values)
			{
				v.PropertyChanged += Parameter_ValueChanged;
			}
		}

		public override void DetachEvents()
		{
			var proc = _proc;

			base.DetachEvents();

			// chmem
			((IChMemMgr)proc).RdDone -= OnChMem_RdDone;
			_proc.Activity -= OnProcessorActivity;
			_chMemHelper.DetachEvents();

            // Disposed here but created only in IntilizeControls, so the page must be initialized
            // again before its frequency control can be used.
            LegacyTunedFrequencyViewModel.Dispose();

            // proc
            foreach (var v in _proc.Parameters.Values)
			{
				v.PropertyChanged -= Parameter_ValueChanged;
			}

			// tran
			foreach (var v in _transmitter.Parameters.Values)
			{
				v.PropertyChanged -= Parameter_ValueChanged;
			}
		}

		protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
		{
		}

		protected override void UpdateParameters()
        {
            // Revert is applied before the controls reload; UpdateTunedChannel refreshes the
            // frequency again, so updRxFreq is set twice.
            LegacyTunedFrequencyViewModel.Revert();
            UpdateTunedFrequency();
			UpdateTunedChannel();
			UpdatePower();
        }

        private void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Parameter belongs to the transmitter => Call from non UI thread!
            if (!Dispatcher.CheckAccess())
            {
                // Invoke blocks the calling thread until the UI thread has run the repeated call,
                // which then passes the CheckAccess test.
                Dispatcher.Invoke(new Action(() =>
                {
                    Parameter_ValueChanged(sender, e);
                }));
                return;
            }

            // IDs 1 and 2 are the group and channel that EvidenceChanges checks, and ID 4 is the
            // power parameter that cmbPower was built from. Only DomainId 0 counts, and other IDs
            // are ignored.
            if (sender is Brarolio.Core.DataList.Parameter param && param.DomainId == 0)
            {
                switch (param.ID)
                {
                    case 1:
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
		}

		private void OnChMem_RdDone(object sender, ActivityDoneEventArgs e)
		{
			// Parameter belongs to the processor => Call from non UI thread!
			if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() =>
                {
					OnChMem_RdDone(sender, e);
				}));
				return;
			}

			// Re-enables the controls that IntilizeControls disabled while the read was pending.
			btnViewChMem.IsEnabled = true;
			cmbCh.IsEnabled = true;
			cmbGr.IsEnabled = true;

			UpdateTunedChannel();
		}

		protected override void EvidenceChanges()
		{
			DeviceSetting.CheckChanged(updRxFreq);

			DeviceSetting.CheckChanged(cmbGr, _transmitter.Parameters[1U]);
			DeviceSetting.CheckChanged(cmbCh, _transmitter.Parameters[2U]);
			DeviceSetting.CheckChanged(cmbPower);
		}

		private void ControlFrequencyRange()
		{
		}

		private void OnChGrSelectionChanged(object sender, EventArgs e)
		{
            // update frequency selection only if a valid channel is available
			if (_chMemHelper.SelectetFreq != 0)
			{
                LegacyTunedFrequencyViewModel.FrequencyMHz = DataConverter.FreqHzToMHz(_chMemHelper.SelectetFreq);
            }

            updRxFreq.IsEnabled = _chMemHelper.IsSelectedGrChEditable;
			updRxFreq.HideUpDownButtons = !_chMemHelper.IsSelectedGrChEditable;
		}

		private void UpdateTunedFrequency()
		{
            DeviceSetting.SetValue(updRxFreq);
        }

		private void UpdateTunedChannel()
		{
			UpdateTunedFrequency();

            // The group is set first; in the sync group the channel combo is cleared and disabled
            // instead of being set.
            _chMemHelper.SetGroupChannel(cmbGr, _transmitter.TunedChannel.Group);
            if (_transmitter.TunedChannel.Group != _proc.SyncGroup)
            {
                _chMemHelper.SetGroupChannel(cmbCh, _transmitter.TunedChannel.Channel);
            }
            else
            {
                cmbCh.IsEnabled = false;
                cmbCh.SelectedIndex = -1;
            }

			UpdateGrDescr();
			ControlFrequencyRange();
        }

		private void UpdateGrDescr()
		{
			int g = _chMemHelper.GetSelGroupChannel(cmbGr);
			// A negative value means no group is selected, and the description text is left as it
			// was.
			if (g >= 0)
			{
				if (g != _proc.SyncGroup)
				{
					txtGrDescr.Text = _proc.ChMem.Groups[g].Descr;
				}
				else
				{
					txtGrDescr.Text = "SYNC group";
				}
			}
		}

		private void UpdatePower()
		{
			DeviceSetting.SetValue(cmbPower);
		}

		public override bool Apply()
		{
			// rc is never set to false here, so `changed |= rc` below always marks a change after
			// a channel write.
			bool rc = true, changed = false;

			// save rx freq
			changed = SaveFrequency();

			// channel
			int group = _chMemHelper.GetSelGroupChannel(cmbGr);
			int chan = _chMemHelper.GetSelGroupChannel(cmbCh);
			// A write is attempted only if the selected group or channel differs from what the
			// transmitter is tuned to. The hidden checks are skipped for the sync group.
			if ((group != -1 && group != _transmitter.TunedChannel.Group)
				||
				(chan != -1 && chan != _transmitter.TunedChannel.Channel))
			{
				bool hidden = false;
                if (group != _proc.SyncGroup)
				{
					if (_proc.ChMem.Groups[group].IsHidden)
					{
						string msg = "Selected group is hidden.\n";
						msg += "Please select another one";
						MyMessageBox.Show(this, msg, MessageBoxButton.OK, MessageBoxImage.Exclamation);
						hidden = true;
					}
					else if (chan != -1 && _proc.ChMem.Groups[group].Channels[chan].IsHidden)
					{
						string msg = "Selected channel is hidden.\n";
						msg += "Please select another one";
						MyMessageBox.Show(this, msg, MessageBoxButton.OK, MessageBoxImage.Exclamation);
						hidden = true;
					}
				}

				// The channel's stored frequency must pass the power-profile check before the tune
				// command is sent; if it fails, only a message is shown.
				if (!hidden && chan != -1)
				{
					int freqHz = _proc.ChMem.Groups[group].Channels[chan].Freq;
					if (!IsFrequencyAlloweByPwrProfile(freqHz))
					{
						string txt = string.Format("Frequency {0:F3} MHz not allowed by current power profile.", DataConverter.FreqHzToMHz(freqHz));
						txt += Environment.NewLine;
						txt += "Channel can not be loaded.";
						MyMessageBox.Show(this, txt, MessageBoxButton.OK, MessageBoxImage.Exclamation);
					}
					else
					{
						try
						{
							// The 2 s sleep runs only when SaveFrequency has just written, and it
							// blocks the calling thread.
							if (changed)
							{
								// Give processor some time to settle...
								Thread.Sleep(2000);
							}

							// Write tune channel
							_transmitter.SendCmd_WriteTuneCh(group, chan);

							// Remember that something has changed
							changed |= rc;
						}
						catch (Exception ex)
						{
							Log.WriteStringToLog(ex, "Apply");
							ExceptionHandler.Handle(ex);
						}
					}
				}
            }

			// transmit power
			changed |= UpdateParameter(cmbPower);

			return changed;
		}

		private void BtnSaveFrequency_Click(object sender, RoutedEventArgs e)
		{
			SaveFrequency();
		}

		private bool SaveFrequency()
		{
            // The helper stores the frequency on the current channel using the profile check and
            // error callback given here. On success the same valid, non-sync, non-hidden channel
            // is tuned again so the transmitter picks up the new value.
            if (_chMemHelper.SaveFreqOnCurrentChannel(this, null, LegacyTunedFrequencyViewModel.FrequencyHz, IsFrequencyAlloweByPwrProfile, ShowFreqProfileError))
            {
                int group = _chMemHelper.GetSelGroupChannel(cmbGr);
                int chan = _chMemHelper.GetSelGroupChannel(cmbCh);
                if (group != -1 && chan != -1 && group != _proc.SyncGroup
                    && !_proc.ChMem.Groups[group].IsHidden
                    && !_proc.ChMem.Groups[group].Channels[chan].IsHidden)
                {
                    _transmitter.SendCmd_WriteTuneCh(group, chan);
                }

                // After a short pause, transmitter parameter 3 is read again; its change event
                // then refreshes updRxFreq.
                Thread.Sleep(500);
                _proc.SendCmd_DataListReadData(_transmitter.Parameters[3U]);
                return true;
            }

            return false;
        }

        private bool IsFrequencyAlloweByPwrProfile(int freqHz)
		{
			// The value of processor parameter 208 is used as an index into PwrProfiles; a
			// negative value allows every frequency. Otherwise a frequency passes only when that
			// profile's maximum power on it is above zero.
			int i = (int)_proc.Parameters[208U].GetDoubleValue();
			return (i < 0) || (_proc.PwrProfiles[i].GetMaxPowerOnFreq(freqHz) > 0);
		}

		private void ShowFreqProfileError(int freqHz)
		{
			string txt = string.Format("Frequency {0:F3} MHz not allowed by current power profile.", DataConverter.FreqHzToMHz(freqHz));
			txt += Environment.NewLine;
			txt += "Frequency can not be saved.";
			MyMessageBox.Show(this, txt, MessageBoxButton.OK, MessageBoxImage.Exclamation);
		}
	}
}
