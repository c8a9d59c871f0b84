/*
 * Shows and edits the RF link settings of one optical channel, which is either a receive (RX) or a
 * transmit (TX) channel, through combo boxes, numeric spinners and check boxes. IntilizeControls
 * fills the choice lists and ranges from _device, _proc and _opticalChannel. UpdateParameters, and
 * _OnDeviceDataChanged for each command and subcommand, copy the channel's state back into the
 * controls. EvidenceChanges marks the controls that differ from the channel. Apply sends one write
 * command per changed value and returns true when any command was sent. Each combo item carries
 * its value in Tag, and several choices depend on channel type and mode, so a mode change rebuilds
 * those lists.
 */
using MahApps.Metro.Controls;
using System;
using SeldeVo.MFL;
using static Norberio.Protocol.Msg;
using static Norberio.Protocol.NETv2Msg;
using Wpf_SelvaVio.Plugin;
using Cmd = Norberio.Protocol.NETv2Msg.Cmd;

namespace Wpf_SelvaVio.MFL.Settings
{
	/// <summary>
	/// Logica di interazione per ParamRF.xaml
	/// </summary>
	public partial class ParamRf : MFLDeviceSettings
	{
		public ParamRf()
		{
			InitializeComponent();
			// Hands the XAML root grid to the base class through its _gridMain field.
			_gridMain = gridMain;
		}

		#region General

		/// <summary>
		/// InitializeStatus runs first because its labels depend on the current mode.
		/// InitilizeFilter ends by selecting the current filter through UpdateFilter.
		/// </summary>
		protected override void IntilizeControls()
		{
			InitializeStatus();
			InitializeMode();
			InitilizeFilter();
			InitializeBpFilter();
			InitializeGainMode();
			InitializeGain();
			InitializeBooster();
			InitializeOpticalPowerCorrection();
			InitializeExternaleFilterAttenuation();
		}

