/*
 * Returns the last non-blank " / "-separated segment, trimmed, so "A / B / " gives "B". Input
 * without the separator is returned untrimmed.
 */
using System;
using System.Linq;

namespace ProductionControl.Local
{
    internal static class WordDirection
    {
        internal static string Display(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return "";
            if (!value.Contains(" / ")) return value;
            var parts = value.Split(new[] { " / " }, StringSplitOptions.None);
            return parts.Select(part => part.Trim()).LastOrDefault(part => part.Length > 0) ?? "";
        }
    }
}
