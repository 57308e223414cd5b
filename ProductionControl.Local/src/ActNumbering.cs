/*
 * Issues act numbers of the form "N/YYYY" from per-year counters kept in AppState, and lets
 * callers read or override the next number for a year. Every entry point first calls Remember,
 * which rebuilds the counter list from the stored counters and from numbers already written in
 * acts, so a counter does not lag behind an existing act number. For a year flagged as manual, act
 * numbers are ignored and only the stored counter value counts; SetNext writes that value and sets
 * the flag. Assign changes both the act and the state, and saving them is left to the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ProductionControl.Local
{
    /// <summary>Выдаёт уникальный номер в формате «порядковый_номер/год»: 5/2026, 18/2026 и т. д.</summary>
    public static class ActNumbering
    {
        public static void Assign(AppState state, Act act)
        {
            // An act that already has a number keeps it, and no counter is advanced.
            if (!string.IsNullOrWhiteSpace(act.Number)) return;
            // Resyncs the counters first. For a year without a manual sequence, a number typed by
            // hand, such as 7/2026 while the counter holds 5, makes the next issued number 8/2026
            // instead of a duplicate 6/2026.
            Remember(state);
            var year = ActNumberFormat.Year(act);
            var counter = state.ActNumberCounters.FirstOrDefault(item => item.Year == year);
            if (counter == null)
            {
                counter = new ActNumberCounter { Year = year };
                state.ActNumberCounters.Add(counter);
            }
            // Checked before the increment, because incrementing int.MaxValue would wrap to a
            // negative number.
            if (counter.LastNumber == int.MaxValue)
                throw new InvalidOperationException("Счётчик номеров за этот год исчерпан. Укажите номер акта вручную.");
            counter.LastNumber++;
            // The year is padded to four digits, so year 26 would give "1/0026".
            act.Number = counter.LastNumber.ToString(CultureInfo.InvariantCulture) + "/" + year.ToString("0000", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Rebuilds ActNumberCounters as one counter per year, sorted by year, holding the largest
        /// known last number. Duplicate counters for a year collapse to their maximum, and a year
        /// is manual if any of its counters is flagged. A null counter list is treated as empty.
        /// </summary>
        public static void Remember(AppState state)
        {
            var calculated = new Dictionary<int, int>();
            var manualYears = new HashSet<int>();
            foreach (var counter in state.ActNumberCounters ?? new List<ActNumberCounter>())
            {
                // An invalid counter aborts the whole rebuild and leaves the list untouched,
                // because the list is reassigned only at the end.
                if (counter == null || counter.Year < 1 || counter.Year > 9999 || counter.LastNumber < 0)
                    throw new InvalidDataException("Повреждён счётчик номеров актов. Восстановите базу из резервной копии.");
                int known;
                // TryGetValue leaves known at 0 for a year not seen yet, and LastNumber is at
                // least 0 here, so the maximum is correct.
                calculated.TryGetValue(counter.Year, out known);
                calculated[counter.Year] = Math.Max(known, counter.LastNumber);
                if (counter.ManualSequence) manualYears.Add(counter.Year);
            }
            foreach (var act in state.Acts)
            {
                int year, number;
                // Acts whose number ActNumberFormat.Read cannot parse are skipped. Manual years
                // are skipped too, so a sequence lowered with SetNext is not pushed back up by
                // higher existing numbers.
                if (act == null || !ActNumberFormat.Read(act, out year, out number) || manualYears.Contains(year)) continue;
                int known;
                calculated.TryGetValue(year, out known);
                calculated[year] = Math.Max(known, number);
            }
            // New counter objects replace the old list, so references to earlier counters held
            // elsewhere stop reflecting the state.
            state.ActNumberCounters = calculated.OrderBy(pair => pair.Key).Select(pair => new ActNumberCounter
                { Year = pair.Key, LastNumber = pair.Value, ManualSequence = manualYears.Contains(pair.Key) }).ToList();
        }
    }

    /// <summary>
    /// Reads and overrides the next number per year. Both methods resync through Remember first, so
    /// even Next rewrites state.ActNumberCounters although it issues no number.
    /// </summary>
    public static class ActNumberSequence
    {
        /// <summary>Возвращает номер следующего выпуска для года без изменения состояния. 1/2026 → 2.</summary>
        public static long Next(AppState state, int year)
        {
            if (year < 1 || year > 9999) throw new ArgumentOutOfRangeException("year");
            ActNumbering.Remember(state);
            var counter = state.ActNumberCounters.FirstOrDefault(item => item.Year == year);
            // The value is widened to long, so a counter at int.MaxValue yields 2147483648 instead
            // of overflowing.
            return counter == null ? 1 : (long)counter.LastNumber + 1;
        }

        /// <summary>Задаёт номер следующего выпуска для года и помечает последовательность как ручную.</summary>
        public static void SetNext(AppState state, int year, int next)
        {
            if (year < 1 || year > 9999) throw new ArgumentOutOfRangeException("year");
            if (next < 1) throw new ArgumentOutOfRangeException("next");
            ActNumbering.Remember(state);
            var counter = state.ActNumberCounters.FirstOrDefault(item => item.Year == year);
            if (counter == null)
            {
                counter = new ActNumberCounter { Year = year };
                state.ActNumberCounters.Add(counter);
            }
            // Storing next - 1 lets Assign's increment produce exactly next. For example,
            // SetNext(state, 2026, 10) stores 9, and the next issued number is 10/2026.
            counter.LastNumber = next - 1;
            // The manual flag makes later Remember calls ignore act numbers for this year, so the
            // chosen value survives a resync.
            counter.ManualSequence = true;
        }
    }
}
