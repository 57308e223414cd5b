/*
 * Fills the act sheet's header text blocks and the two approval checkboxes from the current act,
 * and does nothing when no act is open. Each line joins only its non-blank parts with a middle
 * dot.
 */
using System.Linq;
using System.Windows.Controls;
namespace ProductionControl.Local{
public static class SheetHeader{
public static void Update(UiContext ui){
var act=ui.Current;
if(act==null)return;
var objects=act.InspectionObjects==null?"":string.Join("; ",
act.InspectionObjects.Where(item=>!string.IsNullOrWhiteSpace(item.Name)).Select(item=>item.Name));
// Named inspection objects take the place of the site in the location line. With Organization "A",
// a blank Division, no objects and Site "S", the summary reads "A · S".
var location=new[]{act.Organization,act.Division,string.IsNullOrWhiteSpace(objects)?act.Site:objects};
ui.Find<TextBlock>("ObjectSummary").Text=string.Join(" · ",location.Where(s=>!string.IsNullOrWhiteSpace(s)));
// An all-blank location falls back to a fixed caption, so the block is never empty.
if(ui.Find<TextBlock>("ObjectSummary").Text.Length==0)
ui.Find<TextBlock>("ObjectSummary").Text="Общие нарушения";
ui.Find<TextBlock>("ActDate").Text=string.IsNullOrWhiteSpace(act.Date)?"":"Дата акта: "+act.Date;
var inspection=new[]{InspectionCaption.Period(act),InspectionKind.Display(act),
act.InspectionDirections};
ui.Find<TextBlock>("InspectionSummary").Text=string.Join(" · ",inspection.Where(s=>!string.IsNullOrWhiteSpace(s)));
ui.Find<TextBlock>("ActName").Text=act.Title+(string.IsNullOrWhiteSpace(act.Number)?"":" · № "+act.Number);
ui.Find<TextBlock>("ActHeaderBrief").Text=string.Join(" · ",new[]{string.IsNullOrWhiteSpace(act.Number)?"Без номера":"№ "+act.Number,
act.Date,"Сведения об акте"}.Where(value=>!string.IsNullOrWhiteSpace(value)));
ui.Find<CheckBox>("ApprovalToggle").IsChecked=act.ShowApproval;
ui.Find<CheckBox>("AgreementToggle").IsChecked=act.ShowAgreement;
}}}
