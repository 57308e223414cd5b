/*
 * Wires the act-number buttons. One opens the numbering settings for the act's year, and the other
 * assigns a number, marks the change and saves.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProductionControl.Local
{
    internal static class MetadataNumbering
    {
        internal static void Bind(MetadataContext context)
        {
            Refresh(context);
            context.Find<Button>("ConfigureActNumber").Click+=delegate{NumberingSettings.Open(context.Ui,ActNumberFormat.Year(context.Act));};
            context.Find<Button>("AssignActNumber").Click+=delegate
            {
                // A number is assigned only while the act has none, so repeated clicks never
                // renumber an act.
                if(string.IsNullOrWhiteSpace(context.Act.Number))
                {
                    ActNumbering.Assign(context.Ui.State,context.Act);
                    UiChanges.Mark(context.Ui);
                    Saving.Save(context.Ui,false);
                }
            };
        }
        internal static void Refresh(MetadataContext context)
        {
            // The assign button is shown only while the number is blank and is collapsed once a
            // number exists.
            context.Find<Button>("AssignActNumber").Visibility=string.IsNullOrWhiteSpace(context.Act.Number)?Visibility.Visible:Visibility.Collapsed;
        }
    }

}
