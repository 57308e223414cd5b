/*
 * Connects a RowView's events to the row actions: focus, text edits, the row buttons, the number
 * menu and editor keys.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ProductionControl.Local {
    public static class RowWiring {
        public static void Attach(RowView view) {
            // Focusing anything inside the row makes it the current row and clears the active
            // object heading.
            view.GotKeyboardFocus += (sender, args) => {
                view.Ui.CurrentRow = view.Row;
                view.Ui.ActiveObjectHeading = null;
            };
            // TextChanged bubbles up from every text box on the surface, so only Editor and Norm
            // are acted on. The change is marked only while the user has focus inside a loaded
            // row, so text set in code refreshes the look without marking an edit.
            view.Surface.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler((sender, args) => {
                if (args.OriginalSource == view.Editor || args.OriginalSource == view.Norm) {
                    RowAppearance.Update(view);
                    if (view.IsLoaded && view.IsKeyboardFocusWithin) {
                        UiChanges.Mark(view.Ui);
                    }
                }
            }));
            ((Button)view.Surface.FindName("Delete")).Click += (sender, args) => RowDelete.Delete(view.Ui, view.Row);
            ((Button)view.Surface.FindName("SaveToCatalog")).Click += (sender, args) => TemplateAction.Click(view);
            ((Button)view.Surface.FindName("CancelCatalogEdit")).Click += (sender, args) => RowEditMode.Cancel(view);
            view.ChooseButton.Click += (sender, args) => InlineCatalog.OpenTree(view.Ui, view);
            view.Number.Click += (sender, args) => RowMenu.Open(view);
            view.Editor.PreviewKeyDown += (sender, args) => RowKeyboard.Handle(view, args);
            view.Loaded += (sender, args) => RowAppearance.Update(view);
        }
    }
}
