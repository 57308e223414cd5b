/*
 * Carries out the commission buttons of the act metadata editor, chosen by the action string that
 * MetadataBindings passes in. Each case edits the act's Commissions list or the shared
 * CommissionPresets in ui state, working from the commission selected in GroupList. After any case
 * that does not return early, the group editor is re-synced through MetadataGroups.Select and the
 * change is reported through MetadataSave.Changed; early returns on missing input skip both steps.
 * An action string that matches no case only triggers the re-sync and the change notice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ProductionControl.Domain;

namespace ProductionControl.Local
{
    static class MetadataActions
    {
        internal static void Execute(MetadataContext context, string action)
        {
            var listBox = context.Find<ListBox>("GroupList");
            var presetList = context.Find<ComboBox>("PresetList");
            var selected = listBox.SelectedItem as Commission;
            switch (action)
            {
                case "AddGroup":
                    selected = new Commission { Name = "Новый состав", Members = "" };
                    context.Act.Commissions.Add(selected);
                    listBox.SelectedItem = selected;
                    break;
                case "RemoveGroup":
                    // With nothing selected, removal returns before any change notice.
                    if (selected == null) return;
                    context.Act.Commissions.Remove(selected);
                    // After a removal the selection moves to the first remaining commission, or to
                    // none.
                    listBox.SelectedIndex = context.Act.Commissions.Count == 0 ? -1 : 0;
                    break;
                case "AddInspector":
                    {
                        // Blank input is ignored. The typed text may name several people, which
                        // PeopleText.Parse splits. If no commission is selected, one is created
                        // and selected first so the people have somewhere to go.
                        string typed = (context.Find<ComboBox>("InspectorHistory").Text ?? "").Trim();
                        if (typed.Length == 0) return;
                        if (selected == null)
                        {
                            selected = new Commission { Name = "Состав проверки", Members = "" };
                            context.Act.Commissions.Add(selected);
                            listBox.SelectedItem = selected;
                        }
                        InspectionDetailsMigration.Apply(context.Act);
                        foreach (var signer in PeopleText.Parse(typed)) selected.People.Add(signer);
                        break;
                    }
                case "ApplyPreset":
                    {
                        var preset = presetList.SelectedItem as CommissionPreset;
                        if (preset == null) return;
                        // A preset always becomes a new commission appended to the act; the
                        // selected commission is left as it is.
                        selected = new Commission { Name = preset.Name, Members = preset.Members, People = PeopleCopy.From(preset.People) };
                        context.Act.Commissions.Add(selected);
                        listBox.SelectedItem = selected;
                        break;
                    }
                case "SavePreset":
                    // The act is synced before validation reads the selected commission. A
                    // commission without a name or members gets a status message, and no preset is
                    // written.
                    MetadataSync.Apply(context.Act);
                    if (selected == null || string.IsNullOrWhiteSpace(selected.Name) || string.IsNullOrWhiteSpace(selected.Members))
                    {
                        context.Find<TextBlock>("MetadataStatus").Text = "Укажите название и участников состава";
                        return;
                    }
                    // Presets are matched by the trimmed commission name, ignoring case. A
                    // commission named " Team " therefore updates an existing preset "team"
                    // instead of adding a second one.
                    var existing = context.Ui.State.CommissionPresets.FirstOrDefault(item => string.Equals(item.Name, selected.Name.Trim(), StringComparison.OrdinalIgnoreCase));
                    if (existing == null)
                    {
                        existing = new CommissionPreset { Name = selected.Name.Trim() };
                        context.Ui.State.CommissionPresets.Add(existing);
                    }
                    existing.Members = selected.Members;
                    existing.People = PeopleCopy.From(selected.People);
                    // The preset list is redrawn so an added or updated preset appears before it
                    // is selected.
                    presetList.Items.Refresh();
                    presetList.SelectedItem = existing;
                    MetadataHistory.Refresh(context);
                    break;
                case "DeletePreset":
                    var oldPreset = presetList.SelectedItem as CommissionPreset;
                    if (oldPreset == null) return;
                    context.Ui.State.CommissionPresets.Remove(oldPreset);
                    presetList.Items.Refresh();
                    // After a deletion no preset stays selected.
                    presetList.SelectedIndex = -1;
                    break;
            }
            MetadataGroups.Select(context);
            MetadataSave.Changed(context);
        }
    }
}
