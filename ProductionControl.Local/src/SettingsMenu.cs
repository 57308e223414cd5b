/*
 * Builds and opens the program-wide settings context menu under the AppSettings button. The menu
 * is rebuilt on every call, so enabled and checked states match the state at the moment it opens.
 * Most items only forward to another class, while the Enter items change the state directly.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace ProductionControl.Local {
    internal static class SettingsMenu {
        internal static void Open(UiContext ui) {
            var menu = new ContextMenu();

            // This disabled item serves as a caption.
            var title = new MenuItem { Header = "Общие настройки программы", IsEnabled = false };
            menu.Items.Add(title);

            // InputGestureText only displays the shortcut; it does not bind the key. The numbering
            // dialog opens for the current calendar year.
            var numbering = new MenuItem { Header = "Нумерация актов…", InputGestureText = "Ctrl+Shift+N" };
            numbering.Click += (sender, args) => NumberingSettings.Open(ui, DateTime.Today.Year);
            menu.Items.Add(numbering);

            // The restore item is enabled only when at least one deleted act is kept.
            var restore = new MenuItem {
                Header = "Восстановить последний удалённый акт",
                InputGestureText = "Ctrl+Shift+R",
                IsEnabled = ui.State.DeletedActs != null && ui.State.DeletedActs.Count > 0
            };
            restore.Click += (sender, args) => ActDeletion.Restore(ui);
            menu.Items.Add(restore);

            var backup = new MenuItem {
                Header = "Резервная копия всей базы…",
                ToolTip = "Все акты, свои формулировки, фотографии и сохранённые выпуски одним ZIP-файлом."
            };
            backup.Click += (sender, args) => BackupAction.Create(ui);
            menu.Items.Add(backup);

            menu.Items.Add(new Separator());

            var export = new MenuItem {
                Header = "Каталог нарушений → Excel",
                InputGestureText = "Ctrl+Shift+E",
                ToolTip = "Весь каталог и свои формулировки для редактирования."
            };
            export.Click += (sender, args) => CatalogActions.Export(ui);
            menu.Items.Add(export);

            var import = new MenuItem {
                Header = "Загрузить изменения каталога из Excel",
                InputGestureText = "Ctrl+Shift+I",
                ToolTip = "Проверка и просмотр изменений перед применением."
            };
            import.Click += (sender, args) => CatalogActions.Import(ui);
            menu.Items.Add(import);

            menu.Items.Add(new Separator());

            var textInput = new MenuItem { Header = "Ввод текста" };
            // The two checkable items work as a pair derived from EnterCreatesPoint: Enter breaks
            // the line when it is false and creates a point when it is true. Each click sets the
            // flag outright rather than toggling it, and marks the change so it is saved. The
            // checks are recomputed the next time the menu is built.
            var enterBreaksLine = new MenuItem {
                Header = "Enter — перенос строки",
                IsCheckable = true,
                IsChecked = !ui.State.EnterCreatesPoint,
                ToolTip = "Ctrl+Enter добавляет новый пункт."
            };
            enterBreaksLine.Click += (sender, args) => {
                ui.State.EnterCreatesPoint = false;
                UiChanges.Mark(ui);
            };
            var enterCreatesPoint = new MenuItem {
                Header = "Enter — новый пункт",
                IsCheckable = true,
                IsChecked = ui.State.EnterCreatesPoint,
                ToolTip = "Shift+Enter переносит строку внутри текста."
            };
            enterCreatesPoint.Click += (sender, args) => {
                ui.State.EnterCreatesPoint = true;
                UiChanges.Mark(ui);
            };
            textInput.Items.Add(enterBreaksLine);
            textInput.Items.Add(enterCreatesPoint);
            menu.Items.Add(textInput);

            var photoFolder = new MenuItem {
                Header = "Открыть хранилище фотографий",
                ToolTip = "Копии фото хранятся в Data/photos по папкам проверок"
            };
            photoFolder.Click += (sender, args) => PhotoStorageFolder.Open(ui);
            menu.Items.Add(new Separator());
            menu.Items.Add(photoFolder);

            var reset = new MenuItem { Header = "Очистить все проверки…", Foreground = Brushes.Firebrick };
            reset.Click += (sender, args) => CheckReset.Confirm(ui);
            menu.Items.Add(reset);

            // The placement target is set before IsOpen so the menu appears at the settings
            // button.
            menu.PlacementTarget = ui.Find<Button>("AppSettings");
            menu.IsOpen = true;
        }
    }
}
