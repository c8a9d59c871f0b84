/*
 * Searches the WPF visual tree in three ways: down for the first descendant of a given type, up
 * for the nearest ancestor of a type, and down for an element whose Name matches. Each search
 * returns null when nothing is found.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Interop;
using SeldeVo.MRK9x0;

namespace Wpf_SelvaVio.MRK9x0
{
    public static class Helper
    {
        /// <summary>
        /// Depth-first search: each child is tested, then its whole subtree, before the next
        /// sibling, so the first match in that order wins. The parent itself is never tested.
        /// </summary>
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);

            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        public static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            UIElement parent = element;
            while (parent != null)
            {
                // The element passed in is tested first, so it is returned itself if it already
                // has type T.
                T correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                // A parent that is not a UIElement becomes null and ends the search, as does
                // reaching the root.
                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }
            return null;
        }

        public static DependencyObject FindPartByName(DependencyObject ele, string name)
        {
            if (ele == null)
            {
                return null;
            }
            // string.Equals(object) is true only when the Name value is a string with the same
            // characters; ele is checked before any of its children.
            if (name.Equals((ele.GetValue(FrameworkElement.NameProperty))))
            {
                return ele;
            }
            else
            {
                DependencyObject found;
                int count = VisualTreeHelper.GetChildrenCount(ele);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject doChild = VisualTreeHelper.GetChild(ele, i);
                    if ((found = FindPartByName(doChild, name)) != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }
    }
}
