/*
 * Locates the ready-acts folder next to the executable and opens it in the shell, creating it
 * first if needed. Any failure is logged and shown in the bottom status bar instead of being
 * thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Controls;

namespace ProductionControl.Local
{
  internal static class ExportFolder
  {
    internal static string DirectoryPath()
    {
      // The folder is under the application base directory, the same place that CheckReset.Files
      // scans for .docx and .xlsx files.
      return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Готовые акты");
    }

    internal static void Open(UiContext ui)
    {
      try
      {
        string path = DirectoryPath();
        Directory.CreateDirectory(path);
        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
      }
      catch (Exception error)
      {
        ErrorLog.Write(error, "Папка с актами");
        ui.Find<TextBlock>("BottomStatus").Text = "Не удалось открыть папку с актами: " + error.Message;
      }
    }
  }
}
