using System.Windows;

namespace Wpf_SelvaVio.Helper
{
    /// <summary>
    /// Finds the element of a type under a point of a control.
    /// </summary>
    public static class HitTest
    {
        /// <summary>
        /// The element of type T hit at point (relative to reference), or its nearest ancestor of
        /// type T; null when none.
        /// </summary>
        public static T TryFindFromPoint<T>(this UIElement reference, Point point) where T : DependencyObject
        {
            DependencyObject element = reference.InputHitTest(point) as DependencyObject;
            return element as T ?? element?.TryFindParent<T>();
        }
    }
}
