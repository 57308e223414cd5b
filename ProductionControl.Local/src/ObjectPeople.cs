/*
 * Splits each inspection object's combined Responsible text into ResponsibleName and
 * ResponsiblePosition once, guarded by ResponsibleMigrated, and on every call rebuilds Responsible
 * from those two fields.
 */
using System;
using System.Linq;

#nullable enable

namespace ProductionControl.Local;

/// <summary>Normalizes the per-object responsible grouping in one model mutation.</summary>
internal static class ObjectPeople
{
    /// <summary>Splits responsible person and position exactly once.</summary>
    internal static void Apply(Act act)
    {
        if (act.InspectionObjects == null)
        {
            return;
        }
        foreach (var obj in act.InspectionObjects.Where(o => o != null))
        {
            if (!obj.ResponsibleMigrated)
            {
                obj.LegacyResponsible = obj.Responsible;
                // Only the first dash separator splits, so "A — B — C" gives position "B — C";
                // text without one becomes the whole name.
                var parts = (obj.Responsible ?? "").Split([" — ", " – ", " - "], 2, StringSplitOptions.None);
                obj.ResponsibleName = parts[0];
                obj.ResponsiblePosition = parts.Length > 1 ? parts[1] : "";
                obj.ResponsibleMigrated = true;
            }
            // Blank parts are dropped, so an empty position leaves just the name.
            obj.Responsible = string.Join(" — ", new[] { obj.ResponsibleName, obj.ResponsiblePosition }.Where(s => !string.IsNullOrWhiteSpace(s)));
        }
    }
}
