/*
 * Defers building a row's full RowView. A light placeholder with a minimum height of 80 pixels
 * creates the view at Background priority the first time it loads.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ProductionControl.Local {
    internal sealed class RowPresenter : ContentControl {
        internal RowPresenter(UiContext ui, ActRow row) {
            Act act = ui.Current;
            bool pending = false;
            MinHeight = 80d;
            Loaded += (sender, args) => {
                if (Content != null || pending) {
                    return;
                }
                // The pending flag stops a second build from being queued while one waits. The
                // deferred build is dropped if the presenter has unloaded, another act has become
                // current, or the row has left the act.
                pending = true;
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
                    pending = false;
                    if (IsLoaded && ReferenceEquals(ui.Current, act) && act.Rows.Contains(row)) {
                        Content = new RowView(ui, row);
                    }
                }));
            };
        }
    }
}
