/*
 * Reapplies the act's row order, then refreshes the viewport, the object headings, the point count
 * and the number label of each row view. Views whose row has left the act are skipped. Numbered
 * rows show "N." and rows outside the numbered list show "+".
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ProductionControl.Local
{
    public static class RowNumbers
    {
        public static void Update(UiContext ui)
        {
            if (ui.Current == null) return;
            RowOrder.Apply(ui.Current);
            var rows = RowOrder.Numbered(ui.Current);
            RowViewport.Update(ui);
            ObjectHeadingUi.Refresh(ui);
            ui.Find<TextBlock>("RowCount").Text = CountText.Points(rows.Count);
            foreach (var weak in ui.Views.Values.ToList())
                if (weak.Target is RowView view && ui.Current.Rows.Contains(view.Row))
                    view.Number.Content = rows.Contains(view.Row) ? (rows.IndexOf(view.Row) + 1) + "." : "+";
        }
    }
}
