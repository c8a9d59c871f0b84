/*
 * Presents the unit's audio settings as parameter view models, each built in Initialize from one
 * entry of Processor.Parameters and added to _disposables for release. Initialize has to run
 * before RevertChanges or Apply, which call into the wrappers it creates. The balance and mixing
 * visibility flags follow the output mode, and IsIemEnabled follows the operation mode chosen in a
 * ParamNameViewModel handed in through SetParamNameViewModel. Apply writes the editable wrappers
 * back to Processor and reports whether any write returned true; the compander and channel
 * modulation views take part in neither revert nor apply.
 */
using System;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Wpf_SelvaVio.ViewModels;
using Norberio.Common.Data;
using SeldeVo;
using SeldeVo.MPR60Iem;
using SeldeVo.MPR60Iem.Data;

namespace Wpf_SelvaVio.Devices.MPR60Iem.Settings.ViewModels
{
    public class ParamAudioViewModel : MPR60IemViewModelBase
    {
        /// <summary>
        /// Mirrors ParamNameViewModel.IsIemModeSelected once SetParamNameViewModel has been called,
        /// and stays false until then.
        /// </summary>
        [Reactive]

        public bool IsIemEnabled
        {
            get;

            private set;
        }

        public EnumParameterViewModel<DL_HeadphoneJack> HpJack
        {
            get;

            private set;
        }

        public EnumParameterViewModel<DL_VolumeBoost> VolumeBoost
        {
            get;

            private set;
        }

        public EnumParameterViewModel<DL_OutMode> OutMode
        {
            get;

            private set;
        }

        public NumericParameterViewModel<sbyte> Balance
        {
            get;

            private set;
        }

        /// <summary>
        /// Set by the output mode subscription in Initialize; true only while both the unit's and
        /// the edited output mode are Stereo.
        /// </summary>
        [Reactive]

        public bool IsBalanceVisible
        {
            get;

            private set;
        }

        public EnumParameterViewModel<DL_HpFilter> HpFilter
        {
            get;

            private set;
        }

        public EnumParameterViewModel<DL_PwrLimit> PwrLimit
        {
            get;

            private set;
        }

        public EnumParameterViewModel<DL_OutMono> OutMono
        {
            get;

            private set;
        }

        public NumericParameterViewModel<sbyte> Mixing
        {
            get;

            private set;
        }

        /// <summary>
        /// True only while both the unit's and the edited output mode are Mono; a mode that is
        /// neither Stereo nor Mono hides both balance and mixing.
        /// </summary>
        [Reactive]

        public bool IsMixingVisible
        {
            get;

            private set;
        }

        public EnumParameterViewModel<DL_VolumeLockMode> VolumeLockMode
        {
            get;

            private set;
        }

        public NumericParameterViewModel<sbyte> VolumeFixLockValue
        {
            get;

            private set;
        }

        public NumericParameterViewModel<sbyte> VolumeMaxLockValue
        {
            get;

            private set;
        }

        public BoolParameterViewModel VolumeLocked
        {
            get;

            private set;
        }

        public BoolParameterViewModel ShowVolume
        {
            get;

            private set;
        }

        public ReadOnlyStringParameterViewModel<DL_Compander> Compander
        {
            get;

            private set;
        }

        public ReadOnlyStringParameterViewModel<DL_ChMod> ChannelModulation
        {
            get;

            private set;
        }

