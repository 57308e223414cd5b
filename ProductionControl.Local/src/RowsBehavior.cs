/*
 * Row operations on the current act: adding a blank or catalog row, inserting a row after another,
 * refreshing a row view's visuals, converting rows to presenters for binding, and deleting a row
 * with undo. Adding and deleting adjust object headings' BeforeRowId anchors along with the rows.
 * Each change marks the act changed and focuses the affected row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ProductionControl.Local
{
    public static class RowAddition
    {
        public static void Add(UiContext ui, CatalogEntry entry)
        {
            // A null entry adds a blank row; otherwise the row copies the entry's text, norm, id,
            // category and critical flag.
            var row = Defaults.NewRow();
            // A new row inherits the object of the last row, or of the heading it goes under. In
            // an empty act with no heading it starts with a null object.
            row.ObjectId = ui.Current.Rows.Count == 0 ? null : ui.Current.Rows[ui.Current.Rows.Count - 1].ObjectId;
            if (entry != null)
            {
                row.Description = entry.Text;
                row.CatalogText = entry.Text;
                row.Norm = entry.Norm;
                row.CatalogId = entry.Id;
                row.Category = entry.Category;
                row.Critical = entry.Critical;
            }
            ObjectHeadings.Sync(ui.Current);
            // The active heading is used only while it is still in the act; otherwise the heading
            // of the current row's object is used.
            var heading = ui.ActiveObjectHeading;
            if (heading == null || !ui.Current.ObjectHeadings.Contains(heading))
                heading = ui.CurrentRow == null ? null : ui.Current.ObjectHeadings
                    .FirstOrDefault(item => item.ObjectId == ui.CurrentRow.ObjectId);
            int insertion = ui.Current.Rows.Count;
            if (heading != null)
            {
                row.ObjectId = heading.ObjectId;
                var objectRows = ui.Current.Rows.Where(item => item.ObjectId == heading.ObjectId).ToList();
                // Example: if object X has rows at 2 and 5, insertion is 6, directly after X's
                // last row even if other rows lie between.
                if (objectRows.Count > 0)
                    insertion = ui.Current.Rows.IndexOf(objectRows.Last()) + 1;
                else
                {
                    // A heading with no rows yet inserts at its anchor row, or at the end for a
                    // null anchor, and is re-anchored to the new row. FindIndex gives -1 for an
                    // unknown anchor, which the Math.Max below turns into 0.
                    insertion = heading.BeforeRowId == null
                        ? ui.Current.Rows.Count
                        : ui.Current.Rows.ToList().FindIndex(item => item.Id == heading.BeforeRowId);
                    heading.BeforeRowId = row.Id;
                }
            }
            else if (ui.CurrentRow == null || ui.CurrentRow == ui.Current.Rows.LastOrDefault())
            {
                // With no heading and the cursor absent or on the last row, the new row goes last,
                // and headings found by ObjectHeadings.At for a null row id are re-anchored to it.
                foreach (var common in ObjectHeadings.At(ui.Current, null)) common.BeforeRowId = row.Id;
            }
            ui.Current.Rows.Insert(System.Math.Max(0, insertion), row);
            UiChanges.Mark(ui);
            RowFocus.Focus(ui, row);
        }

        public static void AddAfter(UiContext ui, ActRow after)
        {
            var row = Defaults.NewRow();
            // If after is null or not in the act, IndexOf gives -1 and the row is appended. Its
            // object is then after's ObjectId, or null when after is null.
            int index = ui.Current.Rows.IndexOf(after);
            row.ObjectId = after == null ? null : after.ObjectId;
            // Appending at the end re-anchors the null-row headings to the new row, as Add does.
            if (index < 0 || index == ui.Current.Rows.Count - 1)
                foreach (var common in ObjectHeadings.At(ui.Current, null)) common.BeforeRowId = row.Id;
            ui.Current.Rows.Insert(index < 0 ? ui.Current.Rows.Count : index + 1, row);
            UiChanges.Mark(ui);
            RowFocus.Focus(ui, row);
        }
    }

    public static class RowAppearance
    {
        public static void Update(RowView view)
        {
            ((TextBlock)view.Surface.FindName("Placeholder")).Visibility = string.IsNullOrEmpty(view.Editor.Text) ? Visibility.Visible : Visibility.Collapsed;
            view.NormHost.Visibility = Visibility.Visible;
            ((TextBlock)view.Surface.FindName("PhotoDropHint")).Visibility = view.Row.Photos != null && view.Row.Photos.Count > 0
                ? Visibility.Collapsed : Visibility.Visible;
            view.Links.Visibility = Visibility.Visible;
            var rows = RowOrder.Numbered(view.Ui.Current);
            // The label rule matches RowNumbers: a 1-based position in numbered order, or "+" for
            // rows outside it.
            view.Number.Content = rows.Contains(view.Row) ? (rows.IndexOf(view.Row) + 1) + "." : "+";
            TemplateButton.Update(view);
            RowRisk.Update(view);
        }
    }

    /// <summary>
    /// A one-way binding converter that wraps each ActRow in a RowPresenter for Ui. Ui must be set
    /// before the first conversion, and non-row values become null.
    /// </summary>
    public class RowConverter : System.Windows.Data.IValueConverter
    {
        public UiContext Ui;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var row = value as ActRow;
            return row == null ? null : new RowPresenter(Ui, row);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public static class RowDelete
    {
        public static void Delete(UiContext ui, ActRow row)
        {
            Act act = ui.Current;
            if (act == null || row == null) return;
            // The index is kept so undo can reinsert at the same place, clamped to the current
            // count: index 7 with 5 rows left inserts at 5.
            int index = act.Rows.IndexOf(row);
            if (index < 0) return;
            // Anchored headings are captured before BeforeDelete moves them, so undo can point
            // them back at the restored row.
            var anchored = ObjectHeadings.At(act, row.Id);
            ObjectHeadings.BeforeDelete(act, row);
            act.Rows.Remove(row);
            UiChanges.Mark(ui);
            if (act.Rows.Count > 0)
                RowFocus.Focus(ui, act.Rows[System.Math.Min(index, act.Rows.Count - 1)]);

            UndoManager.Record(ui, delegate
            {
                act.Rows.Insert(System.Math.Min(index, act.Rows.Count), row);
                foreach (var heading in anchored) heading.BeforeRowId = row.Id;
            }, "Пункт удалён");
        }
    }
}
