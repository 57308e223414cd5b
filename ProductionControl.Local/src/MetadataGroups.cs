/*
 * Manages the commission list and the people of the selected commission. Select is where the name
 * box and the people list are pointed at GroupList's selected commission; it runs on selection
 * changes, at bind time and after each MetadataActions call that does not return early. Adding a
 * person creates and selects a default commission when none is selected, then queues focus on the
 * new person's name editor. Remove buttons inside the people list are handled by one routed Click
 * handler on the list.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ProductionControl.Domain;

namespace ProductionControl.Local
{
    static class MetadataGroups
    {
        internal static void Bind(MetadataContext context)
        {
            var groups = context.Find<ListBox>("GroupList");
            groups.SelectionChanged += delegate { Select(context); };
            context.Find<Button>("AddCommissionPerson").Click += delegate
            {
                var group = groups.SelectedItem as Commission;
                if (group == null)
                {
                    group = new Commission { Name = "Проверяющие", Members = "" };
                    context.Act.Commissions.Add(group);
                    InspectionDetailsMigration.Apply(context.Act);
                    groups.SelectedItem = group;
                }
                var person = new ActSignatory();
                group.People.Add(person);
                MetadataSave.Changed(context);
                MetadataFocus.Item(context.Find<ItemsControl>("CommissionPeopleList"), person, "SignerNameEditor");
            };
            context.Find<ItemsControl>("CommissionPeopleList").AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((sender, args) =>
            {
                // Source is used as a fallback when the click originated inside the button's
                // content. Only buttons named RemoveSigner act; the person to remove comes from
                // the button's DataContext, and the event is marked handled.
                var button = args.OriginalSource as Button ?? args.Source as Button;
                var group = groups.SelectedItem as Commission;
                if (button != null && button.Name == "RemoveSigner" && group != null)
                {
                    group.People.Remove(button.DataContext as ActSignatory);
                    MetadataSave.Changed(context);
                    args.Handled = true;
                }
            }));
            // When the index is already -1, setting it raises no SelectionChanged, so Select is
            // also called directly.
            groups.SelectedIndex = context.Act.Commissions.Count == 0 ? -1 : 0;
            Select(context);
        }

        internal static void Select(MetadataContext context)
        {
            InspectionDetailsMigration.Apply(context.Act);
            var selected = context.Find<ListBox>("GroupList").SelectedItem as Commission;
            context.Find<TextBox>("GroupName").DataContext = selected;
            context.Find<TextBox>("GroupName").IsEnabled = selected != null;
            // With no commission selected, the name box is disabled and the people list is
            // emptied.
            context.Find<ItemsControl>("CommissionPeopleList").ItemsSource = selected == null ? null : selected.People;
        }
    }
}
