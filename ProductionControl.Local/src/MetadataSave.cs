/*
 * Records an edit from the metadata panel: it runs both syncs, marks the window changed and shows
 * the autosave status, but only while the panel's act is still the window's current act.
 */
using System.Windows.Controls;

namespace ProductionControl.Local
{
    internal static class MetadataSave
    {

        internal static void Changed(MetadataContext context)
        {
            if(ReferenceEquals(context.Act,context.Ui.Current))
            {
                MetadataSync.Apply(context.Act);LogicSync.Apply(context.Act);UiChanges.Mark(context.Ui);
                context.Find<TextBlock>("MetadataStatus").Text="Сохраняется автоматически";
            }
        }
    }

}
