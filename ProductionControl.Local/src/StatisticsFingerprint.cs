/*
 * Hashes statistic rows and the risk-enabled flag into an uppercase hex SHA-256 string, so a
 * change to any listed field or to row order changes the result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using ProductionControl.Local;

#nullable enable

namespace ProductionControl.Local;

/// <summary>SHA-256 fingerprint over length-prefixed statistic row fields.</summary>
internal static class StatisticsFingerprint
{
    internal static string Build(IEnumerable<StatisticSourceRow> rows, bool riskEnabled)
    {
        var canonical = new StringBuilder(riskEnabled ? "risk:on;" : "risk:off;");
        foreach (var item in rows)
        {
            string[] fields = new[]
            {
                item.Result.Number.ToString(CultureInfo.InvariantCulture),
                item.Result.RowId, item.Result.Description, item.Result.Direction,
                item.Result.ObjectId, item.Result.ObjectName, item.Result.RiskLevel,
                item.Source.RepeatGroup, item.Source.CatalogId, item.Source.CatalogText
            };
            foreach (string field in fields)
            {
                string safe = field ?? "";
                // Length prefixes keep field boundaries unambiguous: "ab","c" encode as "2:ab1:c"
                // and "a","bc" as "1:a2:bc"; null and empty both become "0:".
                canonical.Append(safe.Length.ToString(CultureInfo.InvariantCulture)).Append(':').Append(safe);
            }
        }
        using (SHA256 hash = SHA256.Create())
        {
            // BitConverter gives dash-separated byte pairs; removing the dashes leaves 64 hex
            // characters.
            return BitConverter.ToString(hash.ComputeHash(Encoding.UTF8.GetBytes(canonical.ToString()))).Replace("-", "");
        }
    }
}
