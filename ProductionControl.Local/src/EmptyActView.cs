/*
 * Switches the main window between the act editor and an empty placeholder. SetActive shows the
 * form and metadata containers, hides the message and enables the export and tools buttons, or
 * does the reverse. Clear drops the current act, unbinds the row list, form and export panel,
 * clears views and undo, switches to the empty state and resets the status texts.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProductionControl.Local
{
  internal static class EmptyActView
  {
    internal static void SetActive(UiContext ui, bool active)
    {
      ((FrameworkElement)ui.Find<DockPanel>("ActForm").Parent).Visibility = active ? Visibility.Visible : Visibility.Collapsed;
      ((FrameworkElement)ui.Find<System.Windows.Controls.Expander>("MetadataExpander").Parent).Visibility = active ? Visibility.Visible : Visibility.Collapsed;
      ui.Find<TextBlock>("EmptyActMessage").Visibility = active ? Visibility.Collapsed : Visibility.Visible;
      ui.Find<System.Windows.Controls.Button>("ExportWord").IsEnabled = active;
      ui.Find<System.Windows.Controls.Button>("MoreTools").IsEnabled = active;
    }

    internal static void Clear(UiContext ui)
    {
      SuggestionClosing.CloseAll(ui, false);
      ui.Current = null;
      ui.CurrentRow = null;
      ui.Dirty = false;
      // MetadataPanel is bound again, now with Current null, while SummaryPanel is released
      // instead.
      MetadataPanel.Bind(ui);
      SummaryPanel.Release(ui);
      ui.Find<ListBox>("RowsList").ItemsSource = null;
      ui.Find<DockPanel>("ActForm").DataContext = null;
      ui.Find<ContentControl>("ExportHost").Content = null;
      ui.Find<ContentControl>("ExportHost").Visibility = Visibility.Collapsed;
      ui.Views.Clear();
      ui.UndoActions.Clear();
      SetActive(ui, false);
      ReadyActButton.Update(ui);
      Navigation.Refresh(ui);
      ui.Find<TextBlock>("SaveStatus").Text = "Сохранено";
      ui.Find<TextBlock>("BottomStatus").Text = "Создайте новую проверку или восстановите удалённую через настройки.";
    }
  }
}
