/*
 * Opens a saved file or folder through the shell. If that fails, the given status text is replaced
 * with the error and the path, so the user can still find the file.
 */
using System;
using System.Diagnostics;
using System.Windows.Controls;

namespace ProductionControl.Local
{
  internal static class ExportOpen
  {
    internal static void Show(string path, TextBlock status)
    {
      try
      {
        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
      }
      catch (Exception error)
      {
        status.Text = "Файл сохранён, но открыть его не удалось: " + error.Message + "\n" + path;
      }
    }
  }
}
