using System;
using System.Windows.Media;
using System.Windows;

namespace FensaRel
{
	public static class Tools
	{
		public static void ThrowIfNotValid(double val)
		{
			if (Double.IsNaN(val) || Double.IsNegativeInfinity(val) || Double.IsPositiveInfinity(val))
				throw new ArgumentOutOfRangeException("Double value is invalid");
		}

		/// <summary>
		/// Depth-first search of the visual tree; the first match wins, so a match nested under an
		/// earlier sibling beats a later direct child.
		/// </summary>
		public static T FindChild<T>(DependencyObject parent, string childName)
		   where T : DependencyObject
		{
			// Confirm parent and childName are valid. 
			if (parent == null) return null;

			T foundChild = null;

			int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
			for (int i = 0; i < childrenCount; i++)
			{
				var child = VisualTreeHelper.GetChild(parent, i);
				// If the child is not of the request child type child
				T childType = child as T;
				// Children of the requested type are not searched further, so a match nested
				// inside another element of type T is never found.
				if (childType == null)
				{
					// recursively drill down the tree
					foundChild = FindChild<T>(child, childName);

					// If the child is found, break so we do not overwrite the found child. 
					if (foundChild != null) break;
				}
				else if (!string.IsNullOrEmpty(childName))
				{
					var frameworkElement = child as FrameworkElement;
					// If the child's name is set for search
					if (frameworkElement != null && frameworkElement.Name == childName)
					{
						// if the child's name is of the request name
						foundChild = (T)child;
						break;
					}
				}
				else
				{
					// child element found.
					foundChild = (T)child;
					break;
				}
			}

			return foundChild;
		}

		public static T FindChildWithDataContext<T>(DependencyObject parent, object dataContext)
			where T : DependencyObject
		{
			// Confirm parent is valid. 
			if (parent == null) return null;

			T foundChild = null;

			int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
			for (int i = 0; i < childrenCount; i++)
			{
				var child = VisualTreeHelper.GetChild(parent, i);
				// If the child is not of the request child type child
				T childType = child as T;
				if (childType == null)
				{
					// recursively drill down the tree
					foundChild = FindChildWithDataContext<T>(child, dataContext);

					// If the child is found, break so we do not overwrite the found child. 
					if (foundChild != null) break;
				}
				else if (dataContext != null)
				{
					var frameworkElement = child as FrameworkElement;
					// If the data context is set for search
					if (frameworkElement != null && frameworkElement.DataContext == dataContext)
					{
						// if the child's data context is the requested one
						foundChild = (T)child;
						break;
					}
				}
				else
				{
					// child element found.
					foundChild = (T)child;
					break;
				}
			}

			return foundChild;
		}
	}
}
