/*
 * Builds one act's tree leaf: a three-line header with the period and number, then the title or
 * kind, then the subject, plus a tooltip and the act's context menu. The Act goes into Tag so
 * selection handlers can recover it.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ProductionControl.Domain;

namespace ProductionControl.Local
{
    static class InspectionTreeLeaf
    {
        internal static TreeViewItem Create(UiContext ui, Act act)
        {
            // Blank object names are dropped before counting. With three named objects A, B and C,
            // the subject is "A · ещё 2"; with none, it falls back to Division and then to Title.
            var objects = act.InspectionObjects == null ? new string[0] : act.InspectionObjects.Where(o => !string.IsNullOrWhiteSpace(o.Name)).Select(o => o.Name).ToArray();
            string subject = objects.Length > 0 ? objects[0] + (objects.Length > 1 ? " · ещё " + (objects.Length - 1) : "") :
                !string.IsNullOrWhiteSpace(act.Division) ? act.Division : act.Title;
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock
            {
                Text = InspectionCaption.Period(act) + (string.IsNullOrWhiteSpace(act.Number) ? "" : " · № " + act.Number),
                FontWeight = FontWeights.SemiBold, FontSize = 13, TextWrapping = TextWrapping.Wrap
            });
            // A blank title, or one equal to the fixed placeholder title, is replaced by the
            // inspection kind's display text.
            panel.Children.Add(new TextBlock
            {
                Text = string.IsNullOrWhiteSpace(act.Title) || act.Title == "Новая проверка" ? InspectionKind.Display(act) : act.Title,
                FontSize = 12, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 3, 0, 0)
            });
            panel.Children.Add(new TextBlock { Text = subject, FontSize = 12, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 3, 0, 0) });
            // IsSelected follows ui.Current, so after a rebuild the open act's leaf is selected
            // again. InspectionList raises Loading around this so the resulting selection event
            // does not reopen it.
            return new TreeViewItem
            {
                Header = panel,
                Tag = act,
                IsSelected = act == ui.Current,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                ToolTip = InspectionCaption.Period(act) + "\n" + string.Join("; ", objects) + "\n" + act.InspectionDirections,
                ContextMenu = StructureActActions.Menu(ui, act)
            };
        }
    }
}
