using System;

#nullable enable

namespace ProductionControl.Local;

/// <summary>Identifies repeated subjects without depending on the numbered report sequence.</summary>
internal static class RowRepeatIdentity
{
    /// <summary>Stable key identifying the repeated subject of a row.</summary>
    internal static string Key(ActRow row)
    {
        // Explicit group wins; then the catalog entry; then the normalized description.
        var explicitGroup = ActTextNormalization.Normalize(row.RepeatGroup);
        // The prefixes keep explicit, catalog and text keys from colliding when their values
        // coincide.
        if (explicitGroup.Length > 0)
        {
            return "explicit:" + explicitGroup;
        }
        if (!string.IsNullOrWhiteSpace(row.CatalogId))
        {
            // A parseable GUID is reformatted so casing and braces do not split one catalog entry
            // into two keys.
            return "catalog:" + (Guid.TryParse(row.CatalogId, out Guid canon)
                ? canon.ToString("D")
                : row.CatalogId.Trim().ToLowerInvariant());
        }
        var textKey = ActTextNormalization.Normalize(row.Description);
        // Falls back to the raw lowercased text when normalization leaves nothing.
        return textKey.Length > 0 ? "text:" + textKey : "literal:" + (row.Description ?? "").Trim().ToLowerInvariant();
    }

    /// <summary>Result label preserves the user's explicit grouping text.</summary>
    internal static string Label(ActRow row)
    {
        // Same test as Key, so an explicit group label matches an explicit group key.
        if (ActTextNormalization.Normalize(row.RepeatGroup).Length > 0)
        {
            return row.RepeatGroup.Trim();
        }
        // A catalog row with blank CatalogText is labelled by its Description.
        return !string.IsNullOrWhiteSpace(row.CatalogId) && !string.IsNullOrWhiteSpace(row.CatalogText)
            ? row.CatalogText.Trim()
            : (row.Description ?? "").Trim();
    }
}
