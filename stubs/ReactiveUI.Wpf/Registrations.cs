// Stand-in for ReactiveUI.Wpf written for this project: only what WpfSelvaVio (043) uses.
using System;
using System.Reactive.Concurrency;
using Splat;

namespace ReactiveUI.Wpf
{
    /// <summary>
    /// ReactiveUI finds this class by name ("ReactiveUI.Wpf.Registrations, ReactiveUI.Wpf") when it
    /// starts and lets it register the WPF services 043 relies on: WhenActivated on windows and
    /// controls, change notification of dependency properties for Bind/WhenAnyValue, bool to
    /// Visibility in OneWayBind, and RxApp.MainThreadScheduler on the WPF dispatcher (outside
    /// unit test runners).
    /// </summary>
    public class Registrations : IWantsToRegisterStuff
    {
        public void Register(Action<Func<object>, Type> registerFunction)
        {
            registerFunction(() => new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
            registerFunction(() => new DependencyObjectObservableForProperty(), typeof(ICreatesObservableForProperty));
            registerFunction(() => new BooleanToVisibilityTypeConverter(), typeof(IBindingTypeConverter));
            // Under a unit test runner ReactiveUI keeps its own schedulers, as it does without WPF.
            if (!ModeDetector.InUnitTestRunner())
                RxApp.MainThreadScheduler = new WaitForDispatcherScheduler(() => DispatcherScheduler.Current);
        }
    }
}
