/*
 * Builds statistic rows from RowOrder.Numbered, pairing each ActStatisticRow with its source
 * ActRow so StatisticsFingerprint can read both.
 */
using System.Collections.Generic;
using System.Linq;
using ProductionControl.Local;

#nullable enable

namespace ProductionControl.Local;

/// <summary>Single predicate and order shared by summary actions and report fingerprints.</summary>
internal static class StatisticProjection
{
    /// <summary>Returns act-visible rows in full report order; statistical flags select actions.</summary>
    internal static List<StatisticSourceRow> Rows(Act act)
    {
        var rows = new List<StatisticSourceRow>();
        if (act?.Rows == null)
        {
            return rows;
        }
        var numbered = RowOrder.Numbered(act);
        // Rows with a blank description are skipped but still use up a number, because Number is
        // the position in the numbered list: if the second of three rows is skipped, the others
        // get 1 and 3.
        for (int index = 0; index < numbered.Count; index++)
        {
            ActRow row = numbered[index];
            if (row == null || string.IsNullOrWhiteSpace(row.Description))
            {
                continue;
            }
            // An empty ObjectId matches no object and yields an empty ObjectName; a blank object
            // Name falls back to Division.
            InspectionObject? heading = act.InspectionObjects == null ? null
                : act.InspectionObjects.FirstOrDefault(item => item != null && !string.IsNullOrEmpty(row.ObjectId) && item.Id == row.ObjectId);
            string? objectName = heading == null
                ? ""
                : (!string.IsNullOrWhiteSpace(heading.Name) ? heading.Name : heading.Division);
            // RiskLevels.Normalize turns blank into empty and throws ArgumentException for any
            // value other than Low, Medium, High or Critical, which stops the whole projection.
            rows.Add(new StatisticSourceRow
            {
                Source = row,
                Result = new ActStatisticRow
                {
                    RowId = row.Id,
                    Number = index + 1,
                    Description = row.Description,
                    Direction = row.Category ?? "",
                    ObjectId = row.ObjectId,
                    ObjectName = objectName ?? "",
                    RiskLevel = RiskLevels.Normalize(row.RiskLevel)
                }
            });
        }
        return rows;
    }
}
