/*
 * Selects and reveals the tree item for the selected unit once the UI is idle. The work is queued
 * at ContextIdle priority and then walks the tree depth-first. It expands every ancestor of the
 * matching item, scrolls it into view and focuses it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ProductionControl.Local
{
	internal static class NavigationReveal
	{
		internal static void Show(UiContext ui)
		{
			if (ui.SelectedUnit == null)
				return;
			var id = ui.SelectedUnit.Id;
			var tree = ui.Find<TreeView>("NavTree");
			tree.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (System.Action)(() =>
			{
				// The selection can change before the queued work runs, so the captured id is
				// checked again and an outdated request is dropped.
				if (ui.SelectedUnit == null || ui.SelectedUnit.Id != id)
					return;
				var stack = new System.Collections.Generic.Stack<TreeViewItem>();
				foreach (TreeViewItem item in tree.Items)
					stack.Push(item);
				while (stack.Count > 0)
				{
					var item = stack.Pop();
					var u = item.Tag as OrgUnit;
					if (u != null && u.Id == id)
					{
						// Ancestors are expanded from the nearest upward, so BringIntoView can
						// reach the item.
						for (var parent = ItemsControl.ItemsControlFromItemContainer(item) as TreeViewItem;
							parent != null;
							parent = ItemsControl.ItemsControlFromItemContainer(parent) as TreeViewItem)
						{
							parent.IsExpanded = true;
						}
						item.BringIntoView();
						item.Focus();
						return;
					}
					foreach (TreeViewItem child in item.Items)
						stack.Push(child);
				}
			}));
		}
	}
}
