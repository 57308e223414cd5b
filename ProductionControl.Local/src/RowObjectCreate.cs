/*
 * Builds an inline form in the row's ObjectCreateHost for adding a new unit or object. The form
 * has a name box, a parent branch picker, and Add and Cancel buttons. Commit reuses a unit with
 * the same name under the same parent, or creates one, then includes it in the act and assigns the
 * row to it. It then refreshes navigation and the header, saves and closes the form. A failure is
 * logged and shown in the form's status line, and the form stays open.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProductionControl.Local
{
    internal static class RowObjectCreate
    {
        internal static void Show(RowView view, string entered)
        {
            ContentControl host = (ContentControl)view.Surface.FindName("ObjectCreateHost");
            // Each Show replaces the host's content, so only one form is open per row.
            StackPanel panel = new StackPanel { Margin = new Thickness(0, 8, 0, 8) };
            panel.Children.Add(new TextBlock { Text = "Новое подразделение или объект", FontSize = 14 });
            TextBox name = new TextBox
            {
                Text = entered ?? "",
                Margin = new Thickness(0, 4, 0, 6)
            };
            System.Windows.Automation.AutomationProperties.SetName(name, "Название объекта пункта");
            panel.Children.Add(name);
            panel.Children.Add(new TextBlock { Text = "Внутри какой ветви", FontSize = 13 });
            var parents = StructurePaths.List(view.Ui.State);
            // The row's current object, if any, decides which branch is preselected.
            var current = view.Ui.Current.InspectionObjects.FirstOrDefault(item => item.Id == view.Row.ObjectId);
            ComboBox parent = new ComboBox
            {
                ItemsSource = parents,
                MaxDropDownHeight = 280,
                Margin = new Thickness(0, 4, 0, 6)
            };
            // Preselects the branch whose id equals the current object's SourceUnitId, otherwise
            // the first entry. parents[0] throws if the list is empty.
            parent.SelectedItem = parents.FirstOrDefault(value => current != null && value.Id == current.SourceUnitId) ?? parents[0];
            panel.Children.Add(parent);
            TextBlock status = new TextBlock { FontSize = 13, TextWrapping = TextWrapping.Wrap };
            panel.Children.Add(status);
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal };
            Button save = new Button
            {
                Content = "Добавить",
                FontSize = 14,
                Padding = new Thickness(10, 5, 10, 5)
            };
            Button cancel = new Button
            {
                Content = "Отмена",
                FontSize = 14,
                Padding = new Thickness(10, 5, 10, 5),
                Margin = new Thickness(7, 0, 0, 0)
            };
            save.Click += delegate { Commit(view, name, parent, status); };
            // Enter in the name box commits like the button, and is marked handled so routed
            // handlers further up do not also act on it.
            name.KeyDown += delegate(object sender, KeyEventArgs args)
            {
                if (args.Key == Key.Return)
                {
                    Commit(view, name, parent, status);
                    args.Handled = true;
                }
            };
            cancel.Click += delegate
            {
                host.Content = null;
                host.Visibility = Visibility.Collapsed;
            };
            buttons.Children.Add(save);
            buttons.Children.Add(cancel);
            panel.Children.Add(buttons);
            host.Content = panel;
            host.Visibility = Visibility.Visible;
            // Focus is deferred to ContextIdle so the freshly built form is laid out before it
            // takes focus.
            name.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Action(delegate
            {
                name.Focus(); name.SelectAll();
            }));
        }

        private static void Commit(RowView view, TextBox name, ComboBox parent, TextBlock status)
        {
            // An empty or whitespace-only name only sets the status text.
            if (string.IsNullOrWhiteSpace(name.Text))
            {
                status.Text = "Введите название объекта.";
                return;
            }
            try
            {
                var selection = parent.SelectedItem as StructureOption;
                string parentId = selection == null ? null : selection.Id;
                // Names are compared trimmed and case-insensitively under the current culture,
                // among units with the same ParentId. Entering " Store " where "store" exists
                // under that parent reuses it. A null parentId matches units whose ParentId is
                // null.
                var existing = view.Ui.State.Units.FirstOrDefault(value =>
                    value.ParentId == parentId && string.Equals(value.Name, name.Text.Trim(), StringComparison.CurrentCultureIgnoreCase));
                OrgUnit unit = existing ?? StructureService.Add(view.Ui.State, name.Text, parentId);
                InspectionObject obj = InspectionScope.Include(view.Ui.State, view.Ui.Current, unit);
                ObjectHeadings.Assign(view.Ui.Current, view.Row, obj.Id);
                UiChanges.Mark(view.Ui);
                view.Ui.NavFingerprint = null;
                Navigation.Refresh(view.Ui);
                SheetHeader.Update(view.Ui);
                Saving.Save(view.Ui, false);
                ContentControl host = (ContentControl)view.Surface.FindName("ObjectCreateHost");
                host.Content = null;
                host.Visibility = Visibility.Collapsed;
                view.Editor.Focus();
            }
            catch (Exception error)
            {
                ErrorLog.Write(error, "Создание объекта пункта");
                status.Text = error.Message;
            }
        }
    }
}
