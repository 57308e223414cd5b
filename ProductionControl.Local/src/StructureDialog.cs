/*
 * Shows a modal dialog that asks for an org unit name, a parent unit or both, and returns the
 * entered values, or null when cancelled. The parent list comes from StructurePaths, and the
 * option whose Id matches parentId is preselected, or else the first one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
namespace ProductionControl.Local{
internal static class StructureDialog{
internal static StructureInput Show(UiContext ui,string title,string name,
string parentId,bool askName,bool askParent){
var window=new Window{Title=title,Owner=ui.Window,Width=540,
SizeToContent=SizeToContent.Height,MinWidth=480,MinHeight=240,ResizeMode=ResizeMode.NoResize,
WindowStartupLocation=WindowStartupLocation.CenterOwner,ShowInTaskbar=false};Theme.Load(window);
var panel=new StackPanel{Margin=new Thickness(22,20,22,18)};
TextBox nameBox=null;ComboBox parentBox=null;
if(askName){
panel.Children.Add(new TextBlock{Text="Название подразделения",
FontWeight=FontWeights.SemiBold});
nameBox=new TextBox{Text=name??"",Margin=new Thickness(0,8,0,14)};
panel.Children.Add(nameBox);
}if(askParent){
var paths=StructurePaths.List(ui.State);
// The title doubles as a mode flag: when moving an act, the first option is relabelled.
if(title=="Переместить акт")paths[0].Label="Без структуры";
parentBox=new ComboBox{ItemsSource=paths,Margin=new Thickness(0,8,0,16),
MaxDropDownHeight=320};
parentBox.SelectedItem=paths.FirstOrDefault(o=>o.Id==parentId)??paths[0];
// When both fields are asked for, the picker sits in a collapsed expander under a summary line
// that follows the selection.
if(askName){
panel.Children.Add(new TextBlock{Text="Внутри: "+((StructureOption)parentBox.SelectedItem).Label,
FontSize=14,Margin=new Thickness(0,0,0,8),TextWrapping=TextWrapping.Wrap});
// The summary is the TextBlock just added, taken as the panel's last child.
var summary=(TextBlock)panel.Children[panel.Children.Count-1];
parentBox.SelectionChanged+=(o,args)=>{var selected=parentBox.SelectedItem as StructureOption;
summary.Text="Внутри: "+(selected==null?"":selected.Label);};
panel.Children.Add(new Expander{Header="Изменить расположение",
Content=parentBox,Margin=new Thickness(0,0,0,16),IsExpanded=false});
}else{panel.Children.Add(new TextBlock{Text=title=="Переместить акт"?"Подразделение":"Родительское подразделение",
FontWeight=FontWeights.SemiBold});
panel.Children.Add(parentBox);}
}
var buttons=new StackPanel{Orientation=Orientation.Horizontal,
HorizontalAlignment=HorizontalAlignment.Right};
var save=new Button{Content="Сохранить",IsDefault=true,Width=125,Margin=new Thickness(0,0,9,0),
Style=(Style)Application.Current.FindResource("Primary")};
var cancel=new Button{Content="Отмена",IsCancel=true,Width=105};
buttons.Children.Add(save);buttons.Children.Add(cancel);panel.Children.Add(buttons);
window.Content=panel;StructureInput result=null;
save.Click+=(o,args)=>{
// Without a name field the name passed in is returned unchanged, and without a parent picker
// parentId is returned unchanged.
var value=askName?nameBox.Text.Trim():name;
// An empty trimmed name leaves the dialog open.
if(askName&&value.Length==0){
MessageBox.Show(window,"Введите название подразделения.");nameBox.Focus();return;}
result=new StructureInput{Name=value,ParentId=askParent?((StructureOption)parentBox.SelectedItem).Id:parentId};
window.DialogResult=true;
};cancel.Click+=(o,args)=>window.DialogResult=false;
window.Loaded+=(o,args)=>{if(nameBox!=null){nameBox.Focus();nameBox.SelectAll();}else parentBox.Focus();};
// Both Cancel and closing the window leave result null.
return window.ShowDialog()==true?result:null;
}}}
