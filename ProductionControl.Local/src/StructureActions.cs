/*
 * Connects the structure toolbar buttons and the F2 key in the navigation tree to the add, rename,
 * move, delete and restore actions. It also builds the context menu for an org unit. Those actions
 * read their target from ui.SelectedUnit, not from a parameter.
 */
using System.Windows;
using System.Windows.Controls;
using ProductionControl.Domain;
namespace ProductionControl.Local{
public static class StructureActions{
public static void Wire(UiContext ui){
ui.Find<Button>("AddUnit").Click+=(s,e)=>StructureCreate.Add(ui);
ui.Find<Button>("RenameUnit").Click+=(s,e)=>StructureCreate.Rename(ui);
ui.Find<Button>("MoveUnit").Click+=(s,e)=>StructureMove.Move(ui);
ui.Find<Button>("DeleteUnit").Click+=(s,e)=>StructureDelete.Delete(ui);
ui.Find<Button>("RestoreUnit").Click+=(s,e)=>StructureDelete.Restore(ui);
// Restore stays hidden until a branch deletion makes it visible.
ui.Find<Button>("RestoreUnit").Visibility=Visibility.Collapsed;
ui.Find<TreeView>("NavTree").PreviewKeyDown+=(s,e)=>{
if(e.Key!=System.Windows.Input.Key.F2)return;
var item=ui.Find<TreeView>("NavTree").SelectedItem as TreeViewItem;
// F2 renames only when the selected tree item carries an OrgUnit in its Tag, and the key is then
// marked handled.
var unit=item==null?null:item.Tag as OrgUnit;if(unit==null)return;
ui.SelectedUnit=unit;StructureCreate.Rename(ui);e.Handled=true;
};
}
public static ContextMenu UnitMenu(UiContext ui,OrgUnit unit){
var menu=new ContextMenu{FontSize=16};
var newIn=new MenuItem{Header="＋ Новая проверка этой ветви"};
// Only this item passes the unit directly. The other items first set ui.SelectedUnit so the shared
// actions work on the clicked unit.
newIn.Click+=(s,e)=>Documents.New(ui,unit);menu.Items.Add(newIn);
var include=new MenuItem{Header="Включить в открытую проверку"};
include.Click+=(s,e)=>{ui.SelectedUnit=unit;StructureScopeAction.Include(ui);};
menu.Items.Add(include);
menu.Items.Add(new Separator());
var add=new MenuItem{Header="＋ Дочернее подразделение"};
add.Click+=(s,e)=>{ui.SelectedUnit=unit;StructureCreate.Add(ui);};menu.Items.Add(add);
var rename=new MenuItem{Header="Переименовать · F2"};
rename.Click+=(s,e)=>{ui.SelectedUnit=unit;StructureCreate.Rename(ui);};menu.Items.Add(rename);
var move=new MenuItem{Header="Перенести"};
move.Click+=(s,e)=>{ui.SelectedUnit=unit;StructureMove.Move(ui);};menu.Items.Add(move);
var delete=new MenuItem{Header="Удалить ветвь"};
delete.Click+=(s,e)=>{ui.SelectedUnit=unit;StructureDelete.Delete(ui);};
menu.Items.Add(delete);return menu;
}}}
