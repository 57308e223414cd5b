/*
 * Keeps a navigation tree's view across rebuilds. Capture records the keys of expanded, known and
 * selected nodes, the selected node's parent and the scroll offset before the tree is rebuilt.
 * Restore applies them to the newly populated items, so it must run after the items are added.
 * Scrolling is deferred until layout exists.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ProductionControl.Local
{
	internal sealed class NavigationState
	{
		internal readonly HashSet<string> Expanded = new HashSet<string>();
		internal readonly HashSet<string> Known = new HashSet<string>();
		internal string Selected;
		internal string SelectedParent;
		internal double Offset;
		/// <summary>
		/// True when the tree was empty at capture, meaning this is a first build.
		/// </summary>
		internal bool First;

		internal static NavigationState Capture(TreeView tree)
		{
			var result = new NavigationState { First = tree.Items.Count == 0 };
			var viewer = NavigationScroll.Find(tree);
			if (viewer != null)
				result.Offset = viewer.VerticalOffset;
			var stack = new Stack<TreeViewItem>();
			foreach (var item in tree.Items)
				if (item is TreeViewItem) stack.Push((TreeViewItem)item);
			while (stack.Count > 0)
			{
				var item = stack.Pop();
				var id = NavigationTree.Key(item.Tag);
				if (id != null)
					result.Known.Add(id);
				if (item.IsExpanded && id != null)
					result.Expanded.Add(id);
				if (item.IsSelected)
				{
					result.Selected = id;
					var parent = ItemsControl.ItemsControlFromItemContainer(item) as TreeViewItem;
					result.SelectedParent = parent == null ? null : NavigationTree.Key(parent.Tag);
				}
				foreach (var child in item.Items)
					if (child is TreeViewItem) stack.Push((TreeViewItem)child);
			}
			return result;
		}

		internal void Restore(TreeView tree, UiContext ui)
		{
			var stack = new Stack<TreeViewItem>();
			TreeViewItem selectedItem = null;
			foreach (var item in tree.Items)
				if (item is TreeViewItem) stack.Push((TreeViewItem)item);
			while (stack.Count > 0)
			{
				var item = stack.Pop();
				var id = NavigationTree.Key(item.Tag);
				if (id != null)
					item.IsExpanded = Expanded.Contains(id) || (!Known.Contains(id) || First) && !(item.Tag is Act);
				// When nothing was selected in the tree, the selected unit's "u:" key is used
				// instead.
				if (id != null && id == (Selected ?? (ui.SelectedUnit == null ? null : "u:" + ui.SelectedUnit.Id)))
				{
					item.IsSelected = true;
					selectedItem = item;
				}
				foreach (var child in item.Items)
					if (child is TreeViewItem) stack.Push((TreeViewItem)child);
			}
			TreeViewItem parentItem = selectedItem == null
				? null
				: ItemsControl.ItemsControlFromItemContainer(selectedItem) as TreeViewItem;
			var parentId = parentItem == null ? null : NavigationTree.Key(parentItem.Tag);
			// Reveal when the selected node is new or now sits under a different parent. Otherwise
			// the previous scroll offset is kept.
			var reveal = selectedItem != null &&
				(!Known.Contains(NavigationTree.Key(selectedItem.Tag)) || parentId != SelectedParent);
			if (reveal)
			{
				var expanded = parentItem;
				while (expanded != null)
				{
					expanded.IsExpanded = true;
					expanded = ItemsControl.ItemsControlFromItemContainer(expanded) as TreeViewItem;
				}
			}
			// Queued at Loaded priority because the restored items have no layout positions yet.
			tree.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (System.Action)(
				() =>
				{
					if (reveal)
						selectedItem.BringIntoView();
					else
					{
						var viewer = NavigationScroll.Find(tree);
						if (viewer != null)
							viewer.ScrollToVerticalOffset(Offset);
					}
				}));
		}
	}
}
