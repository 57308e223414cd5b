/*
 * Keeps at most one metadata panel per window context in a static map. Bind loads the panel's XAML
 * from disk, binds it to the current act, fills the lists and attaches the sub-binders and
 * viewport sizing. Switching to another act first flushes edits into the old act, then detaches
 * its handlers. Flush pushes pending editor text into the act and reruns both syncs, and Release
 * detaches without flushing.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ProductionControl.Local
{
    public static class MetadataPanel
    {
        /// <summary>
        /// Entries are added by Bind and removed by Release or by a rebind to a different act, so
        /// each context has at most one panel.
        /// </summary>
        private static readonly Dictionary<UiContext,MetadataContext> OpenPanels=new Dictionary<UiContext,MetadataContext>();

        public static void Bind(UiContext ui)
        {
            if(ui==null)return;
            MetadataContext oldPanel;
            if(OpenPanels.TryGetValue(ui,out oldPanel))
            {
                // Rebinding to the same act is a no-op, which keeps the loaded panel and its
                // editor state.
                if(ReferenceEquals(oldPanel.Act,ui.Current))return;
                // Flush runs before detaching, so text typed into the old panel still reaches the
                // old act.
                Flush(ui);
                oldPanel.Act.PropertyChanged-=oldPanel.ActChanged;
                if(oldPanel.WindowSizeChanged!=null)ui.Window.SizeChanged-=oldPanel.WindowSizeChanged;
                oldPanel.Root.DataContext=null;
                ui.Find<ContentControl>("MetadataHost").Content=null;
                OpenPanels.Remove(ui);
            }
            if(ui.Current==null)return;
            // Both the state and the act are normalized before any control binds to them.
            MetadataMigration.Normalize(ui.State);ActLogicMigration.Normalize(ui.Current);
            var path=Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory,"MetadataPanel.xaml");
            FrameworkElement panel;
            // The panel is loaded at run time from MetadataPanel.xaml in the application
            // directory, so a missing file makes File.OpenRead throw here.
            using(var stream=File.OpenRead(path))panel=(FrameworkElement)XamlReader.Load(stream);
            var context=new MetadataContext{Ui=ui,Act=ui.Current,Root=panel};
            panel.DataContext=context.Act;
            context.Find<ListBox>("GroupList").ItemsSource=context.Act.Commissions;
            context.Find<ComboBox>("PresetList").ItemsSource=ui.State.CommissionPresets;
            MetadataHistory.Refresh(context);
            MetadataBindings.Bind(context);
            MetadataViewport.Attach(context);
            ui.Find<ContentControl>("MetadataHost").Content=panel;
            OpenPanels[ui]=context;
        }

        public static void Flush(UiContext ui)
        {
            MetadataContext context;
            if(ui==null||!OpenPanels.TryGetValue(ui,out context))return;
            // Each UpdateSource call explicitly writes an editor's current text into the act, in
            // case its binding has not yet done so.
            context.Find<TextBox>("TitleEditor").GetBindingExpression(TextBox.TextProperty).UpdateSource();
            context.Find<ComboBox>("InspectionTypeEditor").GetBindingExpression(ComboBox.TextProperty).UpdateSource();
            MetadataDirections.Save(context);
            context.Find<ComboBox>("OrganizationEditor").GetBindingExpression(ComboBox.TextProperty).UpdateSource();
            context.Find<ComboBox>("DivisionEditor").GetBindingExpression(ComboBox.TextProperty).UpdateSource();
            // The group name editor is flushed only when a group is selected in the list.
            if(context.Find<ListBox>("GroupList").SelectedItem!=null)context.Find<TextBox>("GroupName").GetBindingExpression(TextBox.TextProperty).UpdateSource();
            MetadataSync.Apply(context.Act);
            LogicSync.Apply(context.Act);
        }

        public static void Release(UiContext ui)
        {
            MetadataContext context;
            if(ui==null||!OpenPanels.TryGetValue(ui,out context))return;
            context.Act.PropertyChanged-=context.ActChanged;
            // Unlike a rebind, Release does not call Flush, so unflushed editor text is not
            // written to the act.
            if(context.WindowSizeChanged!=null)ui.Window.SizeChanged-=context.WindowSizeChanged;
            context.Root.DataContext=null;
            ui.Find<ContentControl>("MetadataHost").Content=null;
            OpenPanels.Remove(ui);
        }
    }

}
