/*
 * Shuts the editor down: it stops the save timer if there is one, closes suggestions, releases the
 * metadata and summary panels, and clears views and undo actions.
 */
namespace ProductionControl.Local
{
  internal static class EditorLifetime
  {
    internal static void Close(UiContext ui)
    {
      if (ui.SaveTimer != null) ui.SaveTimer.Stop();
      SuggestionClosing.CloseAll(ui, true);
      MetadataPanel.Release(ui);
      SummaryPanel.Release(ui);
      ui.Views.Clear(); ui.UndoActions.Clear();
    }
  }
}
