/*
 * Writes the current act to Word or Excel. The path is normalised and its extension checked, the
 * draft is saved and the target folder created. WordRelease.Save or ExcelExchange.Export then
 * produces the file. On success the status names the file, and buttons to open it or its folder
 * are added to result. Errors are logged and shown in status.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace ProductionControl.Local
{
  internal static class ExportWrite
  {
    internal static void Save(UiContext ui, string fileName, bool word, TextBlock status, WrapPanel result)
    {
      // Cleared first so buttons from an earlier export never stay next to a new result.
      result.Children.Clear();
      try
      {
        string path = Path.GetFullPath(fileName.Trim());
        string extension = word ? ".docx" : ".xlsx";
        // The comparison ignores case, so "Акт.DOCX" passes for Word while "Акт.doc" throws. The
        // catch below turns that exception into a status message.
        if (!string.Equals(Path.GetExtension(path), extension, StringComparison.OrdinalIgnoreCase))
          throw new InvalidOperationException("Укажите имя файла с расширением " + extension + ".");
        if (!Saving.Save(ui, false))
        {
          status.Text = "Черновик не сохранён. Причина указана внизу окна.";
          return;
        }
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // Excel has no release step, so released stays true for it. The warning line appears only
        // when WordRelease.Save returns false.
        bool released = true;
        if (word) released = WordRelease.Save(ui, path); else ExcelExchange.Export(ui.Current, path);

        status.Text = (word ? "Акт Word сохранён: " : "Таблица нарушений сохранена: ") + Path.GetFileName(path);
        if (!released) status.Text += "\nКопию выпуска в Data сохранить не удалось. Подробности внизу окна.";
        var open = new Button { Content = "Открыть документ" };
        var folder = new Button { Content = "Открыть папку", Margin = new Thickness(8, 0, 0, 0) };
        open.Click += (_, __) => ExportOpen.Show(path, status);
        folder.Click += (_, __) => ExportOpen.Show(Path.GetDirectoryName(path), status);
        result.Children.Add(open);
        result.Children.Add(folder);
      }
      catch (Exception error)
      {
        ErrorLog.Write(error, "Выгрузка акта");
        status.Text = "Не удалось сформировать документ: " + error.Message;
      }
    }
  }
}
