/*
 * Drives one row's object combo box. The list holds the general option first, then each inspection
 * object of the act, then each structure unit not yet included in the act. Picking an object
 * assigns the row to it; picking a unit first includes that unit in the act as an object. While
 * the view is loaded it listens to the act's object collection, to each object's properties and to
 * the row's ObjectId, and rebuilds the list on any change. Unloaded removes those handlers, and a
 * later Loaded attaches them again. View and Act must be set before Attach.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProductionControl.Local
{
    internal sealed class RowObjectBinding
    {
        internal RowView View;
        internal Act Act;
        /// <summary>
        /// True while the collection and row handlers are attached; it stops a repeated Loaded from
        /// subscribing twice.
        /// </summary>
        private bool active;
        /// <summary>
        /// Set while Refresh replaces ItemsSource and SelectedItem, so SelectionChanged does not
        /// reassign the row during a rebuild.
        /// </summary>
        private bool updating;
        /// <summary>
        /// Objects that currently have ObjectChanged attached, kept so exactly those can be
        /// unsubscribed.
        /// </summary>
        private readonly List<InspectionObject> watched = new List<InspectionObject>();

        internal void Attach()
        {
            ComboBox editor = (ComboBox)View.Surface.FindName("RowObjectEditor");
            editor.DisplayMemberPath = "Label";
            editor.SelectionChanged += delegate
            {
                // Selections are ignored when the view is not loaded or another act is current,
                // since Act then no longer matches what is shown.
                if (updating || !View.IsLoaded || View.Ui.Current != Act) return;
                var selected = editor.SelectedItem as RowObjectOption;
                if (selected == null) return;
                string objectId = selected.Id;
                if (selected.SourceUnitId != null)
                {
                    OrgUnit unit = View.Ui.State.Units.FirstOrDefault(value => value.Id == selected.SourceUnitId);
                    if (unit == null) return;
                    // Include yields the inspection object for the unit, and the row takes that
                    // object's id.
                    objectId = InspectionScope.Include(View.Ui.State, Act, unit).Id;
                }
                ObjectHeadings.Assign(Act, View.Row, objectId);
                UiChanges.Mark(View.Ui);
            };
            editor.DropDownOpened += delegate { Refresh(); };
            editor.PreviewKeyDown += delegate(object sender, KeyEventArgs args)
            {
                // Enter with the dropdown closed and typed text that differs from the selected
                // label opens the create form, prefilled with that text.
                if (args.Key != Key.Return || editor.IsDropDownOpen) return;
                var selected = editor.SelectedItem as RowObjectOption;
                if (selected == null || editor.Text != selected.Label)
                {
                    RowObjectCreate.Show(View, editor.Text);
                    args.Handled = true;
                }
            };
            ((Button)View.Surface.FindName("CreateRowObject")).Click += delegate { RowObjectCreate.Show(View, null); };
            View.Loaded += delegate
            {
                // With a null InspectionObjects, active stays false and Refresh returns early.
                if (!active && Act.InspectionObjects != null)
                {
                    Act.InspectionObjects.CollectionChanged += ObjectsChanged;
                    View.Row.PropertyChanged += RowChanged;
                    active = true;
                }
                Refresh();
            };
            View.Unloaded += delegate { Detach(); };
        }

        private void Detach()
        {
            if (active && Act.InspectionObjects != null)
                Act.InspectionObjects.CollectionChanged -= ObjectsChanged;
            if (active)
                View.Row.PropertyChanged -= RowChanged;
            // Watched objects are released even when active is false, since Refresh may have
            // filled the list earlier.
            foreach (var item in watched) item.PropertyChanged -= ObjectChanged;
            watched.Clear();
            active = false;
        }

        private void ObjectsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            Refresh();
        }

        private void ObjectChanged(object sender, PropertyChangedEventArgs args)
        {
            Refresh();
        }

        private void RowChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "ObjectId") Refresh();
        }

        private void Refresh()
        {
            // Refresh leaves the combo box untouched when Act is not current.
            if (View.Ui.Current != Act || Act.InspectionObjects == null) return;
            // Resubscribing from scratch stops watching removed objects and starts on added ones.
            // This happens only while active, so a DropDownOpened after unload attaches no
            // handlers.
            foreach (var item in watched) item.PropertyChanged -= ObjectChanged;
            watched.Clear();
            if (active)
            {
                foreach (var item in Act.InspectionObjects)
                {
                    item.PropertyChanged += ObjectChanged;
                    watched.Add(item);
                }
            }

            // The option with a null Id stands for rows that belong to no object.
            var options = new List<RowObjectOption> { new RowObjectOption { Id = null, Label = "Общие нарушения" } };
            foreach (var item in Act.InspectionObjects)
            {
                string name = string.IsNullOrWhiteSpace(item.Name) ? "Объект без названия" : item.Name;
                options.Add(new RowObjectOption
                {
                    Id = item.Id,
                    Label = name + (string.IsNullOrWhiteSpace(item.Division) ? "" : " · " + item.Division)
                });
            }
            // Units already included, matched by SourceUnitId ignoring case, are left out, so each
            // unit appears once, either as an object or as a candidate. Units with a null Id are
            // skipped.
            foreach (var unit in StructurePaths.List(View.Ui.State).Where(value => value.Id != null
                && !Act.InspectionObjects.Any(item => string.Equals(item.SourceUnitId, value.Id, StringComparison.OrdinalIgnoreCase))))
                options.Add(new RowObjectOption { SourceUnitId = unit.Id, Label = unit.Label });

            ComboBox editor = (ComboBox)View.Surface.FindName("RowObjectEditor");
            updating = true;
            try
            {
                editor.ItemsSource = options;
                // A null ObjectId matches the general option because string.Equals(null, null) is
                // true. An id matching nothing falls back to options[0].
                editor.SelectedItem = options.FirstOrDefault(item =>
                    string.Equals(item.Id, View.Row.ObjectId, StringComparison.OrdinalIgnoreCase)) ?? options[0];
                ((FrameworkElement)View.Surface.FindName("RowObjectHost")).Visibility = Visibility.Visible;
            }
            finally
            {
                updating = false;
            }
        }
    }

    /// <summary>
    /// A combo box item: Id names an existing object, or is null for general rows; SourceUnitId
    /// names a unit to include on selection.
    /// </summary>
    internal sealed class RowObjectOption
    {
        public string Id { get; set; }
        public string Label { get; set; }
        public string SourceUnitId { get; set; }
    }
}
