using System;
using System.Collections.Generic;
using System.Linq;

#nullable enable

namespace ProductionControl.Local;

/// <summary>Canonical bindings between adjacent point subheadings and text rows.</summary>
public static class ObjectHeadings
{
    /// <summary>Inserts a unique subheading immediately before its exact ordered block.</summary>
    public static ObjectHeading Insert(Act act, string? beforeRowId, string? objectId)
    {
        // Migrate first so ObjectHeadings is never null below.
        Migrate(act);
        // One heading per object, compared case-insensitively: a repeat call returns the existing
        // heading and ignores beforeRowId.
        var existing = act.ObjectHeadings.FirstOrDefault(h => string.Equals(h.ObjectId, objectId, StringComparison.OrdinalIgnoreCase));
        if (existing != null)
        {
            return existing;
        }

        var heading = new ObjectHeading
        {
            Id = Guid.NewGuid().ToString(),
            BeforeRowId = beforeRowId,
            ObjectId = objectId
        };
        // The new heading goes before the first heading anchored strictly later than its target,
        // so it lands after headings sharing the same anchor. Rows [a,b,c], headings at a and c,
        // insert before b: target 1, a=0, c=2, so insertAt = 1.
        int insertAt = act.ObjectHeadings.Count;
        var ordered = act.Rows.Select(r => r.Id).ToList();
        // A null anchor means the end of the act. An anchor not among the rows gives -1 and sorts
        // first.
        int target = beforeRowId == null ? ordered.Count : ordered.IndexOf(beforeRowId);
        for (int i = 0; i < act.ObjectHeadings.Count; i++)
        {
            string? anchor = act.ObjectHeadings[i].BeforeRowId;
            int position = anchor == null ? ordered.Count : ordered.IndexOf(anchor);
            if (position > target)
            {
                insertAt = i;
                break;
            }
        }

        act.ObjectHeadings.Insert(insertAt, heading);
        Sync(act);
        return heading;
    }

    /// <summary>Moves one text row into the block of <paramref name="objectId"/>; the other rows keep their objects.</summary>
    public static void Assign(Act act, ActRow row, string? objectId)
    {
        // A heading before the row gives it the object, and one before the next row keeps the
        // row's old object for the rows after it. Consolidate then merges the repeated headings.
        Sync(act);
        int index = act.Rows.IndexOf(row);
        if (index + 1 < act.Rows.Count && !act.ObjectHeadings.Any(h => h.BeforeRowId == act.Rows[index + 1].Id))
        {
            act.ObjectHeadings.Add(new ObjectHeading { Id = Guid.NewGuid().ToString(), BeforeRowId = act.Rows[index + 1].Id, ObjectId = row.ObjectId });
        }
        act.ObjectHeadings.Add(new ObjectHeading { Id = Guid.NewGuid().ToString(), BeforeRowId = row.Id, ObjectId = objectId });
        Sync(act);
        Consolidate(act);
    }

    /// <summary>Moves rows intact until every occupied object is contiguous.</summary>
    /// <param name="act">Active act.</param>
    /// <returns>True when the global order changed.</returns>
    public static bool Consolidate(Act act)
    {
        Migrate(act);
        // Null and empty ObjectId count as one object. If no object has two headings, the rows are
        // taken as already contiguous.
        int objectCount = act.ObjectHeadings.Select(h => h.ObjectId ?? "").Distinct(StringComparer.OrdinalIgnoreCase).Count();
        if (objectCount == act.ObjectHeadings.Count)
        {
            return false;
        }

        var headingsByRow = act.ObjectHeadings
            .Where(h => h.BeforeRowId != null)
            .ToLookup(h => h.BeforeRowId!);
        var keys = new List<string>();
        var groups = new Dictionary<string, List<ActRow>>(StringComparer.OrdinalIgnoreCase);
        var firstHeading = new Dictionary<string, ObjectHeading>(StringComparer.OrdinalIgnoreCase);
        // Rows before any anchored heading fall into the "" group, which has no heading of its
        // own.
        string current = "";
        foreach (ActRow row in act.Rows.ToList())
        {
            // When several headings share one row, the last sets the group, but each new object
            // still records its first heading.
            foreach (ObjectHeading heading in headingsByRow[row.Id])
            {
                current = heading.ObjectId ?? "";
                if (!groups.ContainsKey(current))
                {
                    groups[current] = [];
                    keys.Add(current);
                    firstHeading[current] = heading;
                }
            }
            if (!groups.ContainsKey(current))
            {
                groups[current] = [];
                keys.Add(current);
            }
            groups[current].Add(row);
        }

        // Occupied subheadings without text still need a stable display group.
        foreach (ObjectHeading heading in act.ObjectHeadings.Where(h => h.BeforeRowId == null))
        {
            current = heading.ObjectId ?? "";
            if (!groups.ContainsKey(current))
            {
                groups[current] = [];
                keys.Add(current);
                firstHeading[current] = heading;
            }
        }

        // Groups keep the order in which they first appear, and rows keep their relative order
        // inside a group.
        List<ActRow> ordered = keys.SelectMany(k => groups[k]).ToList();
        // Move keeps the same row instances in the observable collection. After step i, the first
        // i+1 positions match ordered.
        for (int i = 0; i < ordered.Count; i++)
        {
            if (!ReferenceEquals(act.Rows[i], ordered[i]))
            {
                act.Rows.Move(act.Rows.IndexOf(ordered[i]), i);
            }
        }

        // Rebuilt with only the first heading per object, so duplicate headings are dropped.
        act.ObjectHeadings.Clear();
        foreach (string key in keys)
        {
            if (!firstHeading.TryGetValue(key, out ObjectHeading? heading))
            {
                continue;
            }
            // Anchors at the first row of this group or of any later group. It is null, meaning
            // the end of the act, when no rows follow.
            heading.BeforeRowId = keys.Skip(keys.IndexOf(key)).SelectMany(k => groups[k]).Select(r => r.Id).FirstOrDefault();
            act.ObjectHeadings.Add(heading);
        }
        Sync(act);
        return true;
    }

