/*
 * Makes a row current, scrolls the list to it and, once the UI is idle, puts the caret at the end
 * of its editor.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ProductionControl.Local
{
    public static class RowFocus
    {
        public static void Focus(UiContext ui, ActRow row)
        {
            ui.CurrentRow = row;
            ListBox list = ui.Find<ListBox>("RowsList");
            list.ScrollIntoView(row);
            // Deferring to ContextIdle gives the scrolled-in row time to get its view. The view is
            // skipped if its weak reference has died or the row has left the act meanwhile.
            ui.Window.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Action(delegate
            {
                System.WeakReference weak;
                if (ui.Views.TryGetValue(row.Id, out weak) && weak.Target is RowView view && ui.Current.Rows.Contains(row))
                {
                    view.Editor.Focus();
                    view.Editor.CaretIndex = view.Editor.Text.Length;
                }
            }));
        }
    }
}
