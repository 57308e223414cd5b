/*
 * Creates a ZIP backup of program data. The current draft is saved first, then the user picks a
 * target file whose suggested name contains the current date and time, and Backup.Create writes
 * it. Nothing is written if saving fails or the dialog is cancelled.
 */
using System;
using System.Windows;
using Microsoft.Win32;

namespace ProductionControl.Local
{
  public static class BackupAction
  {
    public static void Create(UiContext ui)
    {
      if (!Saving.Save(ui, true)) return;
      var dialog = new SaveFileDialog { Filter = "Резервная копия ZIP (*.zip)|*.zip", FileName = "Актариум-резервная-копия-" + DateTime.Now.ToString("yyyyMMdd-HHmm") + ".zip" };
      if (dialog.ShowDialog(ui.Window) != true) return;
      Backup.Create(dialog.FileName);
      MessageBox.Show(ui.Window, "Копия сохранена. В неё входят черновики, свои нарушения, фотографии и сохранённые выпуски актов.\nДля восстановления закройте программу и замените папку Data содержимым копии.", "Резервная копия готова");
    }
  }
}
