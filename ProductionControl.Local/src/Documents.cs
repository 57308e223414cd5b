/*
 * Opens an act in the editor and creates new acts. Open saves the act already open, clears
 * per-document UI state (suggestions, preview, export panel, views, undo), binds the act to the
 * form, row list and side panels, and refreshes navigation while Loading is true. New numbers a
 * fresh act and may include an organisation unit as an object heading over the first row. It then
 * puts the act first in the list, opens it, saves it and focuses its first row.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ProductionControl.Local
{
  public static class Documents
  {
    public static void Open(UiContext ui, Act act)
    {
      // If the open act cannot be saved, the switch is abandoned and that act stays open.
      if (ui.Current != null && !Saving.Save(ui, false)) return;
      SuggestionClosing.CloseAll(ui, false);
      PhotoPreview.Close(ui);
      var exportHost = ui.Find<ContentControl>("ExportHost");
      if (exportHost != null) { exportHost.Content = null; exportHost.Visibility = Visibility.Collapsed; }
      MetadataPanel.Flush(ui);
      // Loading stays true until all the bindings below are done, and it is cleared before Dirty
      // is set.
      ui.Loading = true;
      ui.Current = act;
      ui.CurrentRow = null;
      ui.ActiveObjectHeading = null;
      EmptyActView.SetActive(ui, true);
      ActLogicMigration.Normalize(act);
      // RowOrder.Apply reports whether it changed the row order. That result later becomes Dirty,
      // so a reordered act counts as changed even though the user edited nothing.
      bool changedRows = RowOrder.Apply(act);
      ui.Find<TextBlock>("ScopeStatus").Text = "";
      ui.Views.Clear();
      ui.Find<ContentControl>("ObjectInsertionHost").Content = null;
      ui.Find<ContentControl>("TailObjectHeadings").Tag = null;
      ui.UndoActions.Clear();
      ui.Find<System.Windows.FrameworkElement>("UndoBar").Visibility = Visibility.Collapsed;
      ui.Find<DockPanel>("ActForm").DataContext = act;
      // An act with no rows gets one default row before the list is bound.
      if (act.Rows.Count == 0) act.Rows.Add(Defaults.NewRow());
      RowViewport.Update(ui);
      ui.Find<ListBox>("RowsList").ItemsSource = act.Rows;
      MetadataPanel.Bind(ui);
      SummaryPanel.Bind(ui);
      ui.Find<System.Windows.Controls.Expander>("ActHeaderExpander").IsExpanded = false;
      SheetHeader.Update(ui);
      Navigation.Refresh(ui);
      RowNumbers.Update(ui);
      ui.Find<CheckBox>("RiskToggle").IsChecked = act.RiskEnabled;
      ui.Find<CheckBox>("SmartToggle").IsChecked = ui.State.SmartInput;
      ui.Find<CheckBox>("SmartToggle").Content = "Умный ввод: " + (ui.State.SmartInput ? "ВКЛ" : "ВЫКЛ");
      ui.Find<TextBlock>("SaveStatus").Text = string.IsNullOrEmpty(act.LastSaved) ? "Черновик" : "Сохранено · " + act.LastSaved;
      ui.Loading = false;
      ui.Dirty = changedRows;
      ReadyActButton.Update(ui);
    }

    public static void New(UiContext ui, OrgUnit scope = null)
    {
      if (ui.Current != null && !Saving.Save(ui, false)) return;
      Act act = Defaults.NewAct();
      ActNumbering.Assign(ui.State, act);
      ActLogicMigration.Normalize(act);
      if (scope != null)
      {
        InspectionObject inspected = InspectionScope.Include(ui.State, act, scope);
        if (inspected != null)
        {
          // The heading insertion needs Rows[0], so an empty act gets a default row first.
          if (act.Rows.Count == 0) act.Rows.Add(Defaults.NewRow());
          ObjectHeadings.Insert(act, act.Rows[0].Id, inspected.Id);
        }
      }
      ui.Find<TextBox>("InspectionSearch").Clear();
      ui.State.Acts.Insert(0, act);
      MetadataMigration.Normalize(ui.State);
      Open(ui, act);
      NavigationTabs.Select(ui, false);
      UiChanges.Mark(ui);
      Saving.Save(ui, false);
      // Rows[0] exists here because Open adds a row to any act that has none.
      RowFocus.Focus(ui, act.Rows[0]);
    }
  }
}
