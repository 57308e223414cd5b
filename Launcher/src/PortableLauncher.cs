/*
 * Starts the main executable from a subfolder beside the launcher, using that subfolder as the
 * working directory, and shows any failure as an error message box instead of crashing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

internal static class PortableLauncher
{
    [STAThread]
    private static void Main()
    {
        try
        {
            // The launcher's own folder, not the current directory, so a shortcut started
            // elsewhere still finds the subfolder.
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            var programDir = Path.Combine(baseDir, "Программа");
            var exe = Path.Combine(programDir, "ProductionControl.exe");
            if (!File.Exists(exe))
            {
                throw new FileNotFoundException("Рядом с файлом запуска должна находиться папка «Программа». Распакуйте всю папку «Актариум» целиком.");
            }
            var info = new ProcessStartInfo(exe);
            // Relative paths in the started program resolve inside its folder.
            info.WorkingDirectory = programDir;
            info.UseShellExecute = false;
            // Not awaited; the launcher exits right after starting the process.
            Process.Start(info);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Актариум — запуск", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
