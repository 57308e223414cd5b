/*
 * Loads the factory violation catalog from catalog.json next to the executable, checks each row
 * and lays the local overrides over it. The two UI actions use that result to export the merged
 * catalog to an Excel workbook and to start an import preview from an edited one. Both actions
 * call Saving.Save first and stop when it returns false, and both reload ui.Catalog from disk
 * before using it. Any exception is logged through ErrorLog and shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;

namespace ProductionControl.Local
{
    public static class Catalog
    {
        public static List<CatalogEntry> Load()
        {
            // The path is tied to the application's base directory, not the working directory. A
            // missing file raises FileNotFoundException rather than giving an empty catalog.
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalog.json");
            if (!File.Exists(path)) throw new FileNotFoundException("Каталог нарушений не найден.", path);
            using (var stream = File.OpenRead(path))
            {
                var rows = (List<CatalogEntry>)new DataContractJsonSerializer(typeof(List<CatalogEntry>)).ReadObject(stream);
                if (rows == null) throw new InvalidDataException("Повреждён каталог нарушений.");
                var ids = new HashSet<Guid>();
                foreach (var row in rows)
                {
                    Guid parsedId;
                    // Ids are compared as parsed Guid values, so two spellings of one GUID (upper
                    // and lower case) count as duplicates. A null row, a non-GUID or all-zero id,
                    // or blank Text rejects the whole file.
                    if (row == null || !Guid.TryParse(row.Id, out parsedId) || parsedId == Guid.Empty ||
                        !ids.Add(parsedId) || string.IsNullOrWhiteSpace(row.Text))
                        throw new InvalidDataException("Каталог содержит повреждённую или повторяющуюся запись.");
                }
                // Factory rows are validated before overrides are merged; override rows get their
                // own checks in CatalogOverlay.Read.
                return CatalogOverlay.Apply(rows);
            }
        }
    }

    // Выгрузка каталога в книгу Excel и загрузка исправленной книги.
    static class CatalogActions
    {
        /// <summary>
        /// Last exported path, kept for this process only. Import opens its dialog on that file if
        /// it still exists.
        /// </summary>
        static string lastWorkbook;

        // Выгрузка существующего статического каталога в книгу Excel.
        internal static void Export(UiContext ui)
        {
            try
            {
                if (!Saving.Save(ui, false)) return;
                var dialog = new Microsoft.Win32.SaveFileDialog { Title = "Сохранить каталог для редактирования", Filter = "Книга Excel (*.xlsx)|*.xlsx", DefaultExt = ".xlsx", AddExtension = true, OverwritePrompt = true, FileName = "Каталог нарушений " + DateTime.Now.ToString("yyyy-MM-dd") + ".xlsx" };
                if (dialog.ShowDialog(ui.Window) != true) return;
                // Reloaded after the dialog, so the export reflects the files on disk, overrides
                // included.
                ui.Catalog = Catalog.Load();
                var entries = CatalogEffective.All(ui.Catalog, ui.State.OwnTemplates);
                CatalogWorkbook.Export(entries, dialog.FileName);
                lastWorkbook = dialog.FileName;
                ui.Find<System.Windows.Controls.TextBlock>("BottomStatus").Text = "Каталог сохранён: " + entries.Count + " записей. " + dialog.FileName;
            }
            catch (Exception exc) { ErrorLog.Write(exc, "Выгрузка каталога"); System.Windows.MessageBox.Show(ui.Window, exc.Message, "Не удалось выгрузить каталог", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error); }
        }

        // Выбор книги с изменениями статического каталога.
        internal static void Import(UiContext ui)
        {
            try
            {
                var dialog = new Microsoft.Win32.OpenFileDialog { Title = "Выбрать исправленный каталог", Filter = "Книга Excel (*.xlsx)|*.xlsx" };
                if (!string.IsNullOrEmpty(lastWorkbook) && File.Exists(lastWorkbook)) { dialog.InitialDirectory = Path.GetDirectoryName(lastWorkbook); dialog.FileName = Path.GetFileName(lastWorkbook); }
                // Here the file is chosen before Saving.Save runs. Cancelling either step ends the
                // action with nothing changed.
                if (dialog.ShowDialog(ui.Window) != true || !Saving.Save(ui, false)) return;
                ui.Catalog = Catalog.Load();
                var plan = CatalogImport.Preview(CatalogEffective.All(ui.Catalog, ui.State.OwnTemplates), dialog.FileName);
                CatalogPreview.Show(ui, plan);
            }
            catch (Exception exc) { ErrorLog.Write(exc, "Загрузка каталога"); System.Windows.MessageBox.Show(ui.Window, exc.Message, "Каталог не изменён", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error); }
        }
    }
}
