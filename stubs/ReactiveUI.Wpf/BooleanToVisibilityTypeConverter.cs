// Stand-in for ReactiveUI.Wpf written for this project: only what WpfSelvaVio (043) uses.
using System;
using System.Windows;

namespace ReactiveUI
{
    /// <summary>
    /// Lets OneWayBind put a bool into a Visibility: true is Visible, false is Collapsed.
    /// </summary>
    internal sealed class BooleanToVisibilityTypeConverter : IBindingTypeConverter
    {
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            return fromType == typeof(bool) && toType == typeof(Visibility) ? 10 : 0;
        }

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            result = from is bool b && b ? Visibility.Visible : Visibility.Collapsed;
            return true;
        }
    }
}
