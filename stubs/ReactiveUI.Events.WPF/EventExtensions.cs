// Stand-in for ReactiveUI.Events.WPF written for this project: only what WpfSelvaVio (043) uses.
using System.Reactive.Linq;
using System.Windows.Input;

namespace System.Windows.Controls
{
    public static class EventExtensions
    {
        /// <summary>
        /// The control's events as observables.
        /// </summary>
        public static RxControlEvents Events(this Control item)
        {
            return new RxControlEvents(item);
        }
    }

    /// <summary>
    /// Each property is a new observable; every subscription adds its own handler and removes it
    /// when disposed.
    /// </summary>
    public class RxControlEvents
    {
        private readonly Control _data;

        public RxControlEvents(Control data)
        {
            _data = data;
        }

        public IObservable<MouseButtonEventArgs> MouseDoubleClick =>
            Observable.FromEvent<MouseButtonEventHandler, MouseButtonEventArgs>(h => (s, e) => h(e), h => _data.MouseDoubleClick += h, h => _data.MouseDoubleClick -= h);

        public IObservable<RoutedEventArgs> LostFocus =>
            Observable.FromEvent<RoutedEventHandler, RoutedEventArgs>(h => (s, e) => h(e), h => _data.LostFocus += h, h => _data.LostFocus -= h);

        public IObservable<KeyEventArgs> PreviewKeyDown =>
            Observable.FromEvent<KeyEventHandler, KeyEventArgs>(h => (s, e) => h(e), h => _data.PreviewKeyDown += h, h => _data.PreviewKeyDown -= h);
    }
}
