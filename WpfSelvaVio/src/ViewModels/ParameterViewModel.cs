using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Norberio.Common.Data;
using ReactiveUI;
using SeldeVo;

namespace Wpf_SelvaVio.ViewModels
{
    /// <summary>
    /// Edited copy of a device parameter: Value follows the device value until it is edited,
    /// IsChanged tells the two apart and Store writes the edit back to the unit.
    /// </summary>
    public class ParameterViewModel<T> : DeviceSettingsViewModelBase
    {
        private T _value;
        private bool _isChanged;
        private bool _isEnabled = true;
        private bool _isVisible = true;

        public Parameter<T> Parameter { get; private set; }

        public T Value
        {
            get => _value;
            set => this.RaiseAndSetIfChanged(ref _value, value);
        }

        public bool IsChanged
        {
            get => _isChanged;
            private set => this.RaiseAndSetIfChanged(ref _isChanged, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => this.RaiseAndSetIfChanged(ref _isVisible, value);
        }

        public string Description => Parameter.Descriptor.Description;

        public ParameterViewModel(Parameter<T> parameter)
        {
            Parameter = parameter ?? throw new ArgumentNullException(nameof(parameter));
            _value = parameter.Value;

            // A new device value replaces an unsaved edit.
            _disposables.Add(this.WhenAnyValue(x => x.Parameter.Value).Subscribe(x => Value = x));
            _disposables.Add(this.WhenAnyValue(x => x.Parameter.Value, x => x.Value).Subscribe(x =>
            {
                IsChanged = !EqualityComparer<T>.Default.Equals(x.Item1, x.Item2);
            }));
        }

        public virtual void RevertChanges()
        {
            Value = Parameter.Value;
        }

        /// <summary>
        /// Writes an edited value to the unit through the processor's parameter sender; true when
        /// it was written.
        /// </summary>
        public bool Store(Processor processor)
        {
            if (!IsChanged || !(processor?.AppMsgSender is IParameterCommandSender sender))
                return false;

            sender.SendCmd_WriteParameter(Parameter, Value);
            return true;
        }
    }

    public class NumericParameterViewModel<T> : ParameterViewModel<T> where T : struct
    {
        public NumericParameterViewModel(NumericParameter<T> parameter) : base(parameter) { }
    }

    public class StringParameterViewModel : ParameterViewModel<string>
    {
        public StringParameterViewModel(StringParameter parameter) : base(parameter) { }
    }

    /// <summary>
    /// A device value shown as text only, formatted by the given function.
    /// </summary>
    public class ReadOnlyStringParameterViewModel<T> : DeviceSettingsViewModelBase
    {
        private string _value;

        public Parameter<T> Parameter { get; private set; }

        public string Value
        {
            get => _value;
            private set => this.RaiseAndSetIfChanged(ref _value, value);
        }

        public ReadOnlyStringParameterViewModel(Parameter<T> parameter, Func<T, string> format)
        {
            Parameter = parameter ?? throw new ArgumentNullException(nameof(parameter));
            _disposables.Add(this.WhenAnyValue(x => x.Parameter.Value).Subscribe(x => Value = format(x)));
        }

        /// <summary>
        /// A value that is only shown has no edit to revert.
        /// </summary>
        public void RevertChanges()
        {
        }
    }
}