    /// <summary>Removes a subheading without deleting the text rows that followed it.</summary>
    public static void Remove(Act act, ObjectHeading heading)
    {
        Migrate(act);
        // The following rows are not deleted. Sync gives them the object of the preceding heading.
        act.ObjectHeadings.Remove(heading);
        Sync(act);
    }

    /// <summary>Moves an anchored subheading before the text block that follows its current anchor.</summary>
    /// <param name="act">Active act.</param>
    /// <param name="row">Removed text row.</param>
    public static void BeforeDelete(Act act, ActRow row)
    {
        Migrate(act);
        // Must run while the row is still in Rows. For the last row the anchor becomes null,
        // meaning the end.
        int index = act.Rows.IndexOf(row);
        string? nextRowId = index + 1 < act.Rows.Count ? act.Rows[index + 1].Id : null;
        foreach (ObjectHeading heading in act.ObjectHeadings.Where(h => h.BeforeRowId == row.Id))
        {
            heading.BeforeRowId = nextRowId;
        }
    }

    /// <summary>Creates one subheading from the initial text-row object when no headings exist.</summary>
    public static bool Migrate(Act? act)
    {
        // Runs only while ObjectHeadings is null. An existing list, even an empty one, is left
        // untouched.
        if (act == null || act.ObjectHeadings != null)
        {
            return false;
        }
        act.ObjectHeadings = [];
        string? previous = null;
        foreach (ActRow row in act.Rows ?? [])
        {
            if (row == null)
            {
                continue;
            }
            // An ObjectId that names no inspection object is treated as the general group (null).
            string? normalized = act.InspectionObjects?.Any(o => o.Id == row.ObjectId) == true ? row.ObjectId : null;
            // A heading is added only when the object changes between consecutive rows, so
            // interleaved objects yield repeated headings for Consolidate to merge.
            if (normalized != previous)
            {
                act.ObjectHeadings.Add(new ObjectHeading
                {
                    Id = Guid.NewGuid().ToString(),
                    BeforeRowId = row.Id,
                    ObjectId = normalized
                });
                previous = normalized;
            }
        }
        return act.ObjectHeadings.Count > 0;
    }

    /// <summary>Heading caption used by the editor and Word generators.</summary>
    public static string Caption(Act act, ObjectHeading heading)
    {
        var obj = act.InspectionObjects.FirstOrDefault(o => o.Id == heading.ObjectId);
        // Blank name or division parts are dropped, and an unknown or null object gets the fixed
        // general caption.
        return obj == null ? "Общие нарушения" : string.Join(" · ", new[] { obj.Name, obj.Division }.Where(s => !string.IsNullOrWhiteSpace(s)));
    }

    /// <summary>Subheadings anchored before <paramref name="beforeRowId"/>.</summary>
    public static List<ObjectHeading> At(Act act, string? beforeRowId)
    {
        Migrate(act);
        // A null beforeRowId selects the headings placed after the last row.
        return act.ObjectHeadings.Where(h => h.BeforeRowId == beforeRowId).ToList();
    }

    /// <summary>Restores the existing per-row Word binding from local headings.</summary>
    public static void Sync(Act act)
    {
        Migrate(act);
        string? objectId = null;
        var headingsByRow = act.ObjectHeadings
            .Where(h => h.BeforeRowId != null)
            .ToLookup(h => h.BeforeRowId!);
        // Each row takes the object of the last heading anchored at or before it. Rows before the
        // first anchored heading get null, and null-anchored headings affect no row.
        foreach (ActRow row in act.Rows)
        {
            foreach (ObjectHeading heading in headingsByRow[row.Id])
            {
                objectId = heading.ObjectId;
            }
            row.ObjectId = objectId;
        }
    }
}
