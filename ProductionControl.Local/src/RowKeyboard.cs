/*
 * Enter inserts a point after the row when Ctrl is held, or when EnterCreatesPoint is on and Shift
 * is not held. Alt+Enter and already handled keys are ignored.
 */
using System.Windows.Input;

namespace ProductionControl.Local
{
    public static class RowKeyboard
    {
        public static void Handle(RowView view, KeyEventArgs args)
        {
            if (args.Handled || args.Key != Key.Return || Keyboard.Modifiers.HasFlag(ModifierKeys.Alt))
                return;

            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control)
                || (view.Ui.State.EnterCreatesPoint && !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)))
            {
                args.Handled = true;
                RowAddition.AddAfter(view.Ui, view.Row);
            }
        }
    }
}
