/*
 * Turns virtualization on for the rows list once the act has more than 100 rows: 100 rows stay
 * unvirtualized, while 101 switch it on.
 */
using System.Windows.Controls;

namespace ProductionControl.Local {
    internal static class RowViewport {
        internal static void Update(UiContext ui) {
            if (ui.Current == null) {
                return;
            }
            var list = ui.Find<ListBox>("RowsList");
            if (list == null) {
                return;
            }
            bool virtualize = ui.Current.Rows.Count > 100;
            if (VirtualizingPanel.GetIsVirtualizing(list) != virtualize) {
                // CanContentScroll follows the same flag because WPF virtualizes only with
                // item-based scrolling. Both setters run only when the value changes.
                VirtualizingPanel.SetIsVirtualizing(list, virtualize);
            }
            if (ScrollViewer.GetCanContentScroll(list) != virtualize) {
                ScrollViewer.SetCanContentScroll(list, virtualize);
            }
        }
    }
}
