/*
 * Runs the receiver settings page of the device. It fills its controls from the receiver's
 * parameters and channel memory, refreshes them whenever a parameter raises PropertyChanged, and
 * writes the user's edits back in Apply. Group and channel selection is handled by a ChMemHelper,
 * and the group and channel pickers stay disabled while channel memory is still being read. When
 * Apply or SaveFrequency changes the frequency, the tuned frequency is read back from the device:
 * once after a 500 ms pause in SaveFrequency, and after Apply also once per second for five ticks
 * of a timer. IntilizeControls must run before any other member, because they all use _receiver
 * and _chMemHelper.
 */
#region Using Directives

using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using SeldeVo;
using SeldeVo.RPU500;
using SeldeVo.DataList;

using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.UC;

#endregion

namespace Wpf_SelvaVio.Devices.RPU500.Settings
{
	/// <summary>
	/// Interaction logic for ParamReceiver.xaml
	/// </summary>
	public partial class ParamReceiver : RPU500DeviceSettings
	{
		/// <summary>
		/// Taken from _proc.Receiver in IntilizeControls. Every update, apply and event method
		/// reads it, so it must be set before any of them runs.
		/// </summary>
		protected Receiver _receiver;
		/// <summary>
		/// Created in IntilizeControls. It binds cmbGr, cmbCh and txtGrDescr to the receiver's
		/// channel memory, and DetachEvents and UpdateTunedChannel call it without a null check.
		/// </summary>
		private ChMemHelper _chMemHelper;
		/// <summary>
		/// Created here but started only by StartReadFreqTimer, after Apply sees a frequency
		/// change.
		/// </summary>
		private DispatcherTimer _tmrReadFreq;
		/// <summary>
		/// Counts the timer's ticks since the last start. The timer stops when it reaches 5.
		/// </summary>
		private int _freqReadCount;

		public ParamReceiver()
		{
			InitializeComponent();

			// Exposes the XAML grid through the inherited _gridMain field.
			_gridMain = this.gridMain;
			_tmrReadFreq = new DispatcherTimer();
			_tmrReadFreq.Interval = TimeSpan.FromSeconds(1);
			_tmrReadFreq.Tick += OnTmrReadFreq_Tick;
		}

