using System.Windows;
using System.Windows.Media;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// Visual tree look-ups.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// The first descendant of parent of type T, depth-first, or null.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = child as T ?? FindVisualChild<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// The nearest visual ancestor of current of type T, or null.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            while (current != null)
            {
                current = current is Visual ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current);
                if (current is T found)
                    return found;
            }
            return null;
        }
    }
}
