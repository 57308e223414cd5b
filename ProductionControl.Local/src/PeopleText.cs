using System;
using System.Collections.ObjectModel;
using System.Linq;
using ProductionControl.Local;

#nullable enable

namespace ProductionControl.Local;

/// <summary>Converts multiline people text without changing the legacy field format.</summary>
public static class PeopleText
{
    /// <summary>Parses one `Full name — position` line per entry; a comma is not a separator.</summary>
    public static ObservableCollection<ActSignatory> Parse(string? text)
    {
        var people = new ObservableCollection<ActSignatory>();
        // Both \r and \n split, and empty entries are discarded, so blank lines add no people.
        foreach (var raw in (text ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            // Hyphens without surrounding spaces do not split. Everything after the first
            // separator becomes Position.
            var p = raw.Split(new[] { " — ", " – ", " - " }, 2, StringSplitOptions.None);
            people.Add(new ActSignatory
            {
                FullName = p[0].Trim(),
                Position = p.Length == 2 ? p[1].Trim() : ""
            });
        }
        return people;
    }

    /// <summary>Serializes only populated entries in display order.</summary>
    public static string Format(ObservableCollection<ActSignatory>? people)
    {
        // Organization is written as a third part, and Parse reads it back inside Position.
        // Entries whose parts are all blank are skipped.
        return people == null
            ? ""
            : string.Join(Environment.NewLine,
            people
            .Where(p => p != null)
            .Select(p => string.Join(" — ", new[] { p.FullName, p.Position, p.Organization }.Where(s => !string.IsNullOrWhiteSpace(s))))
            .Where(s => s.Length > 0));
    }
}
