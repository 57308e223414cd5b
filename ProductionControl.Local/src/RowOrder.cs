using System;
using System.Collections.Generic;
using System.Linq;
using ProductionControl.Local;

#nullable enable

namespace ProductionControl.Local;

/// <summary>Derives the one authoritative renumbering order from the act itself.</summary>
public static class RowOrder
{
    // Reapply is stateless at call sites; this narrow guard prevents notification recursion.
    static readonly HashSet<Act> Updating = [];

    /// <summary>Numbered rows: rows with printable content, in act order.</summary>
    public static List<ActRow> Numbered(Act act)
    {
        return act?.Rows == null
            ? []
            : act.Rows.Where(r => r != null && WordRowContent.HasContent(r, act.RiskEnabled)).ToList();
    }

    /// <summary>Updates the numbered order from current rows, even after a direct mutation.</summary>
    public static bool Apply(Act act)
    {
        if (act == null || act.Rows == null || !Updating.Add(act))
        {
            return false;
        }
        try
        {
            // Headings are migrated, synced and grouped before numbering, so point numbers follow
            // the consolidated order.
            bool objectsChanged = ObjectHeadings.Migrate(act);
            ObjectHeadings.Sync(act);
            bool consolidated = ObjectHeadings.Consolidate(act);
            // Without a stored order, all row ids stand in as the previous list, including rows
            // that have no printed content.
            var previous = act.NumberedRowIds
                ?? act.Rows.Select(r => r.Id).ToList();
            var current = Numbered(act).Select(r => r.Id).ToList();
            // References are rewritten only when the numbered sequence actually differs.
            bool changed = !previous.SequenceEqual(current);
            if (changed)
            {
                PointReferenceUpdate.Apply(act, previous, current);
            }
            act.NumberedRowIds = current;
            return objectsChanged || consolidated || changed;
        }
        finally
        {
            // Releases the guard even when a step throws.
            Updating.Remove(act);
        }
    }
}