		protected override void IntilizeControls()
		{
			_receiver = _proc.Receiver;

			//Power On Section
			DeviceSetting.InitializeComboBox(cmbPowrOn, _receiver.Parameters[SeldeVo.RPU500.DataId.UserBasic.RX_PWR_ON], false);

			//Name section
			InitializeTextBox(txtName, _receiver.Parameters[SeldeVo.RPU500.DataId.UserBasic.RX_NAME]);
			// Limits typing to the size of the receiver's name field, so the text cannot be longer
			// than that field.
			txtName.MaxLength = _receiver.Name.Size;

			//Channel Memory
			_chMemHelper = new ChMemHelper(this, _device, cmbGr, cmbCh,
				true, txtGrDescr, _receiver, _receiver);
			_chMemHelper.ShowGroupDescr = true;

			cmbGr.SelectionChanged += _chMemHelper.OnGroupSelectionChanged;
			cmbCh.SelectionChanged += _chMemHelper.OnChannelSelectionChanged;

			//Tuned frequency
			foreach (FreqRange range in _receiver.Config.Ranges)
			{
				// Adds one spinner range per configured frequency range, and every range uses the
				// PLL step as its increment.
				updRxFreq.Ranges.Add(new UnMeasUpDown.NumRange()
				{
					Maximum = range.Max,
					Minimum = range.Min,
					Step = _receiver.Config.PllStep
				});
			}
			// Values are kept in Hz and shown in MHz. For example, 145,500,000 Hz divided by
			// 1,000,000 shows as 145.5, with the number of decimals taken from the channel memory
			// validation data.
			updRxFreq.Divisor = 1000000;
			updRxFreq.NumDec = (uint)_receiver.ChMemValidationData.FrequencyDecimals;
			updRxFreq.TextUnMeas = "MHz";
			updRxFreq.ShowUnMeas = true;

			//Init Gr/Ch drop downs
			_chMemHelper.CreateGroupChannels(_receiver.TunedChannel);

			//Read Ch mem
			IChMemMgr chMemMgr = _receiver;
			// Reads channel memory if a read is still running or not every part is read. The view
			// button and the group and channel combos stay disabled until OnChMem_RdDone turns
			// them back on.
			if (chMemMgr.Running || !_receiver.ChMem.AllRead())
			{
				chMemMgr.RdDone += new ActivityDoneEventHandler(OnChMem_RdDone);
				_chMemHelper.AttachEvents();

				//Trigger reading
				chMemMgr.ReadChMem(true);
				btnViewChMem.IsEnabled = false;
				cmbCh.IsEnabled = false;
				cmbGr.IsEnabled = false;
			}

			//Set CHM selection.
			_chMemHelper.ChGrSelectionChanged += OnChGrSelectionChanged;
			// Subscribed before Init, so any selection event the helper raises during Init already
			// reaches OnChGrSelectionChanged.
			_chMemHelper.Init(_receiver.TunedChannel);

			//RF Squelch
			cmbRfSquelch.Items.Clear();
			// Entry 0 shows the table text as it is, and entries 1 to 12 get a " dBuV" suffix.
			// Each Tag holds the table index, so SQUELCH_DBUV_STRING_TAB needs at least 13
			// entries.
			cmbRfSquelch.Items.Add(new ComboBoxItem()
				{
					Content = Receiver.SQUELCH_DBUV_STRING_TAB[0],
					Tag = 0
				});

			//Add supported RF squelch values
			for (int i = 1; i < 13; ++i)
			{
				cmbRfSquelch.Items.Add(new ComboBoxItem()
				{
					Content = Receiver.SQUELCH_DBUV_STRING_TAB[i] + " dBuV",
					Tag = i
				});
			}
			// The Tag links the combo to its parameter. The control-only DeviceSetting.SetValue,
			// CheckChanged and UpdateParameter calls are given no parameter of their own.
			cmbRfSquelch.Tag = _receiver.Parameters[SeldeVo.RPU500.DataId.UserBasic.RX_SQ_INDEX];

			DeviceSetting.InitializeNumericUpDown(updNoiseSquelch, _receiver.Parameters[SeldeVo.RPU500.DataId.UserBasic.RX_NOISE_SQ]);

			//Demodulation mode
			cmbMode.Items.Clear();
			// Each Tag is the item's position i in EnabledModes, not the mode ID. So the RX_MODE
			// value is an index into EnabledModes, which is how UpdateTsqVisibility and
			// UpdateCtcssVisibility read it.
			for (int i = 0; i < _receiver.EnabledModes.Length; i++)
			{
				cmbMode.Items.Add(new ComboBoxItem()
				{
					Content = Mode.GetNameById((Mode.ID)_receiver.EnabledModes[i]),
					Tag = i
				});
			}
			cmbMode.Tag = _receiver.Parameters[SeldeVo.RPU500.DataId.UserBasic.RX_MODE];

			DeviceSetting.InitializeComboBox(cmbTsq, _receiver.Parameters[SeldeVo.RPU500.DataId.UserBasic.RX_TSQ_SEL], _proc.DataList.Enums);

			// Indexes EnabledModes at positions 1 to 3 directly, so the receiver must report at
			// least four enabled modes.
			lblCom1Ctcss.Text = Mode.GetNameById((Mode.ID)_receiver.EnabledModes[1]) + " CTCSS:";
			lblCom2Ctcss.Text = Mode.GetNameById((Mode.ID)_receiver.EnabledModes[2]) + " CTCSS:";
			lblCom3Ctcss.Text = Mode.GetNameById((Mode.ID)_receiver.EnabledModes[3]) + " CTCSS:";

			InitCtcss(cmbCom1Ctcss, _receiver.Parameters[SeldeVo.RPU500.DataId.UserBasic.RX_COM1_CTCSS_SEL]);
			InitCtcss(cmbCom2Ctcss, _receiver.Parameters[SeldeVo.RPU500.DataId.UserBasic.RX_COM2_CTCSS_SEL]);
			// The COM3 row is filled only when the product version supports its parameter, and
			// otherwise it is collapsed to zero height. EvidenceChanges, UpdateCom3Ctcss and Apply
			// repeat this check, so an unsupported combo is never compared, set or written.
			if (_receiver.Parameters[SeldeVo.RPU500.DataId.UserBasic.RX_COM3_CTCSS_SEL].IsSupportedByTarget(_device.ProductVer))
			{
				InitCtcss(cmbCom3Ctcss, _receiver.Parameters[SeldeVo.RPU500.DataId.UserBasic.RX_COM3_CTCSS_SEL]);
			}
			else
			{
				//if the device does not support COM3 CTCSS, hide this.
				rowCom3Ctcss.Height = new GridLength(0);
			}
		}

