using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace ProductionControl.Local
{
    /// <summary>
    /// The Tools menu's Excel exchange of the open act's violations.
    /// </summary>
    internal static class ExcelActions
    {
        internal static void Export(UiContext ui)
        {
            ExportPanel.Show(ui, false);
        }

        /// <summary>
        /// The draft is saved only after a file is chosen, and again after the rows are applied.
        /// </summary>
        internal static void Import(UiContext ui)
        {
            try
            {
                var dialog = new Microsoft.Win32.OpenFileDialog { Title = "Выбрать исправленную таблицу нарушений", Filter = "Книга Excel (*.xlsx)|*.xlsx", InitialDirectory = ExportFolder.DirectoryPath() };
                if (dialog.ShowDialog(ui.Window) != true || !Saving.Save(ui, false)) return;
                int count = ExcelExchange.Import(ui.Current, dialog.FileName);
                UiChanges.Mark(ui);
                // A failed save has already reported itself in BottomStatus.
                if (!Saving.Save(ui, false)) return;
                ui.Find<TextBlock>("BottomStatus").Text = "Акт обновлён из Excel: " + CountText.Points(count) + ". " + Path.GetFileName(dialog.FileName);
            }
            catch (Exception exc) { ErrorLog.Write(exc, "Загрузка нарушений из Excel"); MessageBox.Show(ui.Window, exc.Message, "Акт не изменён", MessageBoxButton.OK, MessageBoxImage.Error); }
        }
    }
}
