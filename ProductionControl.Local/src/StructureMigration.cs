/*
 * Upgrades loaded state to StructureVersion 1 by giving each act lacking a UnitId the Id of a root
 * unit named like its Division. Roots are matched by trimmed name, ignoring case; a missing one is
 * created and reused for later acts. Once the version is set, later calls only ensure Units is
 * non-null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

#nullable enable

namespace ProductionControl.Local;

/// <summary>One transaction-owned mutation that adopts legacy act division strings as canonical IDs.</summary>
public static class StructureMigration
{
    /// <summary>Translates missing act structure references once per loaded state.</summary>
    public static void Normalize(AppState state)
    {
        if (state == null)
            throw new ArgumentNullException("state");
        if (state.Units == null)
            state.Units = new System.Collections.ObjectModel.ObservableCollection<OrgUnit>();
        if (state.StructureVersion >= 1)
            return;
        var roots = new Dictionary<string, OrgUnit>(StringComparer.OrdinalIgnoreCase);
        foreach (var root in state.Units.Where(u => u != null && string.IsNullOrEmpty(u.ParentId)))
        {
            // With duplicate root names the first unit found wins.
            if (!string.IsNullOrWhiteSpace(root.Name) && !roots.ContainsKey(root.Name.Trim()))
                roots.Add(root.Name.Trim(), root);
        }
        if (state.Acts != null)
        {
            foreach (var act in state.Acts)
            {
                // Acts that already have a UnitId or have no Division are left as they are.
                if (act == null || !string.IsNullOrWhiteSpace(act.UnitId)
                    || string.IsNullOrWhiteSpace(act.Division))
                    continue;
                string name = act.Division.Trim();
                OrgUnit unit;
                // Example: Divisions " Shop 1" and "shop 1" with no such root share one new unit
                // named "Shop 1".
                if (!roots.TryGetValue(name, out unit))
                {
                    unit = new OrgUnit
                    {
                        Id = Guid.NewGuid().ToString("D"),
                        Name = name
                    };
                    state.Units.Add(unit);
                    roots.Add(name, unit);
                }
                act.UnitId = unit.Id;
            }
        }
        state.StructureVersion = 1;
    }
}
