/*
 * Brings the structure panel's buttons and scope status in line with the selected unit. A
 * selection counts only while that unit is still in the state's unit list, so a removed unit
 * disables rename, move, delete and include.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ProductionControl.Local
{
	internal static class NavigationSelection
	{
		internal static void Update(UiContext ui)
		{
			var hasSelection = ui.SelectedUnit != null && ui.State.Units.Contains(ui.SelectedUnit);
			foreach (var button in new[] { "RenameUnit", "MoveUnit", "DeleteUnit" })
				ui.Find<Button>(button).IsEnabled = hasSelection;
			var include = ui.Find<Button>("IncludeUnit");
			include.IsEnabled = hasSelection && ui.Current != null;
			// The include button's caption changes to assigning when the current row belongs to
			// the current document.
			include.Content = ui.CurrentRow != null && ui.Current != null && ui.Current.Rows.Contains(ui.CurrentRow)
				? "Назначить выбранному пункту"
				: "Добавить в объекты проверки";
			var status = ui.Find<TextBlock>("ScopeStatus");
			status.Text = hasSelection ? ui.SelectedUnit.Name : "Выберите подразделение в дереве";
			// The tooltip shows the unit's full path label from StructurePaths, matched by id.
			status.ToolTip = hasSelection
				? StructurePaths.List(ui.State).First(o => o.Id == ui.SelectedUnit.Id).Label
				: null;
		}
	}
}
