/*
 * Copies an imported row's text fields and critical flag onto an existing act row. Risk level,
 * object and repeat group are copied only when the import row reports HasLogicFields. Otherwise
 * the target keeps its current values for those three.
 */
namespace ProductionControl.Local {
    internal static class XlsxRowApply {
        internal static void Apply(XlsxImportRow source, ActRow target) {
            target.Description = source.Description;
            target.Norm = source.Norm;
            target.Category = source.Category;
            target.Recommendation = source.Recommendation;
            target.Deadline = source.Deadline;
            target.Responsible = source.Responsible;
            target.Critical = source.Critical;
            if (source.HasLogicFields) { target.RiskLevel = source.RiskLevel; target.ObjectId = source.ObjectId; target.RepeatGroup = source.RepeatGroup; }
        }
    }
}