		/// <summary>
		/// Items go in enum order (ANT, IFB, then IFB1 to IFB4), because Apply casts
		/// cmbMode.SelectedIndex straight to Mode. The four numbered IFB modes are offered only
		/// when the product version is at least the one given here.
		/// </summary>
		private void InitializeMode()
		{
			cmbMode.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = Mode.ANT, Tag = Mode.ANT });
			cmbMode.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = Mode.IFB, Tag = Mode.IFB });
			if (_device.ProductVer >= SeldeVo.Version.CreateFromString("1.15-rc10", false))
			{
				cmbMode.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = "1ifb", Tag = Mode.IFB1 });
				cmbMode.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = "2ifb", Tag = Mode.IFB2 });
				cmbMode.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = "3ifb", Tag = Mode.IFB3 });
				cmbMode.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = "4ifb", Tag = Mode.IFB4 });
			}
		}

		private void InitializeStatus()
		{
			cmbStatus.Items.Clear();
			// Uses the enum order, so IFB1 through IFB4 compare above ANT and IFB. Those modes
			// label the first entry "Standby" instead of "OFF", and its Tag is false in both
			// cases. This runs again on LINK_MODE, which is why the list is cleared first.
			if (_opticalChannel.Mode >= Mode.IFB1)
			{
				cmbStatus.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = "Standby", Tag = false });
			}
			else
			{
				cmbStatus.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = "OFF", Tag = false });
			}
			cmbStatus.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = "ON", Tag = true });
		}

		private void InitilizeFilter()
		{
			cmbFilter.Items.Clear();
			// A real filter choice exists only for a TX channel in ANT mode. That list holds both
			// internal filter ranges from the device config, a tunable band-pass entry when
			// available, and the fixed filters of a present, validated band-pass module, then
			// EXTERNAL. In every other case only INT_1 is listed and the combo stays disabled.
			if (_opticalChannel.Type == ChType.TX && _opticalChannel.Mode == Mode.ANT)
			{
				// A TX channel is expected to be an OptChTx, so the as-cast and the later member
				// accesses rely on that.
				OptChTx optChTx = _opticalChannel as OptChTx;

				cmbFilter.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = string.Format("{0}-{1}", _proc.DeviceConfig.IntFilter1.MinFreq, _proc.DeviceConfig.IntFilter1.MaxFreq), Tag = Filter.INT_1 });
				cmbFilter.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = string.Format("{0}-{1}", _proc.DeviceConfig.IntFilter2.MinFreq, _proc.DeviceConfig.IntFilter2.MaxFreq), Tag = Filter.INT_2 });
				if (IsTunableFilterAvailable() == true)
				{
					// The label shows the band-pass filter's current centre frequency.
					cmbFilter.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = string.Format("BPF {0} MHz", ((OptChTx)_opticalChannel).BandPassFilter.Param.FreqMHz), Tag = Filter.BAND_PASS });
				}
				if (optChTx.IsBPFilterPresent && optChTx.BandPassFilter.Info.Validated)
				{
					foreach (FixedFilter iFilt in optChTx.BandPassFilter.FixedFilters.Values)
					{
						cmbFilter.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = string.Format("{0}-{1}", iFilt.MinFreq, iFilt.MaxFreq), Tag = iFilt.Code });
					}
				}
				cmbFilter.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = "EXTERNAL", Tag = Filter.EXTERNAL });
				cmbFilter.IsEnabled = _opticalChannel.Status.On;
			}
			else
			{
				cmbFilter.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = string.Format("{0}-{1}", _proc.DeviceConfig.IntFilter1.MinFreq, _proc.DeviceConfig.IntFilter1.MaxFreq), Tag = Filter.INT_1 });
				cmbFilter.IsEnabled = false;
			}
			// Clearing the items drops the selection, so the current filter is selected again
			// here.
			UpdateFilter();
		}

		private void InitializeGain()
		{
			// Only the step size is set here. The gain limits come later from UpdateGainRange.
			nudGain.Interval = (double)_opticalChannel.Gain.Step;
		}

		private void InitializeGainMode()
		{
			// Item positions must match GainMode values, because Apply and EvidenceChanges compare
			// SelectedIndex with (int)GainMode.
			cmbGainMode.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = "Manual", Tag = GainMode.Manual });
			cmbGainMode.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = "Low noise", Tag = GainMode.LowNoise });
			cmbGainMode.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = "Normal", Tag = GainMode.Normal });
			cmbGainMode.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = "High IP3", Tag = GainMode.HighIP3 });
		}

		private void InitializeBooster()
		{
			cmbBooster.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = "Disabled", Tag = false });
			cmbBooster.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = "Auto", Tag = true });
		}

		private void InitializeOpticalPowerCorrection()
		{
			// Optical power correction exists only on RX channels, so the check box is shown only
			// for them.
			if (_opticalChannel.Type == ChType.RX)
			{
				chkOptPwrCorr.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				chkOptPwrCorr.Visibility = System.Windows.Visibility.Hidden;
			}
		}

		private void InitializeBpFilter()
		{
			if (_opticalChannel.Type == ChType.TX)
			{
				OptChTx optChTx = _opticalChannel as OptChTx;
				// The frequency spinner gets the band-pass module's limits and whole-unit steps
				// only when the module is present and validated. Otherwise the spinner is hidden
				// and the band text shows "-".
				if (optChTx.IsBPFilterPresent && optChTx.BandPassFilter.Info.Validated)
				{
					nudBpFreq.Minimum = optChTx.BandPassFilter.Info.MinFreq;
					nudBpFreq.Maximum = optChTx.BandPassFilter.Info.MaxFreq;
					nudBpFreq.Interval = 1;
				}
				else
				{
					nudBpFreq.Visibility = System.Windows.Visibility.Hidden;
					txtBpBand.Text = "-";
				}
			}
			else
			{
				nudBpFreq.Visibility = System.Windows.Visibility.Hidden;
				txtBpBand.Text = "-";
			}
		}

		private void InitializeExternaleFilterAttenuation()
		{
			// A TX channel takes its attenuation minimum, maximum and step from the channel. An RX
			// channel hides the spinner.
			if (_opticalChannel.Type == ChType.TX)
			{
				OptChTx optChTx = _opticalChannel as OptChTx;
				nudExtFiltAtt.Minimum = optChTx.ExtFilterAtt.Min;
				nudExtFiltAtt.Maximum = optChTx.ExtFilterAtt.Max;
				nudExtFiltAtt.Interval = optChTx.ExtFilterAtt.Step;
			}
			else
			{
				nudExtFiltAtt.Visibility = System.Windows.Visibility.Hidden;
			}
		}

		public override void AttachEvents()
		{
			base.AttachEvents();
		}

		public override void DetachEvents()
		{
			base.DetachEvents();
		}

		/// <summary>
		/// Performs a full refresh. UpdateStatus disables the editing controls when the link is
		/// off. UpdateMode rebuilds the filter list, so UpdateFilter reselects from the rebuilt
		/// items.
		/// </summary>
		protected override void UpdateParameters()
		{
			UpdateStatus();
			UpdateMode();
			UpdateFilter();
			UpdateGainMode();
			UpdateGain();
			UpdateGainRange();
			UpdateBooster();
			UpdateFailesafe();
			UpdateOpticalPowerCorrection();
			UpdateExternalFilterAttenuation();
		}

		protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
		{
			// LINK notifications refresh only the control that matches the subcommand. A STATUS
			// notification refreshes only the booster voltage and current readout.
			switch ((Cmd)e.Command)
			{
				case Cmd.LINK:
					switch ((SubCmd)e.SubCommand)
					{
						case SubCmd.LINK_ACTIVATE:
							UpdateStatus();
							UpdateControlEnabledOnStatusChanged();
							break;
						case SubCmd.LINK_MODE:
							// The status labels depend on the mode, so the list is rebuilt.
							// UpdateStatus must follow to restore the selection that Clear
							// removed.
							InitializeStatus();
							UpdateStatus();
							UpdateMode();
							UpdateFilterEnable();
							break;
						case SubCmd.LINK_FILTER:
							UpdateFilter();
							break;
						case SubCmd.LINK_BP_FREQ:
							UpdateBpFilter();
							break;
						case SubCmd.LINK_GAIN_MODE:
							UpdateGainMode();
							break;
						case SubCmd.LINK_GAIN_RANGE:
							UpdateGainRange();
							break;
						case SubCmd.LINK_GAIN:
							UpdateGain();
							break;
						case SubCmd.LINK_BOOST:
							UpdateBooster();
							break;
						case SubCmd.LINK_FAILSAFE:
							UpdateFailesafe();
							break;
						case SubCmd.LINK_OPT_PWR_CORR:
							UpdateOpticalPowerCorrection();
							break;
						case SubCmd.LINK_EXT_FIL_ATT:
							UpdateExternalFilterAttenuation();
							break;
					}
					break;
				case Cmd.STATUS:
					UpdateBoosterSupply();
					break;
			}
		}

		protected override void EvidenceChanges()
		{
			// Each control is compared with the channel's current value through
			// DeviceSetting.CheckChanged.
			DeviceSetting.CheckChanged(cmbMode, (int)_opticalChannel.Mode);
			DeviceSetting.CheckChanged(cmbStatus, _opticalChannel.Status.On);
			DeviceSetting.CheckChanged(cmbFilter, (int)_opticalChannel.Filter);
			DeviceSetting.CheckChanged(cmbGainMode, (int)_opticalChannel.GainMode);
			// Outside Manual mode the gain spinner shows a preset rather than the device's gain,
			// so it is never marked as changed.
			if (_opticalChannel.GainMode == GainMode.Manual)
			{
				DeviceSetting.CheckChanged(nudGain, (double)_opticalChannel.Gain.Value);
			}
			else
			{
				nudGain.Foreground = DeviceSetting._colorParamNotChanged;
			}
			DeviceSetting.CheckChanged(cmbBooster, _opticalChannel.IsBoostActive);
			DeviceSetting.CheckChanged(chkFailsafe, _opticalChannel.IsFailsafeActive);
			if (_opticalChannel.Type == ChType.RX)
			{
				DeviceSetting.CheckChanged(chkOptPwrCorr, ((OptChRx)_opticalChannel).IsOptPwrCorrActive);
			}
			else if (_opticalChannel.Type == ChType.TX)
			{
				OptChTx optChTx = _opticalChannel as OptChTx;
				if (optChTx.IsBPFilterPresent && optChTx.BandPassFilter.Info.Validated)
				{
					DeviceSetting.CheckChanged(nudBpFreq, (double)optChTx.BandPassFilter.Param.FreqMHz);
				}
				DeviceSetting.CheckChanged(nudExtFiltAtt, (double)optChTx.ExtFilterAtt.Value);
			}
			// Ends by asking the channel to read its status. A STATUS notification handled in
			// _OnDeviceDataChanged updates the booster readout.
			_opticalChannel.SendCmd_ReadStatus();
		}

		private void UpdateMode()
		{
			// The filter list and the booster visibility depend on the mode, so both are rebuilt
			// after the mode is selected.
			DeviceSetting.SetValue(cmbMode, (int)_opticalChannel.Mode);
			InitilizeFilter();
			UpdateBoosterVisibility();
		}
		private void UpdateStatus()
		{
			DeviceSetting.SetValue(cmbStatus, _opticalChannel.Status.On);
			// Switching off disables every editing control except the status combo. Turning on
			// does not undo this here. UpdateControlEnabledOnStatusChanged and the other Update
			// methods re-enable controls.
			if (_opticalChannel.Status.On == false)
			{
				cmbMode.IsEnabled = cmbFilter.IsEnabled = nudBpFreq.IsEnabled = cmbGainMode.IsEnabled = nudGain.IsEnabled = cmbBooster.IsEnabled = chkFailsafe.IsEnabled = false;
			}
		}

		private void UpdateFilter()
		{
			// Outside TX in ANT mode the list holds only INT_1, so that entry is selected whatever
			// the channel reports.
			if ((_opticalChannel.Type == ChType.TX) && (_opticalChannel.Mode == Mode.ANT))
			{
				DeviceSetting.SetValue(cmbFilter, (int)_opticalChannel.Filter);
			}
			else
			{
				DeviceSetting.SetValue(cmbFilter, (int)Filter.INT_1);
			}
			UpdateBpFilter();

		}

		private void UpdateBpFilter()
		{
			// Shows the band-pass frequency spinner and its band only for TX in ANT mode with the
			// band-pass filter selected. When the module is absent or not validated, this method
			// leaves the controls as they are.
			if ((_opticalChannel.Type == ChType.TX) && (_opticalChannel.Mode == Mode.ANT))
			{
				OptChTx optChTx = (OptChTx)_opticalChannel;
				if (optChTx.IsBPFilterPresent && optChTx.BandPassFilter.Info.Validated)
				{
					if (optChTx.Filter == Filter.BAND_PASS)
					{
						DeviceSetting.SetValue(nudBpFreq, optChTx.BandPassFilter.Param.FreqMHz);
						if (optChTx.BandPassFilter.Param.Bandwidth > 0)
						{
							// The band is centred on the frequency, using integer division. For
							// example, 1000 MHz with a bandwidth of 50 gives 975 to 1025, and a
							// bandwidth of 51 gives 975 to 1026. When the bandwidth is zero or
							// less, the previous text stays.
							int minFreq = optChTx.BandPassFilter.Param.FreqMHz - optChTx.BandPassFilter.Param.Bandwidth / 2;
							int maxFreq = minFreq + optChTx.BandPassFilter.Param.Bandwidth;
							txtBpBand.Text = string.Format("[{0}-{1}]", minFreq, maxFreq);
						}
						nudBpFreq.Visibility = System.Windows.Visibility.Visible;
						nudBpFreq.IsEnabled = _opticalChannel.Filter == Filter.BAND_PASS;
					}
					else
					{
						nudBpFreq.Visibility = System.Windows.Visibility.Hidden;
						nudBpFreq.IsEnabled = false;
						txtBpBand.Text = "-";
					}
				}
			}
			else
			{
				nudBpFreq.Visibility = System.Windows.Visibility.Hidden;
				nudBpFreq.IsEnabled = false;
				txtBpBand.Text = "-";
			}
		}

		private void UpdateGainMode()
		{
			// Selects the gain mode, then sets the spinner to the manual gain or to the preset's
			// value and updates whether it can be edited.
			DeviceSetting.SetValue(cmbGainMode, (int)_opticalChannel.GainMode);
			UpdateGainValue(_opticalChannel.Mode, _opticalChannel.GainMode);
		}

		private void UpdateGain()
		{
			DeviceSetting.SetValue(nudGain, (double)_opticalChannel.Gain.Value);
		}

		private void UpdateGainRange()
		{
			// When the channel has no gain ranges, the previous limits and text stay. Format F1
			// shows 0 and 20 as "0.0 : 20.0 dB".
			if (_opticalChannel.GainRanges != null)
			{
				txtGainrange.Text = string.Format("{0:F1} : {1:F1} dB", _opticalChannel.GainRanges.NominalMin, _opticalChannel.GainRanges.NominalMax);
				nudGain.Minimum = _opticalChannel.GainRanges.NominalMin;
				nudGain.Maximum = _opticalChannel.GainRanges.NominalMax;
			}
		}

		private void UpdateBooster()
		{
			DeviceSetting.SetValue(cmbBooster, _opticalChannel.IsBoostActive);
		}

		private void UpdateBoosterSupply()
		{
			// The readout follows the booster combo's visibility: blank when the combo is not
			// visible, "-" when boost is off, and otherwise the voltage and current from the
			// status. The status is cast to the RX or TX status type, matching the channel type.
			if (cmbBooster.IsVisible)
			{
				if (_opticalChannel.IsBoostActive)
				{
					switch (_opticalChannel.Type)
					{
						case ChType.RX:
							OptChRx.RxStatus rxStatus = (OptChRx.RxStatus)_opticalChannel.Status;
							txtVolt.Text = string.Format("{0} V", rxStatus.BoostVoltage);
							txtCurr.Text = string.Format("{0} mA", rxStatus.BoostCurrent);
							break;
						case ChType.TX:
							OptChTx.TxStatus txStatus = (OptChTx.TxStatus)_opticalChannel.Status;
							txtVolt.Text = string.Format("{0} V", txStatus.BoostVoltage);
							txtCurr.Text = string.Format("{0} mA", txStatus.BoostCurrent);
							break;
					}
				}
				else
				{
					txtVolt.Text = "-";
					txtCurr.Text = "-";
				}
			}
			else
			{
				txtVolt.Text = "";
				txtCurr.Text = "";
			}
		}

		private void UpdateFailesafe()
		{
			DeviceSetting.SetValue(chkFailsafe, _opticalChannel.IsFailsafeActive);
		}

		private void UpdateOpticalPowerCorrection()
		{
			if (_opticalChannel.Type == ChType.RX)
			{
				DeviceSetting.SetValue(chkOptPwrCorr, ((OptChRx)_opticalChannel).IsOptPwrCorrActive);
			}
		}
		private void UpdateExternalFilterAttenuation()
		{
			if (_opticalChannel.Type == ChType.TX)
			{
				OptChTx optChTx = _opticalChannel as OptChTx;
				DeviceSetting.SetValue(nudExtFiltAtt, (double)optChTx.ExtFilterAtt.Value);
			}
		}

		private void UpdateBoosterVisibility()
		{
			// An RX channel offers the booster only when the boards have a booster on RX and the
			// mode is not ANT. A TX channel offers it only in ANT mode. When the combo is hidden,
			// txtBooster gives the reason. Apply writes the booster only while the combo is
			// visible.
			switch (_opticalChannel.Type)
			{
				case ChType.RX:
					if (_proc.DeviceConfig.Boards.BoosterOnRx == true)
					{
						if (_opticalChannel.Mode == Mode.ANT)
						{
							cmbBooster.Visibility = System.Windows.Visibility.Hidden;
							txtBooster.Visibility = System.Windows.Visibility.Visible;
							txtBooster.Text = "Only *IFB mode";
						}
						else
						{
							cmbBooster.Visibility = System.Windows.Visibility.Visible;
							txtBooster.Visibility = System.Windows.Visibility.Hidden;
						}
					}
					else
					{
						cmbBooster.Visibility = System.Windows.Visibility.Hidden;
						txtBooster.Visibility = System.Windows.Visibility.Visible;
						txtBooster.Text = "NOT available";
					}
					break;
				case ChType.TX:
					if (_opticalChannel.Mode == Mode.ANT)
					{
						cmbBooster.Visibility = System.Windows.Visibility.Visible;
						txtBooster.Visibility = System.Windows.Visibility.Hidden;
					}
					else
					{
						cmbBooster.Visibility = System.Windows.Visibility.Hidden;
						txtBooster.Visibility = System.Windows.Visibility.Visible;
						txtBooster.Text = "Only ANT mode";
					}
					break;
			}
		}

		/// <summary>
		/// Sends a write command for each control whose value differs from the channel and returns
		/// true when any command was sent. A failure in a guarded step is logged, and the method
		/// continues with the next step.
		/// </summary>
		public override bool Apply()
		{
			bool _needRestart = false;
			//valori nel controllo stanno nel tag del controllo stesso, non in quello della pagina e poiché non c'è altro che può leggere i valori è saggio mettere tutto qui.
			System.Windows.Controls.ComboBoxItem item;
			try
			{
				bool newOnOff = (bool)((System.Windows.Controls.ComboBoxItem)cmbStatus.SelectedItem).Tag;
				// A status change is sent alone, and the method returns at once, so other edits
				// made at the same time are not written in this call. Switching off also refreshes
				// all controls so they become disabled.
				if (newOnOff != _opticalChannel.Status.On)
				{
					_opticalChannel.SendCmd_LinkWriteOn(newOnOff);//RF_STATUS
					_needRestart = true;
					if (newOnOff == false) UpdateParameters();
					return _needRestart;
				}
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "Apply");
			}
			// The selected index is treated as a Mode value, so this relies on the item order set
			// in InitializeMode.
			if (cmbMode.SelectedIndex != (int)_opticalChannel.Mode)
			{
				try
				{
					_opticalChannel.SendCmd_LinkWriteMode((Mode)cmbMode.SelectedIndex);//RF_MODE
					_needRestart = true;
				}
				catch (Exception ex)
				{
					Log.WriteStringToLog(ex, "Apply");
				}
			}
			// The filter combo is enabled only for TX in ANT mode with the link on, which is why
			// the cast to OptChTx is made here.
			if (cmbFilter.IsEnabled)
			{
				try
				{
					item = (System.Windows.Controls.ComboBoxItem)cmbFilter.SelectedItem;
					if ((item != null) && ((Filter)item.Tag != _opticalChannel.Filter))
					{
						((OptChTx)_opticalChannel).SendCmd_LinkWriteFilter((Filter)item.Tag);//RF_FILTER
						_needRestart = true;
					}
				}
				catch (Exception ex)
				{
					Log.WriteStringToLog(ex, "Apply");
				}
			}
			// The frequency is written only for TX in ANT mode with the spinner enabled. The
			// spinner value is truncated to an integer before sending.
			if (nudBpFreq.IsEnabled && (_opticalChannel.Type == ChType.TX) && (_opticalChannel.Mode == Mode.ANT))
			{
				OptChTx optChTx = _opticalChannel as OptChTx;
				if (optChTx.IsBPFilterPresent && optChTx.BandPassFilter.Info.Validated)
				{
					if ((double)optChTx.BandPassFilter.Param.FreqMHz != nudBpFreq.Value)
					{
						optChTx.SendCmd_LinkWriteBandPassFreq((int)nudBpFreq.Value);//RF_BPFREQ
						_needRestart = true;
					}
				}
			}
			//First gainmode and then gainlevel
			GainMode actualGainMode = _opticalChannel.GainMode;
			// The gain mode is sent before the gain. The gain itself is written only when the
			// effective mode, meaning the new mode or the current one if sending failed, is
			// Manual, so preset values on the spinner are never written as gain.
			try
			{
				if (cmbGainMode.IsEnabled && cmbGainMode.SelectedIndex != (int)_opticalChannel.GainMode)
				{
					actualGainMode = (GainMode)cmbGainMode.SelectedIndex;
					_opticalChannel.SendCmd_LinkWriteGainMode(actualGainMode);//RF_GAIN_MODE
					_needRestart = true;
				}
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "Apply");
				actualGainMode = _opticalChannel.GainMode;
			}
			try
			{
				if (nudGain.IsEnabled)
				{
					double newGain = (double)nudGain.Value;
					if ((actualGainMode == GainMode.Manual) && (newGain != _opticalChannel.Gain.Value))
					{
						_opticalChannel.SendCmd_LinkWriteGain(newGain);//RF_GAIN
						_needRestart = true;
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "Apply");
			}
			// The booster is written only while its combo is visible, as set by
			// UpdateBoosterVisibility. Its Tag holds the bool to send.
			if (cmbBooster.IsVisible)
			{
				item = (System.Windows.Controls.ComboBoxItem)cmbBooster.SelectedItem;//valori nel controllo stanno nel tag del controllo stesso, non in quello della pagina
				if (item != null)
				{
					bool newBoostActive = (bool)item.Tag;
					if (newBoostActive != _opticalChannel.IsBoostActive)
					{
						_opticalChannel.SendCmd_LinkWriteBooster(newBoostActive);//RF_BOOSTER
						_needRestart = true;
					}
				}
			}
			// Failsafe is compared and written whether or not its check box is enabled.
			if (_opticalChannel.IsFailsafeActive != chkFailsafe.IsChecked.Value)
			{
				_opticalChannel.SendCmd_LinkWriteFailsafe((bool)chkFailsafe.IsChecked);//RF_FAILSAFE
				_needRestart = true;
			}
			// The remaining writes depend on the channel type: optical power correction for RX and
			// external filter attenuation for TX.
			if (_opticalChannel.Type == ChType.RX)
			{
				OptChRx optChRx = (OptChRx)_opticalChannel;
				if (optChRx.IsOptPwrCorrActive != chkOptPwrCorr.IsChecked.Value)
				{
					optChRx.SendCmd_LinkWriteOptPwrCorr(chkOptPwrCorr.IsChecked.Value);//RF_OPTICAL_PWR_CORR
					_needRestart = true;
				}
			}
			if (_opticalChannel.Type == ChType.TX)
			{
				OptChTx optChTx = _opticalChannel as OptChTx;
				if (optChTx.ExtFilterAtt.Value != (double)nudExtFiltAtt.Value)
				{
					optChTx.SendCmd_LinkWriteExtFillterAtt((double)nudExtFiltAtt.Value);//RF_EXTERNAL_FILTER_ATTENUATION
					_needRestart = true;
				}
			}
			return _needRestart;
		}

		#endregion
		#region Events
		/// <summary>
		/// Previews the gain for the chosen mode while the link is on. Nothing is sent until Apply.
		/// </summary>
		private void CmbGainMode_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (_opticalChannel.Status.On == true)
			{
				System.Windows.Controls.ComboBoxItem item = (System.Windows.Controls.ComboBoxItem)cmbGainMode.SelectedItem;
				if (item != null)
				{
					GainMode selectedGainMode = (GainMode)item.Tag;
					UpdateGainValue(_opticalChannel.Mode, selectedGainMode);
				}
			}

		}

		/// <summary>
		/// The gain mode can be chosen only in ANT mode, so its enabled state follows the mode
		/// picked in the combo.
		/// </summary>
		private void CmbMode_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			System.Windows.Controls.ComboBoxItem item = (System.Windows.Controls.ComboBoxItem)cmbMode.SelectedItem;
			if (item != null)
			{
				UpdateGainModeEnable((Mode)item.Tag, _opticalChannel.GainMode);
			}
		}

		/// <summary>
		/// Called on LINK_ACTIVATE after UpdateStatus, so these controls follow the new on or off
		/// state.
		/// </summary>
		private void UpdateControlEnabledOnStatusChanged()
		{
			cmbMode.IsEnabled = _opticalChannel.Status.On;
			UpdateFilterEnable();
			UpdateGainModeEnable(_opticalChannel.Mode, _opticalChannel.GainMode);
		}

		private void UpdateFilterEnable()
		{
			if (_opticalChannel.Status.On == true)
			{
				cmbFilter.IsEnabled = _opticalChannel.Mode == Mode.ANT;
			}
			else
			{
				cmbFilter.IsEnabled = false;
			}
		}

		private void UpdateGainModeEnable(Mode mode, GainMode gainMode)
		{
			// With the link on, the gain mode combo is enabled only in ANT mode. With the link
			// off, the gain spinner is disabled too. In both cases the spinner's own rule is
			// applied afterwards.
			if (_opticalChannel.Status.On == true)
			{
				cmbGainMode.IsEnabled = mode == Mode.ANT;
			}
			else
			{
				cmbGainMode.IsEnabled = nudGain.IsEnabled = false;
			}
			UpdateGainValueEnable(mode, gainMode);
		}

		private void UpdateGainValue(Mode mode, GainMode gainMode)
		{
			// Manual shows the channel's gain, and the three presets show the fixed values 6, 0
			// and -6. Those preset values are display only and are never sent.
			switch (gainMode)
			{
				case GainMode.Manual:
					nudGain.Value = (double)_opticalChannel.Gain.Value;
					break;
				case GainMode.LowNoise:
					nudGain.Value = (double)6;
					break;
				case GainMode.Normal:
					nudGain.Value = (double)0;
					break;
				case GainMode.HighIP3:
					nudGain.Value = (double)-6;
					break;
			}
			UpdateGainValueEnable(mode, gainMode);
		}

		private void UpdateGainValueEnable(Mode mode, GainMode gainMode)
		{
			// The gain spinner can be edited only while the link is on and the gain mode is
			// Manual.
			nudGain.IsEnabled = (_opticalChannel.Status.On == true) && (gainMode == GainMode.Manual);
		}
		#endregion
	}
}