        /// <summary>
        /// Calls the base first so Processor is set before any lookup; each 'as' cast gives null
        /// when the stored parameter is of another type.
        /// </summary>
        internal override void Initialize(Proc processor)
        {
            base.Initialize(processor);
            HpJack = new EnumParameterViewModel<DL_HeadphoneJack>(Processor.Parameters[ParameterId.AUDIO_HEADPHONE_JACK] as EnumParameter<DL_HeadphoneJack>);

            _disposables.Add(HpJack);

            VolumeBoost = new EnumParameterViewModel<DL_VolumeBoost>(Processor.Parameters[ParameterId.AUDIO_VOLUME_BOOST] as EnumParameter<DL_VolumeBoost>);

            _disposables.Add(VolumeBoost);

            OutMode = new EnumParameterViewModel<DL_OutMode>(Processor.Parameters[ParameterId.AUDIO_OUT_MODE] as EnumParameter<DL_OutMode>);

            _disposables.Add(OutMode);

            // Item1 is the value the unit holds and Item2 the edited one, and both must agree, so
            // with the unit on Stereo and the edit set to Mono neither control shows while the
            // edit is pending. ObserveOn moves the flag writes onto the UI thread.
            _disposables.Add(this.WhenAnyValue(x => x.OutMode.Parameter.Value, x => x.OutMode.Value).ObserveOn(RxApp.MainThreadScheduler).Subscribe(x =>
            {
                IsBalanceVisible = x.Item1 == DL_OutMode.Stereo && x.Item2 == DL_OutMode.Stereo;

                IsMixingVisible = x.Item1 == DL_OutMode.Mono && x.Item2 == DL_OutMode.Mono;
            }));

            Balance = new NumericParameterViewModel<sbyte>(Processor.Parameters[ParameterId.AUDIO_BALANCE] as Int8Parameter);

            _disposables.Add(Balance);

            HpFilter = new EnumParameterViewModel<DL_HpFilter>(Processor.Parameters[ParameterId.AUDIO_HP_FILTER] as EnumParameter<DL_HpFilter>);

            _disposables.Add(HpFilter);

            PwrLimit = new EnumParameterViewModel<DL_PwrLimit>(Processor.Parameters[ParameterId.AUDIO_PWR_LIMIT] as EnumParameter<DL_PwrLimit>);

            _disposables.Add(PwrLimit);

            OutMono = new EnumParameterViewModel<DL_OutMono>(Processor.Parameters[ParameterId.AUDIO_OUT_MONO] as EnumParameter<DL_OutMono>);

            _disposables.Add(OutMono);

            Mixing = new NumericParameterViewModel<sbyte>(Processor.Parameters[ParameterId.AUDIO_MIX] as Int8Parameter);

            _disposables.Add(Mixing);

            VolumeLockMode = new EnumParameterViewModel<DL_VolumeLockMode>(Processor.Parameters[ParameterId.AUDIO_VOLUME_LOCK_MODE] as EnumParameter<DL_VolumeLockMode>);

            _disposables.Add(VolumeLockMode);

            // The fixed lock value comes from AUDIO_VOLUME_LOCK_VAL_1 and the maximum from VAL_0
            // below, so the index order is the reverse of the property order.
            VolumeFixLockValue = new NumericParameterViewModel<sbyte>(Processor.Parameters[ParameterId.AUDIO_VOLUME_LOCK_VAL_1] as Int8Parameter);

            _disposables.Add(VolumeFixLockValue);

            VolumeMaxLockValue = new NumericParameterViewModel<sbyte>(Processor.Parameters[ParameterId.AUDIO_VOLUME_LOCK_VAL_0] as Int8Parameter);

            _disposables.Add(VolumeMaxLockValue);

            VolumeLocked = new BoolParameterViewModel(Processor.Parameters[ParameterId.MISC_VOLUME_LOCKED] as BoolParameter);

            _disposables.Add(VolumeLocked);

            ShowVolume = new BoolParameterViewModel(Processor.Parameters[ParameterId.AUDIO_SHOW_VOLUME] as BoolParameter);

            _disposables.Add(ShowVolume);

            // Display only: the enum value is cast through int to NR, so the text is
            // WDevice.GetNrName for the NR member with the same numeric value.
            Compander = new ReadOnlyStringParameterViewModel<DL_Compander>(Processor.Parameters[ParameterId.AUDIO_COMPANDER] as EnumParameter<DL_Compander>, x => WDevice.GetNrName((NR)(int)x));

            _disposables.Add(Compander);

            // The label is the enum member's name from ToString, or its number when the value has
            // no named member.
            ChannelModulation = new ReadOnlyStringParameterViewModel<DL_ChMod>(Processor.Parameters[ParameterId.AUDIO_CH_MOD] as EnumParameter<DL_ChMod>, x => x.ToString());

            _disposables.Add(ChannelModulation);
        }

        /// <summary>
        /// The subscription lives in this view model's _disposables, so it ends when this object is
        /// disposed; each call adds one more subscription to the given view model.
        /// </summary>
        internal void SetParamNameViewModel(ParamNameViewModel paramNameViewModel)
        {
            _disposables.Add(paramNameViewModel.WhenAnyValue(x => x.IsIemModeSelected).ObserveOn(RxApp.MainThreadScheduler).Subscribe(x =>
            {
                IsIemEnabled = x;
            }));
        }

        /// <summary>
        /// Discards pending edits in each editable wrapper; Compander and ChannelModulation are not
        /// touched.
        /// </summary>
        public void RevertChanges()
        {
            HpJack.RevertChanges();
            VolumeBoost.RevertChanges();
            Balance.RevertChanges();
            OutMode.RevertChanges();
            HpFilter.RevertChanges();
            PwrLimit.RevertChanges();
            OutMono.RevertChanges();
            Mixing.RevertChanges();
            VolumeLockMode.RevertChanges();
            VolumeFixLockValue.RevertChanges();
            VolumeMaxLockValue.RevertChanges();
            VolumeLocked.RevertChanges();
            ShowVolume.RevertChanges();
        }

        /// <summary>
        /// The non-short-circuit |= runs every Store even after one returns true, so all edits are
        /// written in this fixed order, Balance before OutMode. The result is true if any Store
        /// returned true and false when none did.
        /// </summary>
        public bool Apply()
        {
            var result = false;
            result |= HpJack.Store(Processor);
            result |= VolumeBoost.Store(Processor);
            result |= Balance.Store(Processor);
            result |= OutMode.Store(Processor);
            result |= HpFilter.Store(Processor);
            result |= PwrLimit.Store(Processor);
            result |= OutMono.Store(Processor);
            result |= Mixing.Store(Processor);
            result |= VolumeLockMode.Store(Processor);
            result |= VolumeFixLockValue.Store(Processor);
            result |= VolumeMaxLockValue.Store(Processor);
            result |= VolumeLocked.Store(Processor);
            result |= ShowVolume.Store(Processor);

            return result;
        }
    }
}
