using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Wpf_SelvaVio.ViewModels;
using SeldeVo.MPR60Iem;
using SeldeVo.MPR60Iem.Data;

namespace Wpf_SelvaVio.Devices.MPR60Iem.Settings.ViewModels
{
    /// <summary>
    /// Displayed gain for one band. It reads 0 whenever the device's EQ mode, not the edited one,
    /// is Flat. Otherwise it mirrors the edited gain. Both subscriptions are released through
    /// _disp.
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
                if (x.Item1 == DL_EqMode.Flat)
                {
                    Value = 0;
                }
                else
                {
                    Value = x.Item2;
                }
            }).DisposeWith(_disp);

            this.WhenAnyValue(x => x.GainParameterViewModel.IsChanged).ObserveOn(RxApp.MainThreadScheduler).Subscribe(x =>
            {
                IsChanged = x;
            }).DisposeWith(_disp);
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

        private void HandleOpMode(DL_OpMode x)
        {
            IsEqNotAvailable = x == DL_OpMode.Transmitter;
        }

        /// <summary>
        /// Gains are reverted only when the mode, after its own revert, is UserDefined. In any
        /// other mode the gain edits stay in place.
        /// </summary>
        public void RevertChanges()
        {
            EqMode.RevertChanges();

            if (EqMode.Value == DL_EqMode.UserDefined)
            {
                foreach (var gain in Gain)
                {
                    gain.GainParameterViewModel.RevertChanges();
                }
            }
        }

        /// <summary>
        /// EqMode is stored first. Gains are written only when the edited mode is UserDefined, so
        /// gain edits made under another mode are never sent. The |= runs every Store.
        /// </summary>
        public bool Apply()
        {
            var result = false;

            result |= EqMode.Store(Processor);

            if (EqMode.Value == DL_EqMode.UserDefined)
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
            IsEqEditEnabled = x == DL_EqMode.UserDefined;
        }
    }
}
