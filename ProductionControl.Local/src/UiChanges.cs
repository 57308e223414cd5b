/*
 * Records an edit of the open act: clears undo, sets Dirty, shows the saving status, renumbers
 * rows and schedules a summary refresh. It does nothing while loading or when no act is open.
 */
using System.Windows;
using ProductionControl.Domain;
using System.Windows.Controls;

namespace ProductionControl.Local {
	public static class UiChanges {
		public static void Mark(UiContext ui) {
			if(ui.Loading || ui.Current==null)return;
			UndoManager.Clear(ui);
			ui.Dirty=true;ui.Find<TextBlock>("SaveStatus").Text="Сохранение…";RowNumbers.Update(ui);SummaryRefresh.Schedule(ui);
		}
	}

}
