/*
 * Installs the main window's keyboard shortcuts. Wire sets a tooltip and attaches a handler, and
 * Handle sends each key press to the matching action. Escape closes an open photo preview first,
 * plain Ctrl+N starts a new document, and every other action needs exactly Ctrl+Shift.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProductionControl.Local
{
  internal static class AppShortcuts
  {
    internal static void Wire(UiContext ui)
    {
      ui.Find<Button>("AppSettings").ToolTip = "Настройки и база — Ctrl+Shift+B";
      // PreviewKeyDown is the tunnelling event, so these shortcuts run before the focused control,
      // such as a text box, sees the key.
      ui.Window.PreviewKeyDown += (sender, args) => Handle(ui, args);
    }

    private static void Handle(UiContext ui, KeyEventArgs args)
    {
      // The Escape check ignores modifiers, key repeat and Handled, so while the preview is
      // visible Escape always closes it.
      if (args.Key == Key.Escape && ui.Find<ContentControl>("PhotoPreviewHost").Visibility == System.Windows.Visibility.Visible)
      {
        PhotoPreview.Close(ui);
        args.Handled = true;
        return;
      }
      // Modifiers must equal Control alone, so Ctrl+Shift+N falls through to the numbering
      // settings further down.
      if (!args.Handled && !args.IsRepeat && Keyboard.Modifiers == ModifierKeys.Control && args.Key == Key.N)
      {
        args.Handled = true;
        Documents.New(ui);
        return;
      }
      // Everything below needs exactly Ctrl+Shift, and auto-repeat from a held key is ignored so
      // an action does not fire repeatedly.
      if (args.Handled || args.IsRepeat || Keyboard.Modifiers != (ModifierKeys.Control | ModifierKeys.Shift)) return;
      // K passes true to MetadataNavigation.Open and M passes false.
      if (args.Key == Key.M || args.Key == Key.K) { args.Handled = true; MetadataNavigation.Open(ui, args.Key == Key.K); return; }
      if (args.Key == Key.U) { args.Handled = true; MetadataNavigation.Signatures(ui); return; }
      if (args.Key == Key.S) { args.Handled = true; NavigationTabs.Select(ui, true); ui.Find<TreeView>("NavTree").Focus(); return; }
      // Numbering settings open for the year of the current act, or for the current calendar year
      // when no act is open.
      if (args.Key == Key.N) { args.Handled = true; NumberingSettings.Open(ui, ui.Current == null ? DateTime.Today.Year : ActNumberFormat.Year(ui.Current)); return; }
      if (args.Key == Key.Delete) { args.Handled = true; ActDeletion.Delete(ui, ui.Current); return; }
      if (args.Key == Key.R) { args.Handled = true; ActDeletion.Restore(ui); return; }
      // The key is consumed even with no act open; in that case nothing is exported.
      if (args.Key == Key.W) { args.Handled = true; if (ui.Current != null) WordAction.Export(ui); return; }
      if (args.Key == Key.B || args.Key == Key.E || args.Key == Key.I)
      {
        args.Handled = true;
        if (args.Key == Key.B) { SettingsMenu.Open(ui); return; }
        if (args.Key == Key.E) { CatalogActions.Export(ui); return; }
        CatalogActions.Import(ui);
      }
    }
  }
}
