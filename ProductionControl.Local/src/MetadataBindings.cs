/*
 * Connects the metadata editor's controls to its act when the editor opens. The sub-editors bind
 * themselves first; then the approval and agreement toggles, the commission buttons and change
 * tracking are hooked up. Any text change inside Root, and selection changes in three combo boxes,
 * report a change through MetadataSave.Changed. A PropertyChanged handler keeps the numbering
 * display and both field panels in step when the act changes elsewhere; it is stored on the
 * context as well as attached, so the same delegate instance stays reachable.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ProductionControl.Local
{
    static class MetadataBindings
    {
        internal static void Bind(MetadataContext context)
        {
            MetadataGroups.Bind(context);
            MetadataObjects.Bind(context);
            MetadataSigners.Bind(context);
            MetadataNumbering.Bind(context);
            MetadataDirections.Bind(context);

            // Visibility follows the act's ShowApproval value rather than reading the checkbox
            // state directly.
            context.Find<CheckBox>("ApprovalSwitch").Click += (sender, args) =>
            {
                context.Find<FrameworkElement>("ApprovalFields").Visibility = context.Act.ShowApproval ? Visibility.Visible : Visibility.Collapsed;
                MetadataSave.Changed(context);
            };
            context.Find<CheckBox>("AgreementSwitch").Click += (sender, args) =>
            {
                context.Find<FrameworkElement>("AgreementFields").Visibility = context.Act.ShowAgreement ? Visibility.Visible : Visibility.Collapsed;
                MetadataSave.Changed(context);
            };
            // Initial visibility is set once for the act as loaded, because the Click handlers run
            // only on user clicks.
            context.Find<FrameworkElement>("ApprovalFields").Visibility = context.Act.ShowApproval ? Visibility.Visible : Visibility.Collapsed;
            context.Find<FrameworkElement>("AgreementFields").Visibility = context.Act.ShowAgreement ? Visibility.Visible : Visibility.Collapsed;

            // Each button's name doubles as its action string. The foreach variable is a fresh
            // variable on each pass, so every handler keeps its own name.
            foreach (var name in new[] { "AddGroup", "RemoveGroup", "AddInspector", "ApplyPreset", "SavePreset", "DeletePreset" })
                context.Find<Button>(name).Click += (sender, args) => MetadataActions.Execute(context, name);
            // One handler on Root catches TextChanged as it bubbles up from every text box beneath
            // it, including those generated later from item templates.
            context.Root.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler((sender, args) => MetadataSave.Changed(context)));
            foreach (var name in new[] { "OrganizationEditor", "DivisionEditor", "InspectionTypeEditor" })
                context.Find<ComboBox>(name).SelectionChanged += delegate { MetadataSave.Changed(context); };

            context.ActChanged = new System.ComponentModel.PropertyChangedEventHandler((sender, args) =>
            {
                if (args.PropertyName == "Number") MetadataNumbering.Refresh(context);
                if (args.PropertyName == "ShowApproval") context.Find<FrameworkElement>("ApprovalFields").Visibility = context.Act.ShowApproval ? Visibility.Visible : Visibility.Collapsed;
                if (args.PropertyName == "ShowAgreement") context.Find<FrameworkElement>("AgreementFields").Visibility = context.Act.ShowAgreement ? Visibility.Visible : Visibility.Collapsed;
            });
            context.Act.PropertyChanged += context.ActChanged;
        }
    }
}
