/*
 * Saves an empty Word form where the user chooses, reports the path in the bottom status bar and,
 * if the user answers Yes, opens the file.
 */
using System.Diagnostics;
using System.Windows;
using Microsoft.Win32;

namespace ProductionControl.Local
{
  internal static class BlankFormAction
  {
    internal static void Export(UiContext ui)
    {
      var dialog = new SaveFileDialog { Filter = "Документ Word (*.docx)|*.docx", FileName = "Актариум — пустая форма.docx" };
      if (dialog.ShowDialog(ui.Window) != true) return;
      WordExport.SaveTemplate(dialog.FileName);
      ui.Find<System.Windows.Controls.TextBlock>("BottomStatus").Text = "Пустая форма Word сохранена: " + dialog.FileName;
      if (MessageBox.Show(ui.Window, "Пустая форма Word готова. Открыть её?", "Форма сохранена", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
      {
        // UseShellExecute makes the shell open the .docx with its registered application instead
        // of trying to run it as a program.
        Process.Start(new ProcessStartInfo(dialog.FileName) { UseShellExecute = true });
      }
    }
  }
}
