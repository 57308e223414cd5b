/*
 * Rewrites point-number references in an act's conclusion and proposal items after the numbered
 * rows change. Apply gets the old and new ordered lists of numbered row IDs and runs Rewrite on
 * each item's Text and OriginText. Rewrite finds numbers after a form of «пункт», expands ranges,
 * and maps each old 1-based number to the new position of the same row ID. LogicSync.Apply is
 * called after all items are updated.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using ProductionControl.Local;

#nullable enable

namespace ProductionControl.Local;

/// <summary>Write-time rewrite of numeric point references after numbered-row renumbering.</summary>
public static class PointReferenceUpdate
{
    /// <summary>Rewrites references in conclusion and proposal items from old to new point numbers.</summary>
    public static void Apply(Act act, List<string> previous, List<string> current)
    {
        var items = (act.ConclusionItems ?? new ObservableCollection<ActTextItem>())
            .Concat(act.ProposalItems ?? new ObservableCollection<ActTextItem>())
            .Where(i => i != null);
        foreach (ActTextItem item in items)
        {
            string updated = Rewrite(item.Text, previous, current);
            if (updated != item.Text && item.OriginalNumberedText == null)
            {
                // Keep the text as it was before its first renumbering.
                item.OriginalNumberedText = item.Text;
            }
            item.Text = updated;
            item.OriginText = Rewrite(item.OriginText, previous, current);
        }
        LogicSync.Apply(act);
    }

    /// <summary>Rewrites point number lists after `пункт(ы|а|у|...)` only.</summary>
    public static string Rewrite(string? text, List<string> previous, List<string> current)
    {
        if (string.IsNullOrEmpty(text))
        {
            // Null and empty text are returned as they are.
            return text!;
        }
        // The trailing lookahead rejects a number followed by another digit or a decimal part, so
        // "пункт 3.2" is left untouched.
        const string pattern =
            "(?<prefix>\\bпункт(?:ы|а|у|ов|ам|ами|ах|е)?\\s*:?\\s*№?\\s*)" +
            "(?<numbers>\\d+(?:(?:\\s*[,–-]\\s*|\\s+и\\s+)\\d+)*)" +
            "(?!\\d|[.,]\\d)";
        return Regex.Replace(text, pattern, match =>
        {
            string suffix = text.Substring(match.Index + match.Length);
            // A reference followed by words such as «статьи», «ГОСТ» or «приказа» points into
            // another document, so its numbers are kept.
            if (Regex.IsMatch(suffix, "^\\s*(?:статьи|правил|правила|норм|ГОСТ|ФНП|приказа|постановления|инструкции|договора|СП\\b|РД\\b)", RegexOptions.IgnoreCase))
            {
                return match.Value;
            }
            string numbers = match.Groups["numbers"].Value;
            // Expand ranges explicitly so comma-separated clause lists remain comma-separated.
            numbers = Regex.Replace(numbers, "(\\d+)\\s*[–-]\\s*(\\d+)", range =>
            {
                // A range like "1–3" becomes "1, 2, 3" only when 1 ≤ start ≤ end ≤ previous.Count;
                // anything else is kept and its numbers are mapped one by one below.
                if (!int.TryParse(range.Groups[1].Value, out int start)
                    || !int.TryParse(range.Groups[2].Value, out int end)
                    || start < 1 || end < start || end > previous.Count)
                {
                    return range.Value;
                }
                return string.Join(", ", Enumerable.Range(start, end - start + 1));
            });
            string updated = Regex.Replace(numbers, @"\d+", number =>
            {
                if (!int.TryParse(number.Value, out int oldValue)
                    || oldValue < 1 || oldValue > previous.Count)
                {
                    return number.Value;
                }
                // Example: previous [a, b, c], current [a, c]: "пункт 3" finds c at index 1 and
                // becomes "пункт 2", while "пункт 2" (b) gets the removal marker; numbers beyond
                // previous.Count stay unchanged.
                int target = current.IndexOf(previous[oldValue - 1]);
                // A removed target is reported visibly instead of retaining a stale number.
                return target >= 0 ? (target + 1).ToString() : "[ссылка на удалённое нарушение]";
            });
            return match.Groups["prefix"].Value + updated;
        }, RegexOptions.IgnoreCase);
    }
}
