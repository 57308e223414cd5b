/*
 * Validates and saves the inline add-branch form, then refreshes the tree, hides the form and
 * autosaves.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace ProductionControl.Local{
internal static class StructureAddSave{
internal static void Apply(UiContext ui,TextBox name,ComboBox parent,TextBlock error){
if(string.IsNullOrWhiteSpace(name.Text)){
error.Text="Введите название новой ветви.";name.Focus();return;
}try{
var selected=parent.SelectedItem as StructureOption;
// If no parent option is chosen, a null parent id is passed. The new unit becomes the selected
// one.
ui.SelectedUnit=StructureService.Add(ui.State,name.Text.Trim(),
selected==null?null:selected.Id);
var previous=ui.Find<TreeView>("NavTree").SelectedItem as TreeViewItem;
if(previous!=null)previous.IsSelected=false;
ui.Find<TextBox>("NavSearch").Clear();ui.NavFingerprint=null;UiChanges.Mark(ui);
Navigation.Refresh(ui);
var host=ui.Find<ContentControl>("StructureAddHost");
host.Content=null;host.Visibility=Visibility.Collapsed;
Saving.Save(ui,false);
ui.Find<Button>("AddUnit").Focus();
}catch(Exception ex){
ErrorLog.Write(ex,"StructureAdd");error.Text=ex.Message;
}}}}
