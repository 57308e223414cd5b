/*
 * Builds the inspection navigator tree. Acts that match the search box are sorted newest first by
 * InspectionCaption.SortDate and grouped into year nodes, then into month nodes whose leaves come
 * from InspectionTreeLeaf.Create. Refresh skips the rebuild when a fingerprint of the query and
 * the shown fields is unchanged; otherwise it keeps whichever year and month nodes the user had
 * expanded. During a rebuild ui.Loading is raised, so the selection changes caused by clearing and
 * refilling the tree do not reopen a document. Wire connects the search box to Refresh and tree
 * selection to Documents.Open, and also wires the unit-inclusion button and other navigation
 * controls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ProductionControl.Domain;

namespace ProductionControl.Local
{
    static class InspectionList
    {
        internal static void Refresh(UiContext ui)
        {
            var tree = ui.Find<TreeView>("InspectionTree");
            string query = ui.Find<TextBox>("InspectionSearch").Text.Trim();
            // The fingerprint covers the query, the open act and every act field and object name
            // shown in a leaf. When it matches the last build, the tree is left as it is, so
            // repeat calls keep its scroll position and selection.
            string fingerprint = query + "\n" + (ui.Current == null ? "" : ui.Current.Id) + "\n" +
                string.Join("\n", ui.State.Acts.Select(act => string.Join("|",
                    act.Id, act.Title, act.Number, act.Date, act.BeginDate, act.EndDate,
                    InspectionKind.Display(act), act.InspectionDirections,
                    act.Organization, act.Division, act.Site,
                    act.InspectionObjects == null ? "" : string.Join(";", act.InspectionObjects.Select(o => o.Name)))));
            if (fingerprint == ui.InspectionFingerprint) return;
            // Keys are read from the old tree before it is cleared. "existing" lets a node the
            // user collapsed stay collapsed, while a node that appears for the first time may open
            // for the selected date.
            var expanded = new HashSet<string>();
            var existing = new HashSet<string>();
            foreach (TreeViewItem yearItem in tree.Items)
            {
                existing.Add((string)yearItem.Tag);
                if (yearItem.IsExpanded) expanded.Add((string)yearItem.Tag);
                // Only month nodes carry a string Tag. Leaves hanging directly under an undated
                // year carry their Act, so this filter skips them.
                foreach (TreeViewItem monthItem in yearItem.Items.OfType<TreeViewItem>().Where(childItem => childItem.Tag is string))
                {
                    existing.Add((string)monthItem.Tag);
                    if (monthItem.IsExpanded) expanded.Add((string)monthItem.Tag);
                }
            }

            // The previous Loading value is restored in finally, so a nested call leaves an outer
            // flag as it found it and an exception cannot leave it stuck true.
            bool loading = ui.Loading;
            ui.Loading = true;
            try
            {
                tree.Items.Clear();
                var acts = ui.State.Acts.Where(act => NavigationFilter.MatchesAct(act, query))
                    .OrderByDescending(InspectionCaption.SortDate).ToList();
                // With no open act, today's date decides which year and month open by default.
                var selectedDate = ui.Current == null ? DateTime.Today : InspectionCaption.SortDate(ui.Current);
                foreach (var year in acts.GroupBy(act => InspectionCaption.SortDate(act).Year))
                {
                    string yearKey = "year:" + year.Key;
                    // A node opens while a search is active, when it was open before, or when it
                    // is new and holds the selected date. For example, with the open act dated
                    // March 2024 and a fresh tree, the 2024 node and its month-3 node open and the
                    // others stay closed.
                    var yearItem = new TreeViewItem
                    {
                        Header = (year.Key == DateTime.MinValue.Year ? "Без даты" : year.Key.ToString()) + "  ·  " + year.Count(),
                        Tag = yearKey,
                        IsExpanded = query.Length > 0 || expanded.Contains(yearKey) || (!existing.Contains(yearKey) && selectedDate.Year == year.Key)
                    };
                    foreach (var month in year.GroupBy(act => InspectionCaption.SortDate(act).Month))
                    {
                        string monthKey = yearKey + ":" + month.Key;
                        // Month names come from the ru-RU culture, and the first character is
                        // upper-cased for the header.
                        string title = CultureInfo.GetCultureInfo("ru-RU").DateTimeFormat.GetMonthName(month.Key);
                        // For the undated year, whose key is DateTime.MinValue.Year, the year node
                        // itself holds the leaves, so there is no month level. The ReferenceEquals
                        // check below keeps the year node from being added to itself.
                        TreeViewItem container = year.Key == DateTime.MinValue.Year ? yearItem : new TreeViewItem
                        {
                            Header = char.ToUpper(title[0]) + title.Substring(1) + "  ·  " + month.Count(),
                            Tag = monthKey,
                            IsExpanded = query.Length > 0 || expanded.Contains(monthKey) || (!existing.Contains(monthKey) && selectedDate.Year == year.Key && selectedDate.Month == month.Key)
                        };
                        foreach (var act in month)
                            container.Items.Add(InspectionTreeLeaf.Create(ui, act));
                        if (!ReferenceEquals(container, yearItem)) yearItem.Items.Add(container);
                    }
                    tree.Items.Add(yearItem);
                }
                // The empty-state message shows only when no act matches the query.
                ui.Find<TextBlock>("InspectionEmpty").Visibility = acts.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                // The fingerprint is stored only after a complete build, so a build that throws is
                // attempted again on the next call.
                ui.InspectionFingerprint = fingerprint;
            }
            finally { ui.Loading = loading; }
        }

        internal static void Wire(UiContext ui)
        {
            ui.Find<TextBox>("InspectionSearch").TextChanged += (sender, args) => Refresh(ui);
            ui.Find<TreeView>("InspectionTree").SelectedItemChanged += (sender, args) =>
            {
                // Selection changes raised while the tree is being rebuilt are ignored.
                if (ui.Loading) return;
                var item = ui.Find<TreeView>("InspectionTree").SelectedItem as TreeViewItem;
                var act = item == null ? null : item.Tag as Act;
                // Reselecting the open act does nothing. Opening another act changes ui.Current,
                // which is part of the fingerprint, so the following Refresh rebuilds the tree and
                // the leaves' IsSelected flags follow.
                if (act != null && act != ui.Current)
                {
                    Documents.Open(ui, act);
                    Refresh(ui);
                }
            };
            ui.Find<Button>("IncludeUnit").Click += (sender, args) => StructureScopeAction.Include(ui);
            NavigationTabs.Wire(ui);
            ReadyActButton.Wire(ui);
        }
    }
}
