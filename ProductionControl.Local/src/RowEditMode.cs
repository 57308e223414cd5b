/*
 * Puts rows into edit mode by storing a snapshot of their description and norm, keyed by row. The
 * presence of an entry is the edit-mode flag. Start records the snapshot, Cancel restores it and
 * drops it, and Save drops it only when the catalog save succeeds.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.ComponentModel;

namespace ProductionControl.Local
{
    internal static class RowEditMode
    {
        /// <summary>
        /// A ConditionalWeakTable lets an entry disappear once its row is no longer referenced, so
        /// removed rows do not keep snapshots alive.
        /// </summary>
        internal static readonly ConditionalWeakTable<ActRow, RowEditSnapshot> States =
            new ConditionalWeakTable<ActRow, RowEditSnapshot>();

        internal static void Start(RowView view)
        {
            if (view.Ui.Current == null || !view.Ui.Current.Rows.Contains(view.Row)) return;
            RowEditSnapshot ignored;
            // A second Start keeps the first snapshot, so Cancel returns to the text from before
            // editing began.
            if (States.TryGetValue(view.Row, out ignored)) return;
            States.Add(view.Row, new RowEditSnapshot { Text = view.Row.Description, Norm = view.Row.Norm });
            SuggestionClosing.CloseAll(view.Ui, false);
            TemplateButton.Update(view);
            view.Editor.Focus();
        }

        internal static void Cancel(RowView view)
        {
            RowEditSnapshot state;
            if (!States.TryGetValue(view.Row, out state)) return;
            view.Row.Description = state.Text;
            view.Row.Norm = state.Norm;
            // The row fields were set directly, so both text boxes are refreshed from the restored
            // values.
            view.Editor.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            view.Norm.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            SuggestionClosing.CloseAll(view.Ui, false);
            States.Remove(view.Row);
            TemplateButton.Update(view);
            UiChanges.Mark(view.Ui);
            view.Editor.Focus();
        }

        internal static void Save(RowView view)
        {
            RowEditSnapshot state;
            if (!States.TryGetValue(view.Row, out state)) return;
            SuggestionClosing.CloseAll(view.Ui, false);
            // On a failed save the snapshot stays, leaving the row in edit mode for another Save
            // or a Cancel.
            if (CatalogRowEditing.Save(view.Ui, view.Row))
                States.Remove(view.Row);
            TemplateButton.Update(view);
        }
    }

    internal sealed class RowEditSnapshot
    {
        internal string Text;
        internal string Norm;
    }
}