		/// <summary>
		/// Builds an OFF item with Tag 0, then 51 tone items for table indices 1 to 51, each
		/// formatted with one decimal. For example, a table value of 100 shows as "100.0 Hz".
		/// CTCSS_FREQ_TAB therefore needs at least 52 entries.
		/// </summary>
		private void InitCtcss(ComboBox cmb, Parameter parameter)
		{
			cmb.Items.Clear();
			cmb.Items.Add(new ComboBoxItem()
			{
				Content = "OFF",
				Tag = 0
			});

			for (int i = 1; i < 52; i++)
			{
				cmb.Items.Add(new ComboBoxItem()
				{
					Content = string.Format("{0:F1} Hz", Receiver.CTCSS_FREQ_TAB[i]),
					Tag = i
				});
			}

			cmb.Tag = parameter;
		}

		#region Event processing methods
		/// <summary>
		/// Subscribes to every receiver parameter, so a change to any of them reaches
		/// Parameter_ValueChanged.
		/// </summary>
		public override void AttachEvents()
		{
			base.AttachEvents();

			//Attach event to all parameters
			foreach (Parameter parameter in _receiver.Parameters.Values)
				parameter.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Parameter_ValueChanged);
		}

		public override void DetachEvents()
		{
			Receiver receiver = _receiver;

			base.DetachEvents();

			((IChMemMgr)receiver).RdDone -= new ActivityDoneEventHandler(OnChMem_RdDone);

			((Processor)_proc).Activity -= OnProcessorActivity;

			// Needs _chMemHelper, so this must only run after IntilizeControls.
			_chMemHelper.DetachEvents();

			//Detach event from all parameters
			foreach (Parameter parameter in _receiver.Parameters.Values)
				parameter.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Parameter_ValueChanged);
		}

		/// <summary>
		/// Ignores device data-change notifications. Controls are refreshed through the parameters'
		/// PropertyChanged events instead.
		/// </summary>
		protected override void _OnDeviceDataChanged(Norberio.Protocol.Msg.DataChangedEventArgs e)
		{
			return;
		}

		/// <summary>
		/// Refreshes every control from its parameter. Apply also calls it after a power-on change.
		/// </summary>
		protected override void UpdateParameters()
		{
			UpdatePowerOn();
			UpdateName();
			UpdateTunedFrequency();
			UpdateTunedChannel();
			UpdateRfSquelch();
			UpdateNoiseSquelch();
			UpdateMode();
			UpdateTsq();
			UpdateCom1Ctcss();
			UpdateCom2Ctcss();
			UpdateCom3Ctcss();
		}

		private void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// A change can arrive on a non-UI thread, so it is marshalled with a blocking Invoke
			// and the method runs again on the UI thread.
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.Invoke(new Action(delegate
				{
					Parameter_ValueChanged(sender, e);
				}));
				return;
			}

			Parameter parameter = sender as Parameter;
			// Only parameters with DomainId 0 are handled. RX_CHANNEL and RX_GROUP both lead to
			// UpdateTunedChannel.
			if (parameter != null && parameter.DomainId == 0)
			{
				switch (parameter.ID)
				{
					case SeldeVo.RPU500.DataId.UserBasic.RX_PWR_ON:
						UpdatePowerOn();
						break;

					case SeldeVo.RPU500.DataId.UserBasic.RX_SQ_INDEX:
						UpdateRfSquelch();
						break;

					case SeldeVo.RPU500.DataId.UserBasic.RX_NOISE_SQ:
						UpdateNoiseSquelch();
						break;

					case SeldeVo.RPU500.DataId.UserBasic.RX_TUNED_FREQ:
						UpdateTunedFrequency();
						break;

					case SeldeVo.RPU500.DataId.UserBasic.RX_CHANNEL:
					case SeldeVo.RPU500.DataId.UserBasic.RX_GROUP:
						UpdateTunedChannel();
						break;

					case SeldeVo.RPU500.DataId.UserBasic.RX_MODE:
						UpdateMode();
						break;

					case SeldeVo.RPU500.DataId.UserBasic.RX_NAME:
						UpdateName();
						break;

					case SeldeVo.RPU500.DataId.UserBasic.RX_TSQ_SEL:
						UpdateTsq();
						break;

					case SeldeVo.RPU500.DataId.UserBasic.RX_COM1_CTCSS_SEL:
						UpdateCom1Ctcss();
						break;

					case SeldeVo.RPU500.DataId.UserBasic.RX_COM2_CTCSS_SEL:
						UpdateCom2Ctcss();
						break;

					case SeldeVo.RPU500.DataId.UserBasic.RX_COM3_CTCSS_SEL:
						UpdateCom3Ctcss();
						break;
				}
			}
		}

		private void OnChMem_RdDone(object sender, ActivityDoneEventArgs e)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(new Action(delegate
				{
					OnChMem_RdDone(sender, e);
				}));
				return;
			}

			// Channel memory is now read, so the pickers are enabled and the group and channel are
			// re-selected from the tuned channel.
			btnViewChMem.IsEnabled = true;
			cmbCh.IsEnabled = true;
			cmbGr.IsEnabled = true;

			UpdateTunedChannel();
		}

		/// <summary>
		/// Marks each control that differs from its parameter. The frequency, group and channel
		/// controls get their parameter passed in, while the other controls use the parameter
		/// stored in their Tag.
		/// </summary>
		protected override void EvidenceChanges()
		{
			DeviceSetting.CheckChanged(cmbPowrOn);
			DeviceSetting.CheckChanged(txtName);
			DeviceSetting.CheckChanged(updRxFreq, _receiver.Parameters[SeldeVo.RPU500.DataId.UserBasic.RX_TUNED_FREQ]);
			DeviceSetting.CheckChanged(cmbGr, _receiver.Parameters[SeldeVo.RPU500.DataId.UserBasic.RX_GROUP]);
			DeviceSetting.CheckChanged(cmbCh, _receiver.Parameters[SeldeVo.RPU500.DataId.UserBasic.RX_CHANNEL]);
			DeviceSetting.CheckChanged(cmbRfSquelch);
			DeviceSetting.CheckChanged(updNoiseSquelch);
			DeviceSetting.CheckChanged(cmbMode);
			DeviceSetting.CheckChanged(cmbTsq);
			DeviceSetting.CheckChanged(cmbCom1Ctcss);
			DeviceSetting.CheckChanged(cmbCom2Ctcss);
			if (_receiver.Parameters[SeldeVo.RPU500.DataId.UserBasic.RX_COM3_CTCSS_SEL].IsSupportedByTarget(_device.ProductVer))
			{
				DeviceSetting.CheckChanged(cmbCom3Ctcss);
			}

			return;
		}

		private void ControlFrequencyRange()
		{
			return;
		}

		#endregion

		#region UI Events

		private void OnChGrSelectionChanged(object sender, EventArgs e)
		{
			// A SelectetFreq of 0 leaves the spinner value unchanged. The spinner can be edited
			// only when the helper reports that the selected group and channel can be edited.
			if (_chMemHelper.SelectetFreq != 0)
			{
				updRxFreq.Value = _chMemHelper.SelectetFreq;
			}

			updRxFreq.IsEnabled = updRxFreq.ShowButtons = _chMemHelper.IsSelectedGrChEditable;
		}

		private void OnFreqValueChanged(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Update controls based on the value read from the device
		/// </summary>

		private void UpdatePowerOn()
		{
			DeviceSetting.SetValue(cmbPowrOn);
		}

		private void UpdateName()
		{
			DeviceSetting.SetValue(txtName);
		}

		private void UpdateTunedFrequency()
		{
			DeviceSetting.SetValue(updRxFreq, _receiver.Parameters[SeldeVo.RPU500.DataId.UserBasic.RX_TUNED_FREQ]);
		}

		private void UpdateTunedChannel()
		{
			DeviceSetting.SetValue(updRxFreq, _receiver.Parameters[SeldeVo.RPU500.DataId.UserBasic.RX_TUNED_FREQ]);

			_chMemHelper.SetGroupChannel(cmbGr, _receiver.TunedChannel.Group);

			// The SYNC group has no selectable channel on this page, so the channel combo is
			// cleared and disabled instead.
			if (_receiver.TunedChannel.Group != _receiver.ChMem.SyncGroupIndex)
			{
				_chMemHelper.SetGroupChannel(cmbCh, _receiver.TunedChannel.Channel);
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
			int selGroup = _chMemHelper.GetSelGroupChannel(cmbGr);
			// A negative value means no group is selected, and the description is left as it is.
			if (selGroup >= 0)
			{
				string grDescr;
				// The SYNC group index has no entry in Groups here, so a fixed label is shown
				// instead.
				if (selGroup != _receiver.ChMem.SyncGroupIndex)
				{
					grDescr = _receiver.ChMem.Groups[selGroup].Descr;
				}
				else
				{
					grDescr = "SYNC group";
				}

				txtGrDescr.Text = grDescr;
			}
		}

		private void UpdateRfSquelch()
		{
			DeviceSetting.SetValue(cmbRfSquelch);
		}

		private void UpdateNoiseSquelch()
		{
			DeviceSetting.SetValue(updNoiseSquelch);
		}

		private void UpdateMode()
		{
			// A mode change also shows or hides the TSQ row and the CTCSS rows.
			DeviceSetting.SetValue(cmbMode);
			UpdateTsqVisibility();
			UpdateCtcssVisibility();
		}

		private void UpdateTsq()
		{
			DeviceSetting.SetValue(cmbTsq);
		}

		private void UpdateCom1Ctcss()
		{
			DeviceSetting.SetValue(cmbCom1Ctcss);
		}

		private void UpdateCom2Ctcss()
		{
			DeviceSetting.SetValue(cmbCom2Ctcss);
		}

		private void UpdateCom3Ctcss()
		{
			if (_receiver.Parameters[SeldeVo.RPU500.DataId.UserBasic.RX_COM3_CTCSS_SEL].IsSupportedByTarget(_device.ProductVer))
			{
				DeviceSetting.SetValue(cmbCom3Ctcss);
			}
		}

		/// <summary>
		/// Make changes to device settings based on the inputs made
		/// </summary>
		public override bool Apply()
		{
			// Apply writes in this order: power-on, frequency, group and channel, then the
			// remaining fields. It returns whether anything was written.
			bool result = true;
			bool changed = false;

			// If power-on changed, only that change is written in this call. The controls are
			// reloaded from their parameters and the other edits are not applied.
			changed = UpdateParameter(cmbPowrOn);
			if (changed)
			{
				UpdateParameters();
				return true;
			}

			bool freqChanged = false;
			bool channelAccepted = true;

			//Tuned frequency
			changed = SaveFrequency();

			// Group/Channel
			int selectedGroup = _chMemHelper.GetSelGroupChannel(cmbGr);
			int selectedChannel = _chMemHelper.GetSelGroupChannel(cmbCh);
			// A value of -1 means nothing is selected. The tune command runs only when the
			// selected group or channel differs from the tuned one.
			if ((selectedGroup != -1 && selectedGroup != _receiver.TunedChannel.Group) ||
				(selectedChannel != -1 && selectedChannel != _receiver.TunedChannel.Channel))
			{
				string strNote = null;

				// The SYNC group skips the hidden checks. A hidden group or channel shows a
				// warning and blocks the tune.
				if (selectedGroup != _receiver.ChMem.SyncGroupIndex)
				{
					if (_receiver.ChMem.Groups[selectedGroup].IsHidden)
					{
						strNote = "Selected group is hidden.\n";
						strNote += "Please select another one";
						MyMessageBox.Show(this, strNote, MessageBoxButton.OK, MessageBoxImage.Warning);
						channelAccepted = false;
					}
					else if (selectedChannel != -1 && _receiver.ChMem.Groups[selectedGroup].Channels[selectedChannel].IsHidden)
					{
						strNote = "Selected channel is hidden.\n";
						strNote += "Please select another one";
						MyMessageBox.Show(this, strNote, MessageBoxButton.OK, MessageBoxImage.Warning);
						channelAccepted = false;
					}
				}

				if (channelAccepted && selectedChannel != -1)
				{
					// The target frequency comes from the stored channel, not from the spinner.
					int selectedFreq = _receiver.ChMem.Groups[selectedGroup].Channels[selectedChannel].Freq;
					try
					{
						//If Tx frequency changed, sleep 2s for transmitter to settle.
						if (changed)
							System.Threading.Thread.Sleep(2000);

						// Before tuning, the stored frequency is checked against the transmitter's
						// tuned frequency. A rejected frequency shows an error instead of sending
						// the command.
						if (_receiver.CanFreqBeTuned(selectedFreq))
						{
							_receiver.SendCmd_WriteTuneCh(selectedGroup, selectedChannel);

							changed |= result;
						}
						else
						{
							ShowTuneNotAllowedError(selectedFreq);
						}

						changed |= result;
					}
					catch (Exception ex)
					{
						// The exception is logged and handled, and Apply then carries on with the
						// remaining fields.
						Log.WriteStringToLog(ex, "Apply");
						ExceptionHandler.Handle(ex, true);
					}
				}
			}

			// A hidden selection leaves freqChanged false, so the read-back timer is not started.
			if (channelAccepted)
				freqChanged = changed;

			// The remaining fields are written whatever happened with the channel. Because the
			// operator is |=, every UpdateParameter call runs even after changed is true.
			changed |= UpdateParameter(txtName);
			changed |= UpdateParameter(cmbRfSquelch);
			changed |= UpdateParameter(updNoiseSquelch);
			changed |= UpdateParameter(cmbMode);
			changed |= UpdateParameter(cmbTsq);
			changed |= UpdateParameter(cmbCom1Ctcss);
			changed |= UpdateParameter(cmbCom2Ctcss);
			if (_receiver.Parameters[SeldeVo.RPU500.DataId.UserBasic.RX_COM3_CTCSS_SEL].IsSupportedByTarget(_device.ProductVer))
			{
				changed |= UpdateParameter(cmbCom3Ctcss);
			}

			if (freqChanged)
				StartReadFreqTimer();

			return changed;
		}

		private void StartReadFreqTimer()
		{
			// Resetting the count means a new Apply while the timer runs gives five fresh reads.
			_freqReadCount = 0;
			_tmrReadFreq.Start();
		}

		private void OnTmrReadFreq_Tick(object sender, EventArgs e)
		{
			//Get TunedFreq from device to refresh updated TunedFreq.
			_proc.SendCmd_DataListReadData(_receiver.Parameters[SeldeVo.RPU500.DataId.UserBasic.RX_TUNED_FREQ]);

			// The timer stops after five ticks, so about five seconds of one-second reads in all.
			if (++_freqReadCount == 5)
				_tmrReadFreq.Stop();
		}

		private void BtnSaveFrequency_Click(object sender, RoutedEventArgs e)
		{
			SaveFrequency();
		}

		private bool SaveFrequency()
		{
			// The spinner value is cast to int, dropping any fraction of a hertz.
			int tunedFrequencyHz = (int)this.updRxFreq.Value;
			int grIndex = _chMemHelper.GetSelGroupChannel(cmbGr);
			int chIndex = _chMemHelper.GetSelGroupChannel(cmbCh);

			// If the value matches the frequency already stored in the selected channel, nothing
			// is saved and false is returned.
			if (grIndex != -1 && chIndex != -1
				&& tunedFrequencyHz == _receiver.ChMem.Groups[grIndex].Channels[chIndex].Freq)
				return false;

			//Check first if this frequency can be tuned,
			//Mainly to protect it from being tuned when TX is tuned on a wider band
			if (!_receiver.CanFreqBeTuned(tunedFrequencyHz))
			{
				this.ShowTuneNotAllowedError(tunedFrequencyHz);
				return false;
			}

			// Only the frequency is passed here. A true result means the helper saved it, and only
			// then is the receiver retuned and re-read.
			if (_chMemHelper.SaveFreqOnCurrentChannel(this, null, tunedFrequencyHz, null, null, null, -1))
			{
				//Freq saved, tune Rx again for certain.
				if (grIndex != -1
					&& chIndex != -1
					&& grIndex != _receiver.ChMem.SyncGroupIndex
					&& !_receiver.ChMem.Groups[grIndex].IsHidden
					&& !_receiver.ChMem.Groups[grIndex].Channels[chIndex].IsHidden )
				{
					if (_receiver.CanFreqBeTuned(tunedFrequencyHz))
					{
						_receiver.SendCmd_WriteTuneCh(grIndex, chIndex);
					}
					else
					{
						ShowTuneNotAllowedError(tunedFrequencyHz);
					}
				}

				//Also to update tuned frequency, wait for a while and re-read tuned frequency.
				System.Threading.Thread.Sleep(500);
				// Reads RX_TUNED_FREQ again, and the answer updates the spinner through
				// Parameter_ValueChanged.
				_proc.SendCmd_DataListReadData(_receiver.Parameters[SeldeVo.RPU500.DataId.UserBasic.RX_TUNED_FREQ]);

				return true;
			}

			return false;
		}

		private void BtnViewChMem_Click(object sender, RoutedEventArgs e)
		{
			ShowChMemView(1, (IChMemMgr)_receiver, (IChMemProcessor)_receiver);
			// Marks the routed click as handled so it does not bubble further.
			e.Handled = true;
		}

		private void ShowTuneNotAllowedError(int freqHz)
		{
			StringBuilder strError = new StringBuilder();
			// Both frequencies are converted from Hz to MHz with three decimals. For example,
			// 145,500,000 Hz shows as 145.500MHz.
			strError.AppendLine(string.Format("Frequency {0:F3}MHz can not be tuned due to frequency tuned on Transmitter ({1:F3}MHz).", DataConverter.FreqHzToMHz(freqHz, 3), DataConverter.FreqHzToMHz(_proc.Transmitter.TunedFreq.FreqHz, 3)));
			// The upper limit is computed by the processor from the transmitter's current tuned
			// frequency.
			strError.AppendLine(string.Format("The receiver can be tuned up to the maximum frequency below {0:F3}MHz.", DataConverter.FreqHzToMHz(_proc.GetReceiverUpperTunableFreq(_proc.Transmitter.TunedFreq.FreqHz), 3)));
			MyMessageBox.Show(strError.ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
		}

		private void UpdateTsqVisibility()
		{
			try
			{
				// The RX_MODE value is a position in EnabledModes, and it is mapped to the real
				// mode ID. If the index is out of range, the empty catch leaves the row as it is.
				int demoMode = _receiver.EnabledModes[_receiver.Parameters[SeldeVo.RPU500.DataId.UserBasic.RX_MODE].GetIntValue()];
				if (demoMode == 23) //NFM: 23(0x17)
				{
					this.rowTsq.Height = (GridLength)this.Resources["SettingsGridRowHeight"];
				}
				else
				{
					this.rowTsq.Height = new GridLength(0);
				}
			}
			catch { }
		}

		private void UpdateCtcssVisibility()
		{
			try
			{
				int demoMode = _receiver.EnabledModes[_receiver.Parameters[SeldeVo.RPU500.DataId.UserBasic.RX_MODE].GetIntValue()];
				// ENS_NB hides all three rows, and each COM mode shows only its own row.
				// COM_ENS_12K5 changes the COM3 row only when the product version supports it, and
				// any other mode shows all three rows.
				switch ((Mode.ID)demoMode)
				{
					case Mode.ID.ENS_NB:
						this.rowCom1Ctcss.Height = new GridLength(0);
						this.rowCom2Ctcss.Height = new GridLength(0);
						this.rowCom3Ctcss.Height = new GridLength(0);
						break;

					case Mode.ID.COM_ENS_50K://COM1
						this.rowCom1Ctcss.Height = (GridLength)this.Resources["SettingsGridRowHeight"];
						this.rowCom2Ctcss.Height = new GridLength(0);
						this.rowCom3Ctcss.Height = new GridLength(0);
						break;

					case Mode.ID.COM_ENS_25K://COM2
						this.rowCom1Ctcss.Height = new GridLength(0);
						this.rowCom2Ctcss.Height = (GridLength)this.Resources["SettingsGridRowHeight"];
						this.rowCom3Ctcss.Height = new GridLength(0);
						break;

					case Mode.ID.COM_ENS_12K5://COM3
						this.rowCom1Ctcss.Height = new GridLength(0);
						this.rowCom2Ctcss.Height = new GridLength(0);
						if (_receiver.Parameters[SeldeVo.RPU500.DataId.UserBasic.RX_COM3_CTCSS_SEL].IsSupportedByTarget(_device.ProductVer))
						{
							this.rowCom3Ctcss.Height = (GridLength)this.Resources["SettingsGridRowHeight"];
						}
						break;

					default:
						this.rowCom1Ctcss.Height = (GridLength)this.Resources["SettingsGridRowHeight"];
						this.rowCom2Ctcss.Height = (GridLength)this.Resources["SettingsGridRowHeight"];
						this.rowCom3Ctcss.Height = (GridLength)this.Resources["SettingsGridRowHeight"];
						break;
				}
			}
			catch { }
		}

		#endregion
	}
}
