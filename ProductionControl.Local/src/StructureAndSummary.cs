/*
 * Keeps the tree of organizational units stored in AppState and runs the summary panel
 * (conclusions and proposals) of the current act. StructureService adds, renames, moves and
 * removes units. RemoveBranch returns a StructureRemoval that can put removed units back at their
 * old positions and relink acts. StructureEditor builds an inline form inside the
 * "StructureAddHost" control and fills its parent list from StructurePaths, leaving out the edited
 * unit's own subtree; on save it calls the service, persists, refreshes navigation, and restores
 * the in-memory values if any step throws. The summary classes wire buttons and routed events on a
 * SummaryContext root, add or remove text items with undo, generate drafts, and mark drafts stale
 * when the statistics fingerprint no longer matches.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Runtime.Serialization.Json;
using System.Windows.Media.Animation;
using System.Windows.Documents.DocumentStructures;
using ProductionControl.Domain;

namespace ProductionControl.Local
{
    /// <summary>
    /// One unit taken out by RemoveBranch, with the index it had in state.Units at the moment of
    /// removal.
    /// </summary>
    public class StructureRemovedUnit
    {
        public OrgUnit Unit;
        public int Index;
    }

    /// <summary>
    /// Undo record for a branch removal: the removed units, plus act-to-unit pairs that Restore
    /// reapplies.
    /// </summary>
    public class StructureRemoval
    {
        public List<StructureRemovedUnit> Units = new List<StructureRemovedUnit>();
        public List<StructureActLink> Links = new List<StructureActLink>();

        /// <summary>
        /// Reinserts units in ascending index order so each insert lands in its old slot. Example:
        /// removing indices 1 and 3 from [A,B,C,D] leaves [A,C]; inserting B at 1 gives [A,B,C],
        /// then D at 3 gives [A,B,C,D]. The index is clamped to Count if the list has shrunk since.
        /// A unit whose Id is already present is skipped, so a second Restore adds no duplicates.
        /// </summary>
        public void Restore(AppState state)
        {
            if (state == null) { throw new ArgumentNullException("state"); }
            StructureMigration.Normalize(state);
            foreach (var removed in Units.OrderBy(item => item.Index))
            {
                if (!state.Units.Any(u => u != null && u.Id == removed.Unit.Id))
                {
                    state.Units.Insert(Math.Min(removed.Index, state.Units.Count), removed.Unit);
                }
            }
            // Runs after all inserts so that parents restored in the same batch count as present;
            // a restored unit whose parent is still missing becomes top-level rather than pointing
            // at nothing.
            foreach (var removed in Units)
            {
                if (!string.IsNullOrEmpty(removed.Unit.ParentId) && !state.Units.Any(u => u != null && u.Id == removed.Unit.ParentId))
                {
                    removed.Unit.ParentId = null;
                }
            }
            // An act is relinked only if it currently has no unit and the target unit exists, so
            // an assignment made after the removal is kept.
            if (state.Acts == null) { return; }
            foreach (var link in Links)
            {
                var act = state.Acts.FirstOrDefault(a => a != null && a.Id == link.ActId);
                if (act != null && string.IsNullOrEmpty(act.UnitId) &&
                    state.Units.Any(u => u != null && u.Id == link.UnitId))
                {
                    act.UnitId = link.UnitId;
                }
            }
        }
    }

    public static class StructureService
    {
        /// <summary>
        /// Validation runs after Normalize. The new unit gets a fresh GUID in "D" format and a
        /// trimmed name, a blank parentId means top level, and the unit is appended to the end of
        /// the list.
        /// </summary>
        public static OrgUnit Add(AppState state, string name, string parentId)
        {
            if (state == null) { throw new ArgumentNullException("state"); }
            StructureMigration.Normalize(state);
            if (string.IsNullOrWhiteSpace(name)) { throw new ArgumentException("Введите название подразделения.", "name"); }
            if (!string.IsNullOrWhiteSpace(parentId) &&
                !state.Units.Any(u => u != null && u.Id == parentId))
            {
                throw new ArgumentException("Родительское подразделение не найдено.", "parentId");
            }
            var result = new OrgUnit
            {
                Id = Guid.NewGuid().ToString("D"),
                Name = name.Trim(),
                ParentId = string.IsNullOrWhiteSpace(parentId) ? null : parentId
            };
            state.Units.Add(result);
            return result;
        }

        public static void Rename(AppState state, OrgUnit unit, string name)
        {
            if (state == null) { throw new ArgumentNullException("state"); }
            if (unit == null) { throw new ArgumentNullException("unit"); }
            StructureMigration.Normalize(state);
            if (string.IsNullOrWhiteSpace(name)) { throw new ArgumentException("Введите название подразделения.", "name"); }
            // The unit is looked up by Id, so the stored instance is renamed even when the caller
            // passes a different object with the same Id.
            var stored = state.Units.FirstOrDefault(u => u != null && u.Id == unit.Id);
            if (stored == null) { throw new ArgumentException("Подразделение не найдено.", "unit"); }
            stored.Name = name.Trim();
        }

        public static void Move(AppState state, OrgUnit unit, string parentId)
        {
            if (state == null) { throw new ArgumentNullException("state"); }
            if (unit == null) { throw new ArgumentNullException("unit"); }
            StructureMigration.Normalize(state);
            var stored = state.Units.FirstOrDefault(u => u != null && u.Id == unit.Id);
            if (stored == null) { throw new ArgumentException("Подразделение не найдено.", "unit"); }
            // A blank parent moves the unit to the top level without any ancestor checks.
            if (string.IsNullOrWhiteSpace(parentId))
            {
                stored.ParentId = null;
                return;
            }
            // Walks up from the proposed parent to the root. It throws if the walk reaches the
            // unit itself, which would create a cycle, or revisits an id, meaning the stored
            // parent links already loop. Example: moving A under its child B: cursor is B, then
            // B.ParentId is A, which equals stored.Id, so it throws.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var cursor = parentId;
            while (!string.IsNullOrWhiteSpace(cursor))
            {
                if (!seen.Add(cursor) || cursor == stored.Id) { throw new InvalidOperationException("Нельзя переместить подразделение внутрь самого себя."); }
                var parent = state.Units.FirstOrDefault(u => u != null && u.Id == cursor);
                // Any missing ancestor on the chain rejects the move, not only a missing direct
                // parent.
                if (parent == null) { throw new ArgumentException("Родительское подразделение не найдено.", "parentId"); }
                cursor = parent.ParentId;
            }
            // ParentId is assigned only after the whole chain has been checked, so a rejected move
            // leaves the unit unchanged.
            stored.ParentId = parentId;
        }

        /// <summary>
        /// A null unit clears UnitId but leaves Division as it was; a non-null unit also copies its
        /// current name into Division.
        /// </summary>
        public static void Assign(Act act, OrgUnit unit)
        {
            if (act == null) { throw new ArgumentNullException("act"); }
            act.UnitId = unit == null ? null : unit.Id;
            if (unit != null) { act.Division = unit.Name; }
        }

        public static StructureRemoval RemoveBranch(AppState state, OrgUnit unit)
        {
            if (state == null) { throw new ArgumentNullException("state"); }
            if (unit == null) { throw new ArgumentNullException("unit"); }
            StructureMigration.Normalize(state);
            var root = state.Units.FirstOrDefault(u => u != null && u.Id == unit.Id);
            if (root == null) { throw new ArgumentException("Подразделение не найдено.", "unit"); }
            // Breadth-first collection of the root and all its descendants through ParentId. The
            // Add check keeps a unit reached twice from being queued again.
            var removedIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { root.Id };
            var pending = new Queue<string>();
            pending.Enqueue(root.Id);
            while (pending.Count > 0)
            {
                var parent = pending.Dequeue();
                foreach (var child in state.Units.Where(u => u != null && u.ParentId == parent))
                {
                    if (removedIds.Add(child.Id)) { pending.Enqueue(child.Id); }
                }
            }
            var result = new StructureRemoval();
            // Each removed unit is recorded with its index before anything is removed, so the
            // indices match the original list for Restore.
            for (var index = 0; index < state.Units.Count; index++)
            {
                if (state.Units[index] != null && removedIds.Contains(state.Units[index].Id))
                {
                    result.Units.Add(new StructureRemovedUnit { Unit = state.Units[index], Index = index });
                }
            }
            // Removal goes from the highest index down, so earlier removals never shift the
            // positions still to be removed; for indices 1 and 3, index 3 goes first.
            foreach (var item in result.Units.OrderByDescending(item => item.Index))
            {
                state.Units.RemoveAt(item.Index);
            }
            return result;
        }
    }

    /// <summary>
    /// Item for the parent combo box; ToString returns Label, so the box displays the path text.
    /// </summary>
    internal sealed class StructureOption
    {
        internal string Id;
        internal string Label;
        public override string ToString() { return Label; }
    }

    internal static class StructurePaths
    {
        /// <summary>
        /// Returns a null-Id entry for the top level first, then one entry per unit labelled with
        /// its full ancestor path joined by " / ". ToDictionary requires unit ids that are non-null
        /// and distinct ignoring case.
        /// </summary>
        internal static List<StructureOption> List(AppState state)
        {
            var result = new List<StructureOption>();
            result.Add(new StructureOption { Id = null, Label = "Без родителя · верхний уровень" });
            var byId = state.Units.ToDictionary(u => u.Id, StringComparer.OrdinalIgnoreCase);
            foreach (var unit in state.Units)
            {
                var names = new List<string>();
                var trail = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // Climbs parent links and prepends each name. The trail set stops the climb on a
                // cycle, and an unknown parent ends the path at that unit.
                for (var current = unit; current != null && trail.Add(current.Id); current = current.ParentId != null && byId.TryGetValue(current.ParentId, out var parent) ? parent : null)
                {
                    names.Insert(0, current.Name);
                }
                result.Add(new StructureOption { Id = unit.Id, Label = string.Join(" / ", names) });
            }
            // Paths are sorted case-insensitively in the current culture, while the top-level
            // entry stays first.
            var paths = result.Skip(1).OrderBy(o => o.Label, StringComparer.CurrentCultureIgnoreCase).ToList();
            paths.Insert(0, result[0]);
            return paths;
        }
    }

    internal sealed class StructureInput
    {
        internal string Name;
        internal string ParentId;
    }

    /// <summary>
    /// State of the one open form, kept in the host's Tag and passed to Apply. Mode is "add" or
    /// "move"; any other value edits both name and parent.
    /// </summary>
    internal sealed class StructureEditState
    {
        internal UiContext Ui;
        internal OrgUnit Unit;
        internal string Mode;
        internal TextBox Name;
        internal ComboBox Parent;
        internal TextBlock Error;
    }

    internal static class StructureMove
    {
        internal static void Move(UiContext ui)
        {
            StructureEditor.Show(ui, ui.SelectedUnit, "move");
        }
    }

    internal static class StructureEditor
    {
        /// <summary>
        /// Blocks the unit and all its descendants, so it cannot be chosen as its own ancestor; the
        /// top-level entry always remains. A null unit, as in add mode, blocks nothing.
        /// </summary>
        internal static List<StructureOption> Choices(UiContext ui, OrgUnit unit)
        {
            var blocked = new HashSet<string>();
            if (unit != null)
            {
                var queue = new Queue<string>(); queue.Enqueue(unit.Id);
                while (queue.Count > 0)
                {
                    var id = queue.Dequeue();
                    // Ids already blocked are skipped, so looping parent links cannot make this
                    // run forever.
                    if (!blocked.Add(id)) { continue; }
                    foreach (var child in ui.State.Units.Where(u => u.ParentId == id)) { queue.Enqueue(child.Id); }
                }
            }
            return StructurePaths.List(ui.State).Where(o => o.Id == null || !blocked.Contains(o.Id)).ToList();
        }

        internal static void Show(UiContext ui, OrgUnit unit, string mode)
        {
            // Editing and moving need a selected unit; adding works without one and then defaults
            // to the top level.
            if (mode != "add" && unit == null) { ui.Find<TextBlock>("ScopeStatus").Text = "Сначала выберите подразделение в дереве."; return; }
            var host = ui.Find<ContentControl>("StructureAddHost");
            var panel = new StackPanel { Margin = new Thickness(14) };
            panel.Children.Add(new TextBlock { Text = mode == "add" ? "Новое подразделение" : mode == "move" ? "Перенести подразделение" : "Изменить подразделение", FontSize = 18, FontWeight = FontWeights.SemiBold });
            var fields = new Grid { Margin = new Thickness(0, 8, 0, 8) };
            fields.ColumnDefinitions.Add(new ColumnDefinition());
            fields.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14) });
            fields.ColumnDefinitions.Add(new ColumnDefinition());
            var nameBox = new StackPanel();
            nameBox.Children.Add(new TextBlock { Text = "Название", FontSize = 13 });
            // The name is read-only in move mode, and Apply does not rename in that mode.
            var name = new TextBox { Text = unit == null ? "" : unit.Name, Margin = new Thickness(0, 4, 0, 0), FontSize = 14, Padding = new Thickness(7, 5, 7, 5), IsReadOnly = mode == "move" }; nameBox.Children.Add(name); fields.Children.Add(nameBox);
            var parentBox = new StackPanel(); Grid.SetColumn(parentBox, 2); parentBox.Children.Add(new TextBlock { Text = "Внутри подразделения", FontSize = 13 });
            var choices = Choices(ui, mode == "add" ? null : unit); var parent = new ComboBox { ItemsSource = choices, FontSize = 13, Margin = new Thickness(0, 4, 0, 0), Padding = new Thickness(6, 4, 6, 4), MaxDropDownHeight = 280 };
            // Add defaults the parent to the currently selected unit, other modes to the unit's
            // current parent. If that id is not among the choices, the top-level entry is
            // selected.
            var parentId = mode == "add" ? (ui.SelectedUnit == null ? null : ui.SelectedUnit.Id) : unit.ParentId;
            parent.SelectedItem = choices.FirstOrDefault(o => o.Id == parentId) ?? choices[0];
            parentBox.Children.Add(parent); fields.Children.Add(parentBox); panel.Children.Add(fields);
            var error = new TextBlock { FontSize = 13, Foreground = Brushes.Firebrick }; panel.Children.Add(error);
            var state = new StructureEditState { Ui = ui, Unit = unit, Mode = mode, Name = name, Parent = parent, Error = error };
            host.Tag = state;
            var actions = new StackPanel { Orientation = Orientation.Horizontal };
            var save = new Button { Content = mode == "add" ? "Добавить" : "Сохранить", FontSize = 14, Padding = new Thickness(12, 5, 12, 5), Style = ui.Window.FindResource("Primary") as Style };
            var cancel = new Button { Content = "Отменить", FontSize = 14, Padding = new Thickness(12, 5, 12, 5), Margin = new Thickness(8, 0, 0, 0) };
            // Cancel clears and hides the host without touching the state, so nothing is saved.
            save.Click += (sender, args) => Apply(state); cancel.Click += (sender, args) => { host.Content = null; host.Tag = null; host.Visibility = Visibility.Collapsed; };
            actions.Children.Add(save); actions.Children.Add(cancel); panel.Children.Add(actions);
            // Enter in the name box submits like Save and Escape discards like Cancel; Handled
            // stops the key from reaching other handlers.
            name.PreviewKeyDown += (_, args) => { if (args.Key == Key.Return) { Apply(state); args.Handled = true; } else if (args.Key == Key.Escape) { host.Content = null; host.Tag = null; host.Visibility = Visibility.Collapsed; args.Handled = true; } };
            host.Content = panel; host.Visibility = Visibility.Visible; name.Focus();
            // In move mode the name cannot be edited, so focus goes to the parent list instead.
            if (mode != "move") { name.SelectAll(); } else { parent.Focus(); }
        }

        /// <summary>
        /// Returns true on success. On any exception the catch block removes an added unit,
        /// restores the previous name, parent and selection, refreshes navigation and shows the
        /// message in the error text.
        /// </summary>
        internal static bool Apply(StructureEditState edit)
        {
            if (string.IsNullOrWhiteSpace(edit.Name.Text)) { edit.Error.Text = "Введите название подразделения."; edit.Name.Focus(); return false; }
            // Old name, parent and selection are captured before any change, because the service
            // mutates edit.Unit's stored instance in place.
            var ui = edit.Ui; var oldSelection = ui.SelectedUnit; OrgUnit added = null; var oldName = edit.Unit == null ? null : edit.Unit.Name; var oldParent = edit.Unit == null ? null : edit.Unit.ParentId;
            try
            {
                var chosen = edit.Parent.SelectedItem as StructureOption;
                var parentId = chosen == null ? null : chosen.Id;
                if (edit.Mode == "add") { ui.SelectedUnit = added = StructureService.Add(ui.State, edit.Name.Text, parentId); }
                else
                {
                    // In edit mode the move runs before the rename, so a rejected move throws
                    // before the name is changed.
                    StructureService.Move(ui.State, edit.Unit, parentId);
                    if (edit.Mode != "move") { StructureService.Rename(ui.State, edit.Unit, edit.Name.Text); }
                    ui.SelectedUnit = edit.Unit;
                }
                UiChanges.Mark(ui);
                // With no open act the state goes through Store.Save; otherwise Saving.Save is
                // used, and a false result is turned into an exception so the rollback runs.
                if (ui.Current == null) { Store.Save(ui.State); }
                else if (!Saving.Save(ui, false)) { throw new InvalidOperationException("Не удалось сохранить структуру. Изменения отменены."); }
                // NavFingerprint is cleared before Navigation.Refresh, both here and on the
                // rollback path.
                ui.NavFingerprint = null; Navigation.Refresh(ui);
                if (ui.Current != null) { SheetHeader.Update(ui); }
                // The form is closed only on success; after a failure it stays open showing the
                // error.
                var host = ui.Find<ContentControl>("StructureAddHost"); host.Content = null; host.Tag = null; host.Visibility = Visibility.Collapsed; NavigationReveal.Show(ui); return true;
            }
            catch (Exception error) { if (added != null) { ui.State.Units.Remove(added); } if (edit.Unit != null) { edit.Unit.Name = oldName; edit.Unit.ParentId = oldParent; } ui.SelectedUnit = oldSelection; ui.NavFingerprint = null; Navigation.Refresh(ui); edit.Error.Text = error.Message; return false; }
        }
    }

    internal static class StructureScopeAction
    {
        /// <summary>
        /// Does nothing without an open act and a selected unit. Comparing the object count before
        /// and after picks "already included" or "included" for the status. A heading is inserted
        /// at the current row only if that row belongs to the current act.
        /// </summary>
        internal static void Include(UiContext ui)
        {
            if (ui.Current == null || ui.SelectedUnit == null) { return; }
            var before = ui.Current.InspectionObjects.Count;
            var scope = InspectionScope.Include(ui.State, ui.Current, ui.SelectedUnit);
            if (scope != null)
            {
                if (ui.CurrentRow != null && ui.Current.Rows.Contains(ui.CurrentRow)) { ObjectHeadings.Insert(ui.Current, ui.CurrentRow.Id, scope.Id); }
                NavigationTabs.Select(ui, false); UiChanges.Mark(ui); SheetHeader.Update(ui); Saving.Save(ui, false); ui.Find<TextBlock>("ScopeStatus").Text = (before == ui.Current.InspectionObjects.Count ? "Уже включено: " : "Включено: ") + scope.Name;
            }
        }
    }

    internal static class SummaryActions
    {
        /// <summary>
        /// The item is found by reference, and one not in the list is ignored. Undo reinserts it at
        /// the old index, clamped to the current count in case the list has shrunk.
        /// </summary>
        internal static void Remove(SummaryContext context, ActTextItem item, bool proposal)
        {
            if (item == null) { return; }
            var items = proposal ? context.Ui.Current.ProposalItems : context.Ui.Current.ConclusionItems;
            var index = items.IndexOf(item);
            if (index < 0) { return; }
            items.RemoveAt(index); UiChanges.Mark(context.Ui); SummaryRefresh.Update(context.Ui); UndoManager.Record(context.Ui, delegate { items.Insert(Math.Min(index, items.Count), item); SummaryRefresh.Update(context.Ui); }, proposal ? "Предложение удалено" : "Вывод удалён");
        }

        /// <summary>
        /// Appends an empty item, then moves keyboard focus to that item's text editor in the
        /// matching list.
        /// </summary>
        internal static void Add(SummaryContext context, bool proposal)
        {
            var items = proposal ? context.Ui.Current.ProposalItems : context.Ui.Current.ConclusionItems;
            var created = new ActTextItem(); items.Add(created); UiChanges.Mark(context.Ui); SummaryRefresh.Update(context.Ui);
            MetadataFocus.Item(context.Find<ItemsControl>(proposal ? "ProposalList" : "ConclusionList"), created, proposal ? "ProposalTextEditor" : "ConclusionTextEditor");
        }
    }

    internal static class SummaryDrafts
    {
        /// <summary>
        /// After applying suggestions, the statistics fingerprint is stored so SummaryDraftStatus
        /// can later tell whether the violations changed. On failure the error is logged and shown,
        /// not rethrown.
        /// </summary>
        internal static void Generate(SummaryContext context)
        {
            try
            {
                ActSuggestionApply.Apply(context.Ui.Current);
                context.Ui.Current.SummaryFingerprint = ActStatistics.Build(context.Ui.Current).Fingerprint;
                UiChanges.Mark(context.Ui);
                SummaryRefresh.Update(context.Ui);
                context.Find<TabControl>("SummaryTabs").SelectedIndex = 1;
            }
            catch (Exception error)
            {
                ErrorLog.Write(error, "Подготовка выводов по сводке");
                MessageBox.Show(context.Ui.Window, error.Message, "Не удалось подготовить выводы", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }

    /// <summary>
    /// Find looks names up in Root's name scope and returns null when the name is missing or the
    /// element has another type.
    /// </summary>
    internal sealed class SummaryContext
    {
        internal UiContext Ui;
        internal FrameworkElement Root;
        internal System.Windows.Threading.DispatcherTimer Timer;
        internal T Find<T>(string name) where T : class { return Root.FindName(name) as T; }
    }

    internal static class SummaryDraftStatus
    {
        /// <summary>
        /// Drafts count as stale only when some item has an OriginKey, a fingerprint was stored,
        /// and it differs from the snapshot's. Three messages follow from this: stale, generated,
        /// or not yet generated.
        /// </summary>
        internal static void Update(SummaryContext context, ActStatisticsSnapshot snapshot)
        {
            var act = context.Ui.Current;
            var hasOrigins = act.ConclusionItems.Concat(act.ProposalItems).Any(item => !string.IsNullOrEmpty(item.OriginKey));
            var stale = hasOrigins && !string.IsNullOrEmpty(act.SummaryFingerprint) && act.SummaryFingerprint != snapshot.Fingerprint;
            var status = context.Find<TextBlock>("DraftStatus");
            status.Text = stale ? "Нарушения изменились — обновите выводы и проверьте ручные правки перед выпуском акта." : hasOrigins ? "Направления предложены по тексту нарушений — их можно исправить. Ваши правки сохраняются." : "Нажмите «Подготовить выводы и предложения». Полученный текст можно изменить; заполнение необязательно.";
            status.Foreground = stale ? Brushes.DarkRed : new SolidColorBrush(Color.FromRgb(0x49, 0x61, 0x5E));
            status.FontWeight = stale ? FontWeights.SemiBold : FontWeights.Normal;
            context.Ui.Find<Expander>("Conclusions").Header = stale ? "Сводка, выводы и предложения · выводы требуют обновления" : "Сводка, выводы и предложения";
        }
    }

    internal static class SummaryEvents
    {
        internal static void Wire(SummaryContext context)
        {
            context.Find<Button>("AddConclusion").Click += delegate { SummaryActions.Add(context, false); };
            context.Find<Button>("AddProposal").Click += delegate { SummaryActions.Add(context, true); };
            context.Find<Button>("GenerateDrafts").Click += delegate { SummaryDrafts.Generate(context); };
            // Delete buttons inside item templates are handled by one routed handler on Root; the
            // button's Name picks the list, and its DataContext is the item.
            context.Root.AddHandler(Button.ClickEvent, new RoutedEventHandler(delegate(object sender, RoutedEventArgs args) { var source = args.OriginalSource as Button; if (source != null) { if (source.Name == "DeleteConclusion") { SummaryActions.Remove(context, source.DataContext as ActTextItem, false); } if (source.Name == "DeleteProposal") { SummaryActions.Remove(context, source.DataContext as ActTextItem, true); } } }));
            // A change is marked only when the text box has keyboard focus, so text set while the
            // box is unfocused is not counted as an edit.
            context.Root.AddHandler(TextBox.TextChangedEvent, new TextChangedEventHandler(delegate(object sender, TextChangedEventArgs args) { var source = args.OriginalSource as TextBox; if (source != null && source.IsKeyboardFocusWithin) { UiChanges.Mark(context.Ui); } }));
        }
    }

    internal static class SummaryLayout
    {
        /// <summary>
        /// Caps the summary at 42% of the form height, clamped to 150..310: 600 gives 252, 300
        /// gives 150 (126 raised), 1000 gives 310. A zero height before layout leaves the cap
        /// unchanged.
        /// </summary>
        internal static void Update(UiContext ui)
        {
            if (ui.Summary != null)
            {
                var viewHeight = ui.Find<DockPanel>("ActForm").ActualHeight;
                if (viewHeight > 0) { ui.Summary.Root.MaxHeight = Math.Max(150, Math.Min(310, viewHeight * .42)); }
            }
        }
    }
}
