/*
 * Deletes an act into ActTrash and restores the last deleted one, driving the window afterwards.
 * Both operations first save pending edits through Saving.Save and stop if that fails. Any
 * exception from the trash or from reopening is shown in a message box instead of propagating.
 */
using System;
using System.Linq;
using System.Windows;
namespace ProductionControl.Local
{
    internal static class ActDeletion
    {
        internal static void Delete(UiContext ui, Act act)
        {
            // Nothing happens for a null act or when saving the current state fails. Deletion
            // therefore never runs over unsaved edits.
            if (act == null || !Saving.Save(ui, false)) return;
            // Number is appended only when it is not blank. For example, Title "Акт" and Number
            // "12" give "Акт · № 12".
            string title = act.Title + (string.IsNullOrWhiteSpace(act.Number) ? "" : " · № " + act.Number);
            // The dialog defaults to No, so only an explicit Yes continues.
            if (MessageBox.Show(ui.Window,
                "Удалить акт «" + title + "» из списка проверок?\n\nЕго можно восстановить через «Настройки и база». Фотографии и готовые файлы Word сохранятся.",
                "Удаление акта", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes) return;
            try
            {
                ActTrash.Delete(ui.State, act);
                // If the open act was deleted, the view switches to the first remaining act, or is
                // cleared when the list is empty. Any other open act stays in place.
                if (ReferenceEquals(ui.Current, act))
                {
                    Act next = ui.State.Acts.FirstOrDefault();
                    if (next == null) EmptyActView.Clear(ui);
                    else Documents.Open(ui, next);
                }
                Navigation.Refresh(ui);
                ui.Find<System.Windows.Controls.TextBlock>("BottomStatus").Text = "Акт удалён. Восстановление — в «Настройки и база».";
            }
            catch (Exception ex) { MessageBox.Show(ui.Window, ex.Message, "Не удалось удалить акт"); }
        }

        internal static void Restore(UiContext ui)
        {
            if (!Saving.Save(ui, false)) return;
            try
            {
                // RestoreLast may return null. In that case nothing is reopened and the status
                // line is left unchanged.
                Act restored = ActTrash.RestoreLast(ui.State);
                if (restored != null)
                {
                    // The search text is cleared before the restored act is opened.
                    ui.Find<System.Windows.Controls.TextBox>("InspectionSearch").Clear();
                    Documents.Open(ui, restored);
                    ui.Find<System.Windows.Controls.TextBlock>("BottomStatus").Text = "Акт восстановлен с прежним номером.";
                }
            }
            catch (Exception ex) { MessageBox.Show(ui.Window, ex.Message, "Не удалось восстановить акт"); }
        }
    }
}
