/*
 * Builds a row's context menu with insert, move up and move down. Moves are enabled only when the
 * neighbour in that direction has the same ObjectId. Move swaps the two rows and their headings'
 * anchors, then refocuses the moved row.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using T = System.Threading.Tasks;
using R = System.Windows.Resources;

namespace ProductionControl.Local
{
    public static class RowMenu
    {
        public static void Open(RowView view)
        {
            ContextMenu menu = new ContextMenu();
            MenuItem insert = new MenuItem { Header = "＋ Вставить строку после этой" };
            insert.Click += delegate { RowAddition.AddAfter(view.Ui, view.Row); };
            menu.Items.Add(insert);
            var rows = view.Ui.Current.Rows;
            int index = rows.IndexOf(view.Row);
            // For the first row, index > 0 is false, so rows[index - 1] is never read.
            MenuItem up = new MenuItem { Header = "↑ Выше внутри объекта", IsEnabled = index > 0 && rows[index - 1].ObjectId == view.Row.ObjectId };
            up.Click += delegate { Move(view, -1); };
            menu.Items.Add(up);
            MenuItem down = new MenuItem { Header = "↓ Ниже внутри объекта", IsEnabled = index + 1 < rows.Count && rows[index + 1].ObjectId == view.Row.ObjectId };
            down.Click += delegate { Move(view, 1); };
            menu.Items.Add(down);
            menu.PlacementTarget = view.Number;
            menu.IsOpen = true;
        }

        private static void Move(RowView view, int step)
        {
            var rows = view.Ui.Current.Rows;
            // The menu passes step -1 or +1; a target outside the list is ignored.
            int old = rows.IndexOf(view.Row), target = old + step;
            if (target < 0 || target >= rows.Count) return;
            // The two rows swap their headings' anchors, so each heading keeps its place and the
            // row that moves up stays in its object.
            var atOld = ObjectHeadings.At(view.Ui.Current, rows[old].Id);
            var atTarget = ObjectHeadings.At(view.Ui.Current, rows[target].Id);
            // Example: heading H is anchored to row A at 3, and row B at 4 has none. After the
            // swap, H is anchored to B, which now sits at 3, so H stays above position 3.
            foreach (var heading in atOld) heading.BeforeRowId = rows[target].Id;
            foreach (var heading in atTarget) heading.BeforeRowId = rows[old].Id;
            rows.Move(old, target);
            UiChanges.Mark(view.Ui);
            RowFocus.Focus(view.Ui, view.Row);
        }
    }
}
