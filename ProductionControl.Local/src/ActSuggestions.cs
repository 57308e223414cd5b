/*
 * Produces suggested conclusion and proposal texts from an act's statistics snapshot.
 * FindingDrafts adds its items first. Proposals then follow a fixed order: remedy, recurrence
 * (only when some violation repeats), verification, and a work-stop item when risk is enabled and
 * critical rows exist. Each item carries an origin key that later merges use to match it with
 * items already in the act.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProductionControl.Local
{
    public class ActSuggestionSet
    {
        public List<ActTextItem> Conclusions { get; set; }
        public List<ActTextItem> Proposals { get; set; }
        public string Fingerprint { get; set; }
    }

    public static class ActSuggestions
    {
        public static ActSuggestionSet Build(Act act) { return Build(ActStatistics.Build(act)); }

        public static ActSuggestionSet Build(ActStatisticsSnapshot snapshot)
        {
            if (snapshot == null) throw new ArgumentNullException("snapshot");
            var result = new ActSuggestionSet { Conclusions = new List<ActTextItem>(), Proposals = new List<ActTextItem>(), Fingerprint = snapshot.Fingerprint };
            // An act with no rows gets empty lists but still carries the fingerprint.
            if (snapshot.TotalCount == 0) return result;

            FindingDrafts.Add(result, snapshot);

            result.Proposals.Add(GeneratedText.Create("action:remedy", "", "Обеспечить устранение выявленных и указанных в акте проверки нарушений требований безопасности."));
            // Collects the row numbers of every group with more than one row, removes duplicates
            // and sorts them. For example, groups {2,5} and {3,7} give "пунктах № 2, 3, 5, 7".
            var repeatedRows = snapshot.Groups.Where(group => group.Count > 1).SelectMany(group => group.RowNumbers).Distinct().OrderBy(number => number).ToList();
            if (repeatedRows.Count > 0)
                result.Proposals.Add(GeneratedText.Create("action:recurrence", "", "Разработать мероприятия по устранению причин повторяющихся нарушений, указанных в пунктах № " + string.Join(", ", repeatedRows) + ", и предупреждению их повторения."));
            result.Proposals.Add(GeneratedText.Create("action:verification", "", "Проверить устранение выявленных нарушений и подготовить информацию о выполнении мероприятий с подтверждающими материалами."));
            // This key carries the "risk:" prefix that ActSuggestionApply.RefreshRisk selects on.
            if (snapshot.RiskEnabled && snapshot.CriticalRows.Count > 0)
                result.Proposals.Add(GeneratedText.Create("risk:critical", "", "Немедленно запретить работы, связанные с нарушениями, указанными в пунктах № " + string.Join(", ", snapshot.CriticalRows.Select(row => row.Number).OrderBy(number => number)) + ", до устранения опасных условий. Проверить выполнение мер до возобновления работ."));
            return result;
        }
    }
}
