/*
 * Deletes the selected org unit's branch after confirmation and offers a one-step restore of the
 * latest deletion. After either change the tree is refreshed and the state is saved, directly
 * through Store when no act is open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace ProductionControl.Local{
internal static class StructureDelete{
/// <summary>
/// Holds only the most recent removal. A new deletion replaces it, so earlier deletions can no
/// longer be restored.
/// </summary>
static StructureRemoval last;
internal static void Delete(UiContext ui){
var unit=ui.SelectedUnit;if(unit==null){
MessageBox.Show(ui.Window,"Выберите подразделение в списке слева.");return;}
if(MessageBox.Show(ui.Window,
"Удалить «"+unit.Name+"» и дочерние ветви из дерева?\nПроверки, нарушения и записанные в них названия сохранятся.",
"Удаление подразделения",MessageBoxButton.YesNo,MessageBoxImage.Question)!=MessageBoxResult.Yes)return;
try{last=StructureService.RemoveBranch(ui.State,unit);ui.SelectedUnit=null;
ui.Find<Button>("RestoreUnit").Visibility=Visibility.Visible;ui.NavFingerprint=null;
UiChanges.Mark(ui);Navigation.Refresh(ui);if(ui.Current==null)Store.Save(ui.State);else Saving.Save(ui,false);
}catch(Exception ex){ErrorLog.Write(ex,"StructureDelete");
MessageBox.Show(ui.Window,ex.Message,"Не удалось удалить подразделение");}
}
internal static void Restore(UiContext ui){
// If Restore throws, last stays set and the button stays visible, so the user can try again.
if(last==null)return;try{last.Restore(ui.State);last=null;
ui.Find<Button>("RestoreUnit").Visibility=Visibility.Collapsed;ui.NavFingerprint=null;
UiChanges.Mark(ui);Navigation.Refresh(ui);if(ui.Current==null)Store.Save(ui.State);else Saving.Save(ui,false);
}catch(Exception ex){ErrorLog.Write(ex,"StructureDelete");
MessageBox.Show(ui.Window,ex.Message,"Не удалось восстановить подразделение");}
}}}
