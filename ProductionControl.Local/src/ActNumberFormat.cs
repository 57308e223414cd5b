/*
 * Reads the sequence number and year out of an act's number text. When the number has no "/yyyy"
 * part, the year comes from the act's date, or from today if the date cannot be parsed.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
namespace ProductionControl.Local
{
    internal static class ActNumberFormat
    {
        internal static int Year(Act act)
        {
            DateTime value;
            // Only the three listed formats count as valid. "05.03.2024" and "2024-03-05" both
            // give 2024, while unparseable or empty text gives the current year.
            return DateTime.TryParseExact((act.Date ?? "").Trim(), new[] { "dd.MM.yyyy", "d.M.yyyy", "yyyy-MM-dd" },
                CultureInfo.InvariantCulture, DateTimeStyles.None, out value) ? value.Year : DateTime.Today.Year;
        }
        internal static bool Read(Act act, out int year, out int number)
        {
            year = Year(act); number = 0;
            // Accepts an optional "№", an optional non-digit prefix ending in a dash or space,
            // 1–10 digits and an optional "/yyyy". For example, "№ ПК-7/2023" gives number 7 and
            // year 2023.
            Match match = Regex.Match((act.Number ?? "").Trim(), @"^(?:№\s*)?(?:[^\d]+[-\s])?(?<number>[0-9]{1,10})(?:/(?<year>[0-9]{4}))?$", RegexOptions.CultureInvariant);
            // Zero, or ten digits beyond the int range, fail here and return false.
            if (!match.Success || !int.TryParse(match.Groups["number"].Value, out number) || number <= 0) return false;
            if (match.Groups["year"].Success) year = int.Parse(match.Groups["year"].Value, CultureInfo.InvariantCulture);
            // An explicit "/0000" year makes the result false.
            return year > 0 && year <= 9999;
        }
    }
}
