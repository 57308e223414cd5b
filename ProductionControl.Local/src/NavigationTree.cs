/*
 * Builds the structure tree from the state's units. Key gives each node tag a string identity:
 * "u:" for units, "a:" for acts, and otherwise the tag as a string. NavigationState uses these
 * keys to match nodes across rebuilds. Populate creates one item per visible unit and then
 * attaches each item under its parent's item.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ProductionControl.Local
{
	internal static class NavigationTree
	{
		internal static string Key(object tag)
		{
			var u = tag as OrgUnit;
			if (u != null)
				return "u:" + u.Id;
			var a = tag as Act;
			if (a != null)
				return "a:" + a.Id;
			return tag as string;
		}

		internal static void Populate(UiContext ui, TreeView tree, string query)
		{
			var units = ui.State.Units.ToList();
			var paths = StructurePaths.List(ui.State)
				.ToDictionary(o => o.Id ?? "", o => o.Label);
			var filter = NavigationFilter.Build(ui, query);
			// Ids compare case-insensitively, so a ParentId finds its parent regardless of letter
			// case.
			var items = units.Where(u => filter.Visible.Contains(u.Id)).ToDictionary(
				u => u.Id,
				u => new TreeViewItem
				{
					Header = new TextBlock { Text = u.Name, TextWrapping = TextWrapping.Wrap },
					Tag = u,
					HorizontalContentAlignment = HorizontalAlignment.Stretch,
					ToolTip = paths[u.Id],
					IsExpanded = true,
					Style = (Style)ui.Window.FindResource("StructureTreeItem"),
					ContextMenu = StructureActions.UnitMenu(ui, u)
				},
				System.StringComparer.OrdinalIgnoreCase);
			foreach (var u in units.Where(u => filter.Visible.Contains(u.Id)))
			{
				TreeViewItem parent;
				// A unit whose parent is missing or filtered out goes to the root, so filtered
				// matches stay visible.
				if (!string.IsNullOrWhiteSpace(u.ParentId) && items.TryGetValue(u.ParentId, out parent))
					parent.Items.Add(items[u.Id]);
				else
					tree.Items.Add(items[u.Id]);
			}
			ui.Find<Button>("IncludeUnit").IsEnabled = ui.SelectedUnit != null && units.Contains(ui.SelectedUnit);
		}
	}
}
