/*
 * Edits one set of settings and writes it to a list of MTK952 transmitters. Assigning Transmitters
 * fills the combo choices, ranges and shown values from the first transmitter in the list, so the
 * list must be set, with at least one entry, before ApplyCommand runs. Reactive subscriptions keep
 * the right-channel levels enabled only while audio is written unlinked, and enable ApplyCommand
 * while any section flag is set. Apply then sends each ticked section's commands to every
 * transmitter in turn, limiting the remote mode to what the RemoteControlData given at
 * construction allows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Norberio.RemoteControl;
using SeldeVo;
using SeldeVo.MTK952;
using Wpf_SelvaVio.ViewModels;

namespace Wpf_SelvaVio.MTK.Settings.ViewModels
{
    /// <summary>
    /// Settings written at once to several MTK952 transmitters. Each section (RF, preset or
    /// receiver, audio, remote control) is written only when its Change flag is set; the choices
    /// and ranges are taken from the first transmitter.
    /// </summary>
    public class BulkSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// One entry of a combo box: the shown text and the value written.
        /// </summary>
        public class Choice
        {
            public string Text { get; set; }
            /// <summary>
            /// This boxed value is cast back in Apply to the type its list holds: a power table
            /// value, a TxPreset, a ReceiverCode, an AudioSource.Source or a MonoConfig.Config.
            /// </summary>
            public object Value { get; set; }

            /// <summary>
            /// Returning Text lets a combo box without a template show the entry's label.
            /// </summary>
            public override string ToString()
            {
                return Text;
            }
        }

        /// <summary>
        /// A level with its range, in the unit's own values.
        /// </summary>
        public class GainViewModel : ReactiveObject
        {
            [Reactive] public double Value { get; set; }
            [Reactive] public double Minimum { get; set; }
            [Reactive] public double Maximum { get; set; }

            /// <summary>
            /// The range is copied before the value, so a bound control already has the new limits
            /// when the value arrives.
            /// </summary>
            public void SetFrom(Gain gain)
            {
                Minimum = gain.Min;
                Maximum = gain.Max;
                Value = gain.Value;
            }
        }

        /// <summary>
        /// Holds the user's remote rules, read at construction and read again for
        /// IsPasswordRequired in Apply.
        /// </summary>
        private readonly RemoteControlData _remoteControl;
        private List<RfTx> _transmitters;

        public BulkSettingsViewModel(RemoteControlData remoteControl)
        {
            _remoteControl = remoteControl;
            // Control is allowed only where monitoring is also enabled.
            RemoteMonitorAllowed = remoteControl.IsMonitoringEnabled;
            RemoteControlAllowed = remoteControl.IsMonitoringEnabled && remoteControl.IsControlEnabled;

            ModGain = new GainViewModel();
            AnalogLeftGain = new GainViewModel();
            AnalogRightGain = new GainViewModel();
            DigitalLeftGain = new GainViewModel();
            DigitalRightGain = new GainViewModel();

            // The right levels are set apart only while the audio section is written and the
            // channels are not linked.
            this.WhenAnyValue(x => x.ChangeAudioMod, x => x.LeftRightLinked, (change, linked) => change && !linked)
                .Subscribe(x => RightChannelsEnabeld = x);

            // ApplyCommand can run only while at least one of the four section flags is set.
            ApplyCommand = ReactiveCommand.Create(Apply,
                this.WhenAnyValue(x => x.ChangeRf, x => x.ChangePreset, x => x.ChangeAudioMod, x => x.ChangeRemote, (a, b, c, d) => a || b || c || d));
        }

        [Reactive] public bool ChangeRf { get; set; }
        [Reactive] public List<Choice> RfPowerSources { get; set; }
        /// <summary>
        /// This is null when the unit's present power is not in the list; Apply then skips the
        /// power write.
        /// </summary>
        [Reactive] public object SelecteRfPower { get; set; }
        [Reactive] public bool ExternalAttenuation { get; set; }

        [Reactive] public bool ChangePreset { get; set; }
        [Reactive] public bool IsPresetVisible { get; set; }
        [Reactive] public List<Choice> PresetSources { get; set; }
        /// <summary>
        /// It is not filled from the transmitter, so no preset is written until the user picks one.
        /// </summary>
        [Reactive] public object SelectedPreset { get; set; }
        [Reactive] public List<Choice> ReceiverSources { get; set; }
        [Reactive] public object SelectedReceiver { get; set; }

        [Reactive] public bool ChangeAudioMod { get; set; }
        /// <summary>
        /// Set only by the subscription in the constructor; for example, ChangeAudioMod true with
        /// LeftRightLinked true gives false.
        /// </summary>
        [Reactive] public bool RightChannelsEnabeld { get; set; }
        [Reactive] public List<Choice> InputSources { get; set; }
        [Reactive] public object SelectedInput { get; set; }
        [Reactive] public List<Choice> ModulationSources { get; set; }
        [Reactive] public object SelectedModSource { get; set; }
        public GainViewModel ModGain { get; }
        public GainViewModel AnalogLeftGain { get; }
        public GainViewModel AnalogRightGain { get; }
        public GainViewModel DigitalLeftGain { get; }
        public GainViewModel DigitalRightGain { get; }
        [Reactive] public bool LeftRightLinked { get; set; }

        [Reactive] public bool ChangeRemote { get; set; }
        [Reactive] public bool RemoteMonitorAllowed { get; set; }
        [Reactive] public bool RemoteControlAllowed { get; set; }
        [Reactive] public bool RemoteMonitoringEnabled { get; set; }
        [Reactive] public bool RemoteControlEnabled { get; set; }

        public ReactiveCommand<Unit, Unit> ApplyCommand { get; }

        /// <summary>
        /// The transmitters to write; the choices and present values come from the first one.
        /// </summary>
        public List<RfTx> Transmitters
        {
            get { return _transmitters; }
            set
            {
                _transmitters = value;
                // Only the first transmitter supplies choices and values; the other transmitters'
                // own values are not read.
                RfTx tx = value[0];
                FSProc proc = (FSProc)((WDevice)tx.ParentDevice).MainProcessor;

                // Zero and negative table entries are left out; an entry of 50 shows as "50 mW"
                // and writes 50.
                RfPowerSources = proc.PwrTable.Values.Where(x => x > 0).Select(x => new Choice { Text = x + " mW", Value = x }).ToList();
                SelecteRfPower = RfPowerSources.FirstOrDefault(x => (int)x.Value == (int)tx.RfTxPwr.Value);
                ExternalAttenuation = tx.IsExtAntMeasEnabled;

                // In the basic menu the unit is set by receiver, in the advanced menu by preset.
                IsPresetVisible = proc.MenuType == MenuType.Advance;
                // Factory presets come first, then user presets, each kept only when it is valid
                // and marked visible.
                PresetSources = proc.PresetMgr.DefaultPrs.Where(x => x.IsValid && x.Header.Flags.IsVisible)
                    .Concat(proc.PresetMgr.UserPrs.Where(x => x.IsValid && x.Header.Flags.IsVisible))
                    .Select(x => new Choice { Text = x.Header.Name.Value, Value = x }).ToList();
                ReceiverSources = proc.Receivers.LoadableReceivers.Select(x => new Choice { Text = x.Name, Value = x.ReceiverCode }).ToList();
                // This is null when the transmitter's receiver is not among the loadable ones,
                // which leaves the receiver unwritten.
                SelectedReceiver = ReceiverSources.FirstOrDefault(x => (ReceiverCode)x.Value == tx.SelectedReceiverCode);

                InputSources = new[] { RfTx.AudioSource.Source.Analog, RfTx.AudioSource.Source.Digital, RfTx.AudioSource.Source.Auto }
                    .Select(x => new Choice { Text = x.ToString(), Value = x }).ToList();
                SelectedInput = InputSources.FirstOrDefault(x => (RfTx.AudioSource.Source)x.Value == tx.AudioSrc.Value);
                // "L + R" writes Mono, "L" writes MonoL and "R" writes MonoR.
                ModulationSources = new[] { new Choice { Text = "L + R", Value = RfTx.MonoConfig.Config.Mono }, new Choice { Text = "L", Value = RfTx.MonoConfig.Config.MonoL }, new Choice { Text = "R", Value = RfTx.MonoConfig.Config.MonoR } }.ToList();
                SelectedModSource = ModulationSources.FirstOrDefault(x => (RfTx.MonoConfig.Config)x.Value == tx.Mono.Value);
                ModGain.SetFrom(tx.Audio.ModulationGain);
                // Analog and Digital are indexed by the Ch value, left and right.
                AnalogLeftGain.SetFrom(tx.Audio.Analog[(int)RfTx.AudioSettings.Ch.Left]);
                AnalogRightGain.SetFrom(tx.Audio.Analog[(int)RfTx.AudioSettings.Ch.Right]);
                DigitalLeftGain.SetFrom(tx.Audio.Digital[(int)RfTx.AudioSettings.Ch.Left]);
                DigitalRightGain.SetFrom(tx.Audio.Digital[(int)RfTx.AudioSettings.Ch.Right]);
                LeftRightLinked = tx.Audio.Linked;

                // None clears both remote boxes, Monitoring ticks only monitoring, and
                // MonitoringControl or MonitoringControlPswReq ticks both.
                MasterControlAllowedMode mode = ((IRemotableDevice)tx.ParentDevice).MasterControlMode;
                RemoteMonitoringEnabled = mode != MasterControlAllowedMode.None;
                RemoteControlEnabled = mode == MasterControlAllowedMode.MonitoringControl || mode == MasterControlAllowedMode.MonitoringControlPswReq;
            }
        }

        /// <summary>
        /// Writes the ticked sections to every transmitter; with the channels linked, the right
        /// levels follow the left ones on the unit.
        /// </summary>
        private void Apply()
        {
            // Each transmitter gets the same commands; sections whose flag is clear send nothing.
            foreach (RfTx tx in _transmitters)
            {
                if (ChangeRf)
                {
                    // A null choice skips its own write, while the section's other commands still
                    // go out.
                    if (SelecteRfPower != null)
                        tx.SendCmd_WriteRfPwr((int)((Choice)SelecteRfPower).Value, true);
                    // The external attenuation flag is written with the RF section even when no
                    // power is selected.
                    tx.SendCmd_WriteExtAntAttMeasEnable(ExternalAttenuation);
                }
                if (ChangePreset)
                {
                    // Whether a preset or a receiver is written follows the menu type of the first
                    // transmitter, and that choice holds for all transmitters.
                    if (IsPresetVisible && SelectedPreset != null)
                    {
                        SeldeVo.MTK952.Preset.TxPreset preset = (SeldeVo.MTK952.Preset.TxPreset)((Choice)SelectedPreset).Value;
                        tx.SendCmd_LoadPreset(preset.Type, preset.Index);
                    }
                    else if (!IsPresetVisible && SelectedReceiver != null)
                        tx.SendCmd_WriteModeReceiverSelect((int)(ReceiverCode)((Choice)SelectedReceiver).Value);
                }
                if (ChangeAudioMod)
                {
                    if (SelectedInput != null)
                        tx.SendCmd_WriteAudioSource((RfTx.AudioSource.Source)((Choice)SelectedInput).Value);
                    if (SelectedModSource != null)
                        tx.SendCmd_WriteMonoConfig((RfTx.MonoConfig.Config)((Choice)SelectedModSource).Value);
                    // The link state is sent before the levels, and the left levels are always
                    // sent with the audio section.
                    tx.SendCmd_WriteInputLinked(LeftRightLinked);
                    tx.SendCmd_WriteInputLevelModGain(ModGain.Value);
                    tx.SendCmd_WriteInputGainAnalog(RfTx.AudioSettings.Ch.Left, AnalogLeftGain.Value);
                    tx.SendCmd_WriteInputGainDigital(RfTx.AudioSettings.Ch.Left, DigitalLeftGain.Value);
                    // Right levels go out only when the audio section is written unlinked; with
                    // LeftRightLinked true they are not sent at all.
                    if (RightChannelsEnabeld)
                    {
                        tx.SendCmd_WriteInputGainAnalog(RfTx.AudioSettings.Ch.Right, AnalogRightGain.Value);
                        tx.SendCmd_WriteInputGainDigital(RfTx.AudioSettings.Ch.Right, DigitalRightGain.Value);
                    }
                }
                if (ChangeRemote)
                {
                    // Same rule as the remote page of the other units: control, else monitoring,
                    // else nothing, with the password the user settings ask for.
                    IRemotableDevice device = (IRemotableDevice)tx.ParentDevice;
                    // For example, control ticked but not allowed, with monitoring ticked and
                    // allowed, writes Monitoring. The password-required control mode is chosen
                    // when RemoteControlData asks for a password.
                    if (RemoteControlEnabled && RemoteControlAllowed)
                        device.MasterControlMode = _remoteControl.IsPasswordRequired ? MasterControlAllowedMode.MonitoringControlPswReq : MasterControlAllowedMode.MonitoringControl;
                    else if (RemoteMonitoringEnabled && RemoteMonitorAllowed)
                        device.MasterControlMode = MasterControlAllowedMode.Monitoring;
                    else
                        device.MasterControlMode = MasterControlAllowedMode.None;
                }
            }
        }
    }
}
