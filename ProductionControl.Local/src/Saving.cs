/*
 * Writes the whole state when the current act has changes or the user asks for a save, then
 * refreshes the status texts, navigation and header.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ProductionControl.Local {
    public static class Saving {
        public static bool Save(UiContext ui, bool manual) {
            // Having no act, or a load in progress, counts as success with nothing saved; an
            // automatic save with no pending changes also returns true.
            if (ui.Current == null || ui.Loading) {
                return true;
            }
            try {
                if (!ui.Dirty && !manual) {
                    return true;
                }
                // Pending panel edits are synced into the act before writing. LastSaved is set
                // before Store.Save so it is stored as well. Dirty is cleared only after the write
                // succeeds, so a failed save leaves it set for the next attempt.
                MetadataPanel.Flush(ui);
                MetadataSync.Apply(ui.Current);
                LogicSync.Apply(ui.Current);
                LegacyBridge.Rows(ui.Current);
                int count = RowOrder.Numbered(ui.Current).Count;
                ui.Current.LastSaved = DateTime.Now.ToString("dd.MM HH:mm:ss");
                Store.Save(ui.State);
                ui.Dirty = false;
                ui.Find<TextBlock>("SaveStatus").Text = "Сохранено · " + ui.Current.LastSaved;
                ui.Find<TextBlock>("RowCount").Text = CountText.Points(count);
                Navigation.Refresh(ui);
                SheetHeader.Update(ui);
                if (manual) {
                    ui.Find<TextBlock>("BottomStatus").Text = "Черновик сохранён. Можно продолжать или сформировать Word.";
                }
                return true;
            } catch (Exception ex) {
                ErrorLog.Write(ex, "Сохранение черновиков");
                ui.Find<TextBlock>("SaveStatus").Text = "Не сохранено";
                ui.Find<TextBlock>("BottomStatus").Text = "Ошибка сохранения: " + ex.Message;
                if (manual) {
                    MessageBox.Show(ui.Window, ex.Message, "Не удалось сохранить", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                return false;
            }
        }
    }
}
