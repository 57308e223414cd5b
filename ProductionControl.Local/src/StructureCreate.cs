/*
 * Routes adding to the add panel, and renaming to the editor in edit mode for ui.SelectedUnit.
 */
using System.Windows;
using System.Windows.Controls;
namespace ProductionControl.Local{
internal static class StructureCreate{
internal static void Add(UiContext ui){StructureAddPanel.Show(ui);}
internal static void Rename(UiContext ui){
StructureEditor.Show(ui,ui.SelectedUnit,"edit");
}}}
