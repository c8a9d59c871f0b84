/*
 * View-model item that mirrors a SpectrumAnalyzerInput in a selection list. The constructor copies
 * the input's code, name and selectability once. It then keeps the name and selectability in step
 * with later changes on the input.
 */
using System;
using System.Reactive.Linq;
using System.ServiceModel.Security;
using SeldeVo;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive.Disposables;

namespace Wpf_SelvaVio.Frequency_Tool.ViewModels
{
    public class InputSelectionItem : ViewModelBase
    {
        /// <summary>
        /// Value is fixed at construction, and only Text and IsSelectable follow the input.
        /// </summary>
        public int Value { get; private set; }
        [Reactive]
        public string Text { get; private set; }
        [Reactive]
        public bool IsSelectable { get; private set; }

        public InputSelectionItem(SpectrumAnalyzerInput input)
        {
            Value = input.Code;
            Text = input.Name;
            IsSelectable = input.CanBeSelected;

            // Updates are marshalled to the UI thread before the reactive property is set. Each
            // subscription ends when _disposables is disposed.
            input.WhenAnyValue(x => x.Name)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => Text = x)
                .DisposeWith(_disposables);

            // Same pattern for selectability. WhenAnyValue also emits the current value first, so
            // IsSelectable is set once more on the UI thread shortly after construction.
            input.WhenAnyValue(x => x.CanBeSelected)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => IsSelectable = x)
                .DisposeWith(_disposables);
        }
    }
}
