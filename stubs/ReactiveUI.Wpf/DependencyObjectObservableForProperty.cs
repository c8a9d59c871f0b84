// Stand-in for ReactiveUI.Wpf written for this project: only what WpfSelvaVio (043) uses.
using System;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using Expression = System.Linq.Expressions.Expression;

namespace ReactiveUI
{
    /// <summary>
    /// Change notification for a dependency property (one with a public static field
    /// "NameProperty") of a WPF object, so Bind and WhenAnyValue see changes made by the control.
    /// Only changes after the fact are reported.
    /// </summary>
    internal sealed class DependencyObjectObservableForProperty : ICreatesObservableForProperty
    {
        public int GetAffinityForObject(Type type, string propertyName, bool beforeChanged = false)
        {
            return !beforeChanged && typeof(DependencyObject).IsAssignableFrom(type) && FindProperty(type, propertyName) != null ? 4 : 0;
        }

        public IObservable<IObservedChange<object, object>> GetNotificationForProperty(object sender, Expression expression, string propertyName, bool beforeChanged = false, bool suppressWarnings = false)
        {
            var type = sender.GetType();
            var descriptor = DependencyPropertyDescriptor.FromProperty(FindProperty(type, propertyName), type);
            return Observable.Create<IObservedChange<object, object>>(observer =>
            {
                EventHandler handler = (s, e) => observer.OnNext(new ObservedChange<object, object>(sender, expression, default));
                descriptor.AddValueChanged(sender, handler);
                return Disposable.Create(() => descriptor.RemoveValueChanged(sender, handler));
            });
        }

        /// <summary>
        /// The most derived declaration wins, so a view that declares its own ViewModelProperty
        /// is watched through that one.
        /// </summary>
        private static DependencyProperty FindProperty(Type type, string propertyName)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var field = t.GetField(propertyName + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (field?.GetValue(null) is DependencyProperty property)
                    return property;
            }
            return null;
        }
    }
}
