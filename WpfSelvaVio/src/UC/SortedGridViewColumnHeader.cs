/*
 * Holds the sort state of list columns: a header keeps the direction it is sorted in as a
 * dependency property starting at ListSort.None, and any element can carry, through an attached
 * property, the name of the property its list is sorted by.
 */
using System.Windows;
using System.Windows.Controls;
using Aga.Controls.Tree;

namespace Wpf_SelvaVio.UC
{
    /// <summary>
    /// A column header that remembers the direction its column is sorted in.
    /// </summary>
    public class SortedGridViewColumnHeader : GridViewColumnHeader
    {
        public static readonly DependencyProperty SortDirectionProperty =
            DependencyProperty.Register(nameof(SortDirection), typeof(ListSort), typeof(SortedGridViewColumnHeader), new PropertyMetadata(ListSort.None));

        public ListSort SortDirection
        {
            get { return (ListSort)GetValue(SortDirectionProperty); }
            set { SetValue(SortDirectionProperty, value); }
        }
    }

    /// <summary>
    /// The property a column header sorts its list by.
    /// </summary>
    public static class GridViewColumnAttachedProperties
    {
        /// <summary>
        /// GetSortPropertyName returns null for any element on which no name was set.
        /// </summary>
        public static readonly DependencyProperty SortPropertyNameProperty =
            DependencyProperty.RegisterAttached("SortPropertyName", typeof(string), typeof(GridViewColumnAttachedProperties), new PropertyMetadata(null));

        public static string GetSortPropertyName(DependencyObject obj)
        {
            return (string)obj.GetValue(SortPropertyNameProperty);
        }

        public static void SetSortPropertyName(DependencyObject obj, string value)
        {
            obj.SetValue(SortPropertyNameProperty, value);
        }
    }
}
