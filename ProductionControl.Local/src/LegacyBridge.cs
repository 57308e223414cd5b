using System.Collections.Generic;
using System.Linq;

namespace ProductionControl.Local
{
    internal static class LegacyBridge
    {
        /// <summary>
        /// Builds the act's domain revision with one violation per row, at once, so a row with a
        /// bad id or a null photo throws here. Returns the act's own rows in act order.
        /// </summary>
        internal static List<ActRow> Rows(Act act)
        {
            var revision = LegacyRevision.Build(act);
            var rows = act.Rows.ToList();
            // Indexes start at 1, because an id of 0 marks a new entity in the domain.
            for (var index = 0; index < rows.Count; index++) revision.Cases.Add(LegacyViolation.Build(rows[index], revision, index + 1));
            return rows;
        }
    }
}
