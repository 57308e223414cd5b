/*
 * Summarizes an act's finding rows for reports and generated text. StatisticProjection.Rows
 * supplies each source ActRow paired with its ActStatisticRow, and Build groups the pairs into
 * repeat groups by RowRepeatIdentity.Key. Groups are sorted by size descending, then by their
 * first row number. High and critical lists are filled only when risk is enabled, and a
 * fingerprint over the rows and the risk flag lets callers detect whether the figures changed.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;

namespace ProductionControl.Local
{
    /// <summary>
    /// Flat, display-ready copy of one finding row. Number is the position quoted in generated text
    /// such as "пунктах № 2, 5".
    /// </summary>
    public class ActStatisticRow
    {
        public string RowId { get; set; }
        public int Number { get; set; }
        public string Description { get; set; }
        public string Direction { get; set; }
        public string ObjectId { get; set; }
        public string ObjectName { get; set; }
        public string RiskLevel { get; set; }
    }

    public static class ActStatistics
    {
        public static ActStatisticsSnapshot Build(Act act)
        {
            var source = StatisticProjection.Rows(act);

            // A null act counts as risk-enabled.
            var riskEnabled = act == null || act.RiskEnabled;
            var groups = new List<ActViolationGroup>();
            // Keys are compared ordinally, so keys that differ only in case form separate groups.
            foreach (var repeatGroup in source.GroupBy(item => RowRepeatIdentity.Key(item.Source), StringComparer.Ordinal))
            {
                var first = repeatGroup.First();
                // For catalog-based groups the label comes from the first row that has catalog
                // text, falling back to the first row. A leading row with blank catalog text
                // therefore does not blank the label.
                if (repeatGroup.Key.StartsWith("catalog:", StringComparison.Ordinal))
                    first = repeatGroup.FirstOrDefault(item => !string.IsNullOrWhiteSpace(item.Source.CatalogText)) ?? first;
                groups.Add(
                    new ActViolationGroup
                    {
                        Key = repeatGroup.Key,
                        Label = RowRepeatIdentity.Label(first.Source),
                        Direction = string.Join(", ", repeatGroup.Select(item => item.Result.Direction.Trim())
                            .Where(value => value.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase)),
                        Count = repeatGroup.Count(),
                        RowNumbers = repeatGroup.Select(item => item.Result.Number).ToList(),
                        ObjectNames = repeatGroup.Select(item => item.Result.ObjectName.Trim())
                            .Where(value => value.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToList()
                    });
            }

            return new ActStatisticsSnapshot
            {
                TotalCount = source.Count,
                RiskEnabled = riskEnabled,
                Rows = source.Select(item => item.Result).ToList(),
                Groups = groups
                    .OrderByDescending(group => group.Count)
                    .ThenBy(group => group.RowNumbers[0])
                    .ToList(),
                HighRows = source.Where(item => riskEnabled && item.Result.RiskLevel == "High").Select(item => item.Result).ToList(),
                CriticalRows = source.Where(item => riskEnabled && item.Result.RiskLevel == "Critical").Select(item => item.Result).ToList(),
                Fingerprint = StatisticsFingerprint.Build(source, riskEnabled)
            };
        }
    }

    /// <summary>
    /// Plain result object. ActSuggestions.Build reads TotalCount, Groups, CriticalRows and
    /// RiskEnabled from it and copies Fingerprint.
    /// </summary>
    public class ActStatisticsSnapshot
    {
        public int TotalCount { get; set; }
        public bool RiskEnabled { get; set; }
        public List<ActViolationGroup> Groups { get; set; }
        public List<ActStatisticRow> Rows { get; set; }
        public List<ActStatisticRow> HighRows { get; set; }
        public List<ActStatisticRow> CriticalRows { get; set; }
        public string Fingerprint { get; set; }
    }
}
