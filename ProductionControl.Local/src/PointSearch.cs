/*
 * Jumps to a point in the current act from the search box. A number, optionally prefixed by № or
 * #, selects that point in numbered order. Any other text finds the next row after the current one
 * whose description or norm contains it, ignoring case, and wraps around to the start.
 */
using System;
using System.Linq;
using System.Windows.Controls;

namespace ProductionControl.Local
{
    public static class PointSearch
    {
        public static void Find(UiContext ui)
        {
            string query = ui.Find<TextBox>("ActSearch").Text.Trim();
            if (query.Length == 0) return;
            var rows = RowOrder.Numbered(ui.Current);
            int number;
            // "№12" becomes 12 and focuses rows[11]. Numbers outside 1..Count, such as 0, fall
            // through to the text search.
            if (int.TryParse(query.TrimStart('№', '#'), out number)
                && number >= 1 && number <= rows.Count)
            {
                RowFocus.Focus(ui, rows[number - 1]);
                return;
            }

            // With no current row, IndexOf gives -1, so start is 0 and the scan runs from the
            // first row.
            int start = ui.Current.Rows.IndexOf(ui.CurrentRow) + 1;
            var ordered = ui.Current.Rows.Skip(start).Concat(ui.Current.Rows.Take(start));
            var row = ordered.FirstOrDefault(item => ((item.Description ?? "") + " " + item.Norm)
                .IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0);
            if (row != null) RowFocus.Focus(ui, row);
            else ui.Find<TextBlock>("BottomStatus").Text = "В этом акте не найдено: " + query;
        }
    }
}
