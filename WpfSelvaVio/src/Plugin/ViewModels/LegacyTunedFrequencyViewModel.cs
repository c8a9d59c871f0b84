/*
 * Holds an editable tuned frequency in MHz next to the device parameter's current value. Either
 * constructor subscribes to the parameter and mirrors its Hz value into ParameterFrequencyMHz with
 * three decimals on the main-thread scheduler. Revert discards the edit by copying the parameter
 * value back. FrequencyHz gives the edited value in Hz.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Brarolio.Core.DataList;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using SeldeVo;
using static SeldeVo.ChMem;
using SeldeVo.DataList;
using NumericParameter = Brarolio.Core.DataList.NumericParameter;
using static Norberio.Protocol.Msg;

namespace Wpf_SelvaVio.Plugin.ViewModels
{
    public class LegacyTunedFrequencyViewModel : ViewModelBase
    {
        #region Properties

        [Reactive]
        public double FrequencyMHz
        { get; set; }

        [Reactive]
        public double ParameterFrequencyMHz
        { get; set; }

        /// <summary>
        /// Computed on each read from FrequencyMHz. It raises no change notification of its own.
        /// </summary>
        public int FrequencyHz
        {
            get
            {
                return DataConverter.FreqMHzToHz(FrequencyMHz);
            }
        }

        #endregion

        #region Constructors

        public LegacyTunedFrequencyViewModel(IntParameter parameter)
        {
            // WhenAnyValue also emits the current value, so ParameterFrequencyMHz is filled soon
            // after construction. The update lands on the main-thread scheduler, and the
            // subscription is released through _disposables.
            parameter.WhenAnyValue(x => x.Value)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(value =>
                {
                    ParameterFrequencyMHz = DataConverter.FreqHzToMHz(value, 3);
                })
                .DisposeWith(_disposables);
        }

        public LegacyTunedFrequencyViewModel(NumericParameter parameter)
        {
            parameter.WhenAnyValue(x => x.Value)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(value =>
                {
                    // Casts the value to uint before converting it to MHz.
                    ParameterFrequencyMHz = DataConverter.FreqHzToMHz((uint)value, 3);
                })
                .DisposeWith(_disposables);
        }
        #endregion

        #region Public Functions

        public void Revert()
        {
            // Overwrites any edit with the last value received from the parameter.
            FrequencyMHz = ParameterFrequencyMHz;
        }

        #endregion
    }
}
