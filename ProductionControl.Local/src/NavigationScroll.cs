/*
 * Finds the first ScrollViewer in a visual subtree by depth-first search. It returns the root
 * itself if the root is one, and null when there is none.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ProductionControl.Local
{
	internal static class NavigationScroll
	{
		internal static ScrollViewer Find(DependencyObject root)
		{
			if (root == null)
				return null;
			var viewer = root as ScrollViewer;
			if (viewer != null)
				return viewer;
			for (var i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
			{
				var found = Find(VisualTreeHelper.GetChild(root, i));
				if (found != null)
					return found;
			}
			return null;
		}
	}
}
