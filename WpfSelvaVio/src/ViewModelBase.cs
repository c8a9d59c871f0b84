using System;
using System.Reactive.Disposables;
using ReactiveUI;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// Base of the program's view models: change notification from ReactiveObject, and the
    /// subscriptions a view model keeps in _disposables end with it.
    /// </summary>
    public class ViewModelBase : ReactiveObject, IDisposable
    {
        protected readonly CompositeDisposable _disposables = new CompositeDisposable();

        public virtual void Dispose()
        {
            _disposables.Dispose();
        }
    }
}
