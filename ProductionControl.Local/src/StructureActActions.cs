/*
 * Builds the right-click menu for an act in the structure tree, with items to open it, open its
 * latest saved Word file, open its details or delete it.
 */
using System.Windows;
using System.Windows.Controls;
namespace ProductionControl.Local{
internal static class StructureActActions{
internal static ContextMenu Menu(UiContext ui,Act act){
var menu=new ContextMenu{FontSize=16};
var open=new MenuItem{Header="Открыть проверку"};
open.Click+=(s,e)=>Documents.Open(ui,act);menu.Items.Add(open);
var saved=new MenuItem{Header="Открыть сохранённый Word",
IsEnabled=SavedAct.Latest(act)!=null};
// The path is looked up again on click, and nothing happens when it is null.
saved.Click+=(s,e)=>{var path=SavedAct.Latest(act);
if(path!=null)ExportOpen.Show(path,ui.Find<TextBlock>("BottomStatus"));};
menu.Items.Add(saved);
var meta=new MenuItem{Header="Сведения о проверке"};
meta.Click+=(s,e)=>{Documents.Open(ui,act);
// The details panel is expanded only if opening actually made this act current.
if(ui.Current==act)ui.Find<Expander>("MetadataExpander").IsExpanded=true;};
menu.Items.Add(meta);
menu.Items.Add(new Separator());
var delete=new MenuItem{Header="Удалить акт…"};
delete.Click+=(s,e)=>ActDeletion.Delete(ui,act);menu.Items.Add(delete);
return menu;
}}}
