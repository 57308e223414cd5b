/*
 * Converts a risk cell to an internal code: the Russian captions map to Low, Medium, High and
 * Critical, ignoring case and surrounding spaces. Both spellings of "not assessed" map to an empty
 * string. Any other text goes to RiskLevels.Normalize, and an ArgumentException from it becomes an
 * InvalidDataException with a user-facing message.
 */
using System;
using System.IO;
namespace ProductionControl.Local
{
    internal static class XlsxRisk
    {
        internal static string Parse(string value)
        {
            string text = (value ?? "").Trim();
            if (string.Equals(text, "Не оценён", StringComparison.OrdinalIgnoreCase)
                || string.Equals(text, "Не оценен", StringComparison.OrdinalIgnoreCase)) return "";
            string[] captions = { "Низкий", "Средний", "Высокий", "Критический" };
            string[] codes = { "Low", "Medium", "High", "Critical" };
            for (int i = 0; i < captions.Length; i++) if (string.Equals(text, captions[i], StringComparison.OrdinalIgnoreCase)) return codes[i];
            try { return RiskLevels.Normalize(text); } catch (ArgumentException) { throw new InvalidDataException("В столбце «Риск» укажите Низкий, Средний, Высокий, Критический или оставьте ячейку пустой."); }
        }
    }
}
