/*
 * Fills the metadata panel's suggestion drop-downs from values already used in the state's acts,
 * in the organization structure and in commission presets, so editors can pick earlier entries
 * instead of retyping them.
 */
using System.Linq;
using System.Windows.Controls;

namespace ProductionControl.Local
{
    internal static class MetadataHistory
    {
        internal static void Refresh(MetadataContext context)
        {
            var acts = context.Ui.State.Acts.Where(act=>act!=null).ToList();
            // The four fixed inspection kinds come first, then each act's display kind; Distinct
            // keeps first occurrences and the list is not sorted, so the fixed kinds keep their
            // order at the top.
            context.Find<ComboBox>("InspectionTypeEditor").ItemsSource=new[]{"Плановая","Внеплановая","Комплексная","Целевая"}.Concat(acts.Select(InspectionKind.Display)).Where(value=>!string.IsNullOrWhiteSpace(value)).Distinct().ToList();
            var units=context.Ui.State.Units==null?new OrgUnit[0]:context.Ui.State.Units.Where(unit=>unit!=null).ToArray();
            // Units with no parent count as organizations here, while units with a parent feed the
            // division list below.
            context.Find<ComboBox>("OrganizationEditor").ItemsSource=acts.Select(act=>act.Organization).Concat(units.Where(unit=>string.IsNullOrWhiteSpace(unit.ParentId)).Select(unit=>unit.Name)).Where(value=>!string.IsNullOrWhiteSpace(value)).Distinct().OrderBy(value=>value).ToList();
            context.Find<ComboBox>("DivisionEditor").ItemsSource=acts.Select(act=>act.Division).Concat(units.Where(unit=>!string.IsNullOrWhiteSpace(unit.ParentId)).Select(unit=>unit.Name)).Where(value=>!string.IsNullOrWhiteSpace(value)).Distinct().OrderBy(value=>value).ToList();
            // Acts without a commission list fall back to their single commissioners string. Each
            // member string is split on semicolons and line breaks, trimmed and de-duplicated, so
            // "A; B\nC" yields A, B and C.
            var history=acts.SelectMany(act=>act.Commissions==null?new[]{act.Commissioners??""} :act.Commissions.Where(group=>group!=null).Select(group=>group.Members??"")).Concat(context.Ui.State.CommissionPresets.Select(preset=>preset.Members??"")).SelectMany(value=>value.Split(new[]{';','\r','\n'},System.StringSplitOptions.RemoveEmptyEntries)).Select(value=>value.Trim()).Where(value=>value.Length>0).Distinct().OrderBy(value=>value).ToList();
            context.Find<ComboBox>("InspectorHistory").ItemsSource=history;
        }
    }

}
