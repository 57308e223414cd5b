/*
 * Runs the Word or Excel export for the current act. The user picks a file in a dialog that starts
 * in the ready-acts folder, with a name built from the act. An inline panel is then built in
 * ExportHost, and ExportWrite.Save fills its status text and result buttons. Any exception is
 * logged and reported in the bottom status bar.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace ProductionControl.Local
{
  internal static class ExportPanel
  {
    /// <summary>
    /// When word is true, the title, filter and default extension are for .docx; otherwise they are
    /// for .xlsx.
    /// </summary>
    internal static void Show(UiContext ui, bool word)
    {
      try
      {
        string folder = ExportFolder.DirectoryPath();
        // The folder is created first so that InitialDirectory points at a folder that exists.
        Directory.CreateDirectory(folder);
        var dialog = new SaveFileDialog
        {
          Title = word ? "Сохранить акт Word" : "Сохранить нарушения в Excel",
          Filter = word ? "Документ Word (*.docx)|*.docx" : "Книга Excel (*.xlsx)|*.xlsx",
          DefaultExt = word ? ".docx" : ".xlsx",
          AddExtension = true,
          OverwritePrompt = true,
          CheckPathExists = true,
          InitialDirectory = folder,
          FileName = FileNames.ForAct(ui.Current)
        };
        if (dialog.ShowDialog(ui.Window) != true) return;

        var host = ui.Find<ContentControl>("ExportHost");
        var row = new StackPanel { Margin = new Thickness(14) };
        var status = new TextBlock { FontSize = 15, TextWrapping = TextWrapping.Wrap };
        var result = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
        row.Children.Add(status); row.Children.Add(result);
        host.Content = row;
        host.Visibility = Visibility.Visible;

        // Save clears result's children before adding its own buttons, so Close is added after it
        // to keep it from being wiped.
        ExportWrite.Save(ui, dialog.FileName, word, status, result);
        var close = new Button { Content = "Закрыть", Margin = new Thickness(8, 0, 0, 0) };
        // Close empties and hides the panel, then returns focus to the Word export button.
        close.Click += (_, __) => { host.Content = null; host.Visibility = Visibility.Collapsed; ui.Find<Button>("ExportWord").Focus(); };
        result.Children.Add(close);
      }
      catch (Exception error)
      {
        ErrorLog.Write(error, "Окно сохранения акта");
        ui.Find<TextBlock>("BottomStatus").Text = "Не удалось сохранить документ: " + error.Message;
      }
    }
  }
}
