/*
 * Extension methods that walk the WPF element trees. TryFindParent climbs one parent at a time
 * through GetParent, which uses the visual parent and falls back to the logical one.
 * FindVisualChildren walks down the visual tree only, lazily and depth-first.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Wpf_SelvaVio.Helper
{
    /// <summary>
    /// Walks the visual tree.
    /// </summary>
    public static class UI
    {
        /// <summary>
        /// The nearest ancestor of type T of child (null when none).
        /// </summary>
        public static T TryFindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            // The search starts at the parent, so child itself is never returned, even when it is
            // a T.
            DependencyObject parent = child == null ? null : GetParent(child);
            while (parent != null && !(parent is T))
                parent = GetParent(parent);
            return parent as T;
        }

        /// <summary>
        /// All descendants of type T of parent.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                yield break;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                    yield return found;
                // The walk descends into every child, matches included, so Ts nested inside a T
                // are yielded too, each right after its ancestor.
                foreach (T descendant in FindVisualChildren<T>(child))
                    yield return descendant;
            }
        }

        private static DependencyObject GetParent(DependencyObject child)
        {
            // VisualTreeHelper.GetParent only accepts Visual and Visual3D objects, so every other
            // object goes to the logical tree directly.
            if (child is Visual || child is System.Windows.Media.Media3D.Visual3D)
                return VisualTreeHelper.GetParent(child) ?? LogicalTreeHelper.GetParent(child);
            return LogicalTreeHelper.GetParent(child);
        }
    }
}
