using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Norberio.Common.Data;
using Wpf_SelvaVio.ViewModels;
using SeldeVo.MPR60Iem;
using SeldeVo.MPR60Iem.Data;

namespace Wpf_SelvaVio.Devices.MPR60Iem.Settings.ViewModels
{
    /// <summary>
    /// Displayed gain for one band. It reads 0 whenever the device's EQ mode, not the edited one,
    /// is Bypass. Otherwise it mirrors the edited gain. Both subscriptions are released through
    /// _disposables.
    /// </summary>
    public class EqGainViewModel : ViewModelBase
    {
        [Reactive]

        public float Value
        {
            get;

            private set;
        }

        [Reactive]

        public bool IsChanged
        {
            get;

            private set;
        }

        private EnumParameterViewModel<DL_EqMode> EqModeViewModel
        {
            get;
            set;
        }

        public NumericParameterViewModel<float> GainParameterViewModel
        {
            get;
            private set;
        }

        public EqGainViewModel(NumericParameterViewModel<float> gainViewModel, EnumParameterViewModel<DL_EqMode> eqModeViewModel)
        {
            GainParameterViewModel = gainViewModel;
            EqModeViewModel = eqModeViewModel;

            this.WhenAnyValue(x => x.EqModeViewModel.Parameter.Value, x => x.GainParameterViewModel.Value).ObserveOn(RxApp.MainThreadScheduler).Subscribe(x =>
            {
                if (x.Item1 == DL_EqMode.ByPass)
                {
                    Value = 0;
                }
                else
                {
                    Value = x.Item2;
                }
            }).DisposeWith(_disposables);

            this.WhenAnyValue(x => x.GainParameterViewModel.IsChanged).ObserveOn(RxApp.MainThreadScheduler).Subscribe(x =>
            {
                IsChanged = x;
            }).DisposeWith(_disposables);
        }
    }

    public class ParamEqViewModel : MPR60IemViewModelBase
    {
        [Reactive]

        public bool IsEqNotAvailable
        {
            get;

            private set;
        }

        [Reactive]

        public bool IsEqEditEnabled
        {
            get;

            private set;
        }

        public EnumParameterViewModel<DL_EqMode> EqMode
        {
            get;

            private set;
        }

        public List<EqGainViewModel> Gain
        {
            get;
            private set;
        } = new List<EqGainViewModel>();

        public List<NumericParameterViewModel<ushort>> Frequencies
        {
            get;
            private set;
        } = new List<NumericParameterViewModel<ushort>>();

        /// <summary>
        /// EQ mode, then per band the gain and frequency of element n of the two EQ arrays; the
        /// availability and edit flags follow the unit's operation mode and the edited EQ mode.
        /// </summary>
        internal override void Initialize(Proc processor)
        {
            base.Initialize(processor);

            EqMode = new EnumParameterViewModel<DL_EqMode>(Processor.Parameters[ParameterId.AUDIO_EQ_MODE] as EnumParameter<DL_EqMode>);
            _disposables.Add(EqMode);

            for (uint i = 0; i < 8; i++)
            {
                var gain = new NumericParameterViewModel<float>(Processor.Parameters[ParameterId.AUDIO_EQ_GAIN + i] as FloatParameter);
                _disposables.Add(gain);
                Gain.Add(new EqGainViewModel(gain, EqMode));
                _disposables.Add(Gain[Gain.Count - 1]);

                var freq = new NumericParameterViewModel<ushort>(Processor.Parameters[ParameterId.AUDIO_EQ_FREQ + i] as UInt16Parameter);
                _disposables.Add(freq);
                Frequencies.Add(freq);
            }

            var opMode = Processor.Parameters[ParameterId.MISC_OP_MODE] as EnumParameter<DL_OpMode>;
            _disposables.Add(opMode.WhenAnyValue(x => x.Value).ObserveOn(RxApp.MainThreadScheduler).Subscribe(HandleOpMode));
            _disposables.Add(this.WhenAnyValue(x => x.EqMode.Value).ObserveOn(RxApp.MainThreadScheduler).Subscribe(HandleEqMode));
        }

        private void HandleOpMode(DL_OpMode x)
        {
            // This version has no transmitter operation mode: only a mode it does not know has no EQ.
            IsEqNotAvailable = !Enum.IsDefined(typeof(DL_OpMode), x);
        }

        /// <summary>
        /// Gains are reverted only when the mode, after its own revert, is User. In any
        /// other mode the gain edits stay in place.
        /// </summary>
        public void RevertChanges()
        {
            EqMode.RevertChanges();

            if (EqMode.Value == DL_EqMode.User)
            {
                foreach (var gain in Gain)
                {
                    gain.GainParameterViewModel.RevertChanges();
                }
            }
        }

        /// <summary>
        /// EqMode is stored first. Gains are written only when the edited mode is User, so
        /// gain edits made under another mode are never sent. The |= runs every Store.
        /// </summary>
        public bool Apply()
        {
            var result = false;

            result |= EqMode.Store(Processor);

            if (EqMode.Value == DL_EqMode.User)
            {
                foreach (var gain in Gain)
                {
                    result |= gain.GainParameterViewModel.Store(Processor);
                }
            }

            return result;
        }

        private void HandleEqMode(DL_EqMode x)
        {
            IsEqEditEnabled = x == DL_EqMode.User;
        }
    }
}
