// Stand-in for ReactiveUI.Wpf written for this project: only what WpfSelvaVio (043) uses.
using System;
using System.Reactive.Linq;
using System.Windows;

namespace ReactiveUI
{
    /// <summary>
    /// A WPF element is active while loaded: Loaded activates it, Unloaded (or Closed for a
    /// window) deactivates it.
    /// </summary>
    internal sealed class ActivationForViewFetcher : IActivationForViewFetcher
    {
        public int GetAffinityForView(Type view)
        {
            return typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;
        }

        public IObservable<bool> GetActivationForView(IActivatableView view)
        {
            if (!(view is FrameworkElement element))
                return Observable.Empty<bool>();

            var loaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Loaded += h, h => element.Loaded -= h).Select(_ => true);
            var unloaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Unloaded += h, h => element.Unloaded -= h).Select(_ => false);
            var closed = element is Window window
                ? Observable.FromEventPattern(h => window.Closed += h, h => window.Closed -= h).Select(_ => false)
                : Observable.Never<bool>();
            return Observable.Defer(() => Observable.Merge(loaded, unloaded, closed).StartWith(element.IsLoaded)).DistinctUntilChanged();
        }
    }
}
