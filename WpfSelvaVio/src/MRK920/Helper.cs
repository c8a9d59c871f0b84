/*
 * Static helpers that search the WPF visual tree. They search down for the first descendant of a
 * type or with a given Name, and up for the nearest ancestor of a type.
 */
using System;
using System.Windows;
using System.Windows.Media;


namespace Wpf_SelvaVio.MRK920 {
	/// <summary>
	/// Provides a set of helper utilities 
	/// </summary>
	public static class Helper {
		#region Properties
		#endregion

		#region Public Methods
		//  source must be set to a visual or contain a visual as child
		public static T GetVisualChild<T>(Visual parent) where T : Visual {
			// Depth-first search: each child is tested, then its own subtree, before the next
			// sibling. Returns null when nothing matches or the parent has no children.
			T child = default;

			int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
			for (int i = 0; i < numVisuals; i++) {
				Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
				child = v as T;
				if (child == null) {
					child = GetVisualChild<T>(v);
				}
				if (child != null) {
					break;
				}
			}
			return child;
		}
		
		public static T FindVisualParent<T>(UIElement element) where T : UIElement {
			UIElement parent = element;
			while (parent != null) {
				T correctlyTyped = parent as T;
				if (correctlyTyped != null) {
					return correctlyTyped;
				}

				// The search starts with element itself, so an element of type T returns itself.
				// It stops when a parent is missing or is not a UIElement.
				parent = VisualTreeHelper.GetParent(parent) as UIElement;
			}
			return null;
		}

		public static DependencyObject FindPartByName(DependencyObject ele, string name) {
			if (ele == null) {
				return null;
			}
			// Compares the Name dependency property, so name must not be null, because Equals is
			// called on it.
			if (name.Equals(ele.GetValue(FrameworkElement.NameProperty))) {
				return ele;
			}
			int count = VisualTreeHelper.GetChildrenCount(ele);
			DependencyObject _result;
			for (int i = 0; i < count; i++) {
				if ((_result = FindPartByName(VisualTreeHelper.GetChild(ele, i), name)) != null) {
					return _result;
				}
			}
			return null;
		} 
		#endregion
	}
}
