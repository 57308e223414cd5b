using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Xml.Serialization;
using ProductionControl.Local;

namespace ProductionControl.Local
{
/// <summary>Stable local values used independently of a localized statistical label.</summary>
public static class RiskLevels
{
    /// <summary>Returns one of the four stable values, or an empty unchecked value.</summary>
    public static string Normalize(string value)
    {
        // Blank means unassessed and returns "".
        if (string.IsNullOrWhiteSpace(value))
        {
            return "";
        }
        // Matching trims and ignores case, but the canonical casing is returned.
        foreach (string item in new[] { "Low", "Medium", "High", "Critical" })
        {
            if (string.Equals(value.Trim(), item, StringComparison.OrdinalIgnoreCase))
            {
                return item;
            }
        }
        // Any other value throws, which also stops Caption and the statistics projection.
        throw new ArgumentException("Неизвестный уровень риска: " + value, "value");
    }

    /// <summary>Russian display value kept outside the model and statistics pipeline.</summary>
    public static string Caption(string value)
    {
        switch (Normalize(value))
        {
            case "Low": return "Низкий";
            case "Medium": return "Средний";
            case "High": return "Высокий";
            case "Critical": return "Критический";
            // Reached only for blank input, since other unknown values have already thrown.
            default: return "Не оценён";
        }
    }
}
}
