/*
 * Edits the unit's name and operation mode and derives IsIemModeSelected from the edited mode,
 * which ParamAudioViewModel follows through SetParamNameViewModel.
 */
using System;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Wpf_SelvaVio.ViewModels;
using Norberio.Common.Data;
using SeldeVo.MPR60Iem;
using SeldeVo.MPR60Iem.Data;

namespace Wpf_SelvaVio.Devices.MPR60Iem.Settings.ViewModels
{
    public class ParamNameViewModel : MPR60IemViewModelBase
    {
        public StringParameterViewModel Name
        {
            get;
            private set;
        }

        public EnumParameterViewModel<DL_OpMode> OpMode
        {
            get;
            private set;
        }

        [Reactive]

        public bool IsIemModeSelected
        {
            get;

            private set;
        }

        /// <summary>
        /// Set at the end of the first Initialize; later calls return at once, keeping the first
        /// processor and creating no duplicate wrappers or subscriptions.
        /// </summary>
        private bool _initialized;

        internal override void Initialize(Proc processor)
        {
            if (_initialized)
            {
                return;
            }

            base.Initialize(processor);

            Name = new StringParameterViewModel(Processor.Parameters[ParameterId.RF_NAME] as StringParameter);

            _disposables.Add(Name);

            OpMode = new EnumParameterViewModel<DL_OpMode>(Processor.Parameters[ParameterId.MISC_OP_MODE] as EnumParameter<DL_OpMode>);

            _disposables.Add(OpMode);

            // Follows the edited value, not the unit's, so choosing Iem or IemLl sets
            // IsIemModeSelected before Apply is called.
            _disposables.Add(this.WhenAnyValue(x => x.OpMode.Value).ObserveOn(RxApp.MainThreadScheduler).Subscribe(x =>
            {
                IsIemModeSelected = IsIem(x);
            }));

            _initialized = true;
        }

        public void RevertChanges()
        {
            Name.RevertChanges();
            OpMode.RevertChanges();
        }

        /// <summary>
        /// Writes Name before OpMode; the non-short-circuit |= runs both Stores and returns true if
        /// either did.
        /// </summary>
        public bool Apply()
        {
            var result = false;
            result |= Name.Store(Processor);
            result |= OpMode.Store(Processor);
            return result;
        }
    }
}
