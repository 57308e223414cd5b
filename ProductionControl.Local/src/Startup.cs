/*
 * Sets up the editor window once. It applies branding and menus, normalizes the stored state,
 * wires every panel and event, starts a two-second autosave timer and finally opens a document.
 * Closing the window is cancelled when the final save reports failure.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
namespace ProductionControl.Local{
public static class Startup{
public static void Initialize(UiContext ui){
Branding.Apply(ui);
TransientMenus.Attach(ui);
MetadataMigration.Normalize(ui.State);
StructureMigration.Normalize(ui.State);
ActLogicMigration.Normalize(ui.State);
// Version 0 means the preferences were never set. Smart input is switched on once, and raising the
// version keeps later runs from overriding the user's choice.
if(ui.State.PreferencesVersion==0){
ui.State.SmartInput=true;ui.State.PreferencesVersion=1;
}
var content=new FrameworkElementFactory(typeof(ContentControl));
content.SetBinding(ContentControl.ContentProperty,
new Binding{Converter=new RowConverter{Ui=ui}});
ui.Find<ListBox>("RowsList").ItemTemplate=new DataTemplate{VisualTree=content};
Toolbar.Wire(ui);
StructureActions.Wire(ui);
InspectionList.Wire(ui);
ui.Find<TreeView>("NavTree").SelectedItemChanged+=
(s,e)=>Navigation.Select(ui);
ui.Find<TextBox>("NavSearch").TextChanged+=
(s,e)=>Navigation.Refresh(ui);
ui.Find<Expander>("Conclusions").Expanded+=(s,e)=>{
ui.Find<Expander>("MetadataExpander").IsExpanded=false;SummaryRefresh.Update(ui);
};
ui.Find<DockPanel>("ActForm").SizeChanged+=(s,e)=>SummaryLayout.Update(ui);
ui.SaveTimer=new DispatcherTimer{
Interval=TimeSpan.FromSeconds(2)};
ui.SaveTimer.Tick+=(s,e)=>Saving.Save(ui,false);
ui.SaveTimer.Start();
ui.Window.Closing+=(s,e)=>{
MetadataPanel.Flush(ui);
if(!Saving.Save(ui,true))e.Cancel=true;
};
ui.Window.Closed+=(s,e)=>EditorLifetime.Close(ui);
// Opens the first stored act. When no acts remain but deleted acts exist, it shows an empty view
// instead of creating a new act.
if(ui.State.Acts.Count>0)Documents.Open(ui,ui.State.Acts[0]);
else if(ui.State.DeletedActs!=null && ui.State.DeletedActs.Count>0)
EmptyActView.Clear(ui);else Documents.New(ui,null);
}}}
