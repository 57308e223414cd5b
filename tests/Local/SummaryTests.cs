/*
 * Tests for the act summary: ActStatistics.Build counts violation rows, groups repeats and lists
 * high and critical rows, and ActSuggestionApply.Apply turns those statistics into conclusion and
 * proposal drafts. Acts are built in memory from Defaults rows, so no files are touched. The later
 * tests run Generate several times on one act, to check that drafts follow changed findings while
 * edited and manual items survive and the returned change count stays right.
 */
using System;
using System.Linq;
using ProductionControl.Local;
using Xunit;

namespace ProductionControl.Tests.Local
{
    public class SummaryTests
    {
        /// <summary>
        /// Catalog id written three ways in the first test (upper case in braces, plain, and again
        /// plain), so grouping must treat them as one id.
        /// </summary>
        const string G = "1c9e8a52-7b1f-4d0e-9a3b-2f6d5c4b3a21";

        /// <summary>
        /// Starts from Defaults.NewRow so unset fields keep their defaults; a row with null text
        /// and no norm counts as empty and gets no number.
        /// </summary>
        static ActRow R(string text, string risk = null, string catalog = null, string group = null, string catalogText = null)
        {
            var row = Defaults.NewRow();
            row.Description = text; row.RiskLevel = risk; row.CatalogId = catalog; row.RepeatGroup = group; row.CatalogText = catalogText;
            return row;
        }

        /// <summary>
        /// Rows keep the order given, which sets their numbers in the statistics and in the drafts'
        /// "№" lists.
        /// </summary>
        static Act A(params ActRow[] rows)
        {
            var act = Defaults.NewAct();
            foreach (var row in rows) act.Rows.Add(row);
            return act;
        }

        [Fact]
        public void StatisticsCountRepeatsAndRiskLists()
        {
            // No description but a norm: this row takes number 2, so the next violation is number
            // 3.
            var normOnly = R(null); normOnly.Norm = "n";
            // Counted rows in order are 1, 2 (norm only), 3 to 8; the Defaults.NewRow() between
            // them is empty and gets no number, so "Лестница" is 7 and "Проход" is 8.
            var act = A(R("Нет огнетушителя.", "High"), normOnly, R("нет  ОГНЕТУШИТЕЛЯ", "critical"),
                R("Кабель без изоляции", catalog: "{" + G.ToUpperInvariant() + "}"), R("Повреждён кабель", catalog: G, catalogText: "Кабель"),
                R("Оголён кабель", catalog: G), Defaults.NewRow(), R("Лестница", catalog: G, group: "Проходы"), R("Проход", group: "проходы!"));
            // Expected groups: 4, 5 and 6 share the catalog id, 1 and 3 match once case, doubled
            // spaces and the end mark are ignored, and 7 and 8 share the group name despite case
            // and "!". Row 7 also has the catalog id, yet goes to "Проходы".
            var s = ActStatistics.Build(act);

            // A norm-only row takes a number but is no violation; an empty row takes neither.
            Assert.Equal(7, s.TotalCount);
            // Catalog ids group across case and braces, explicit groups win over the catalog, ties go by first row.
            Assert.Equal(new[] { "Кабель", "Нет огнетушителя.", "Проходы" }, s.Groups.Select(g => g.Label));
            // Order: the largest group first, then the two-row groups by their first row (1 before
            // 7). The label comes from the catalog text or group name if there is one, otherwise
            // from the first row's text.
            Assert.Equal(new[] { "4 5 6", "1 3", "7 8" }, s.Groups.Select(g => string.Join(" ", g.RowNumbers)));
            // Risk levels match without regard to case: "High" lands here, "critical" in the
            // critical list.
            Assert.Equal(new[] { 1 }, s.HighRows.Select(r => r.Number));
            Assert.Equal(new[] { 3 }, s.CriticalRows.Select(r => r.Number));
            // Building twice from the same act must give the same fingerprint, since a stored
            // fingerprint is compared against a fresh one.
            Assert.Equal(s.Fingerprint, ActStatistics.Build(act).Fingerprint);

            // Turning risk off empties both risk lists, and the fingerprint has to change too, so
            // that drafts depending on risk are regenerated.
            act.RiskEnabled = false;
            var off = ActStatistics.Build(act);
            Assert.Empty(off.HighRows);
            Assert.Empty(off.CriticalRows);
            Assert.NotEqual(s.Fingerprint, off.Fingerprint);
        }

        static string[] Keys(System.Collections.Generic.IEnumerable<ActTextItem> items)
        {
            return items.Select(i => i.OriginKey).ToArray();
        }

        // As SummaryDrafts.Generate: Apply, then the findings' fingerprint is stored on the act.
        static int Generate(Act act)
        {
            // Apply returns how many draft items it added, changed or removed; the stored
            // fingerprint then marks the summary as up to date with the rows.
            var changed = ActSuggestionApply.Apply(act);
            act.SummaryFingerprint = ActStatistics.Build(act).Fingerprint;
            return changed;
        }

        [Fact]
        public void GenerateDraftsByDirectionWithRepeatAndCriticalProposals()
        {
            // Rows 1, 3 and 4 fall under fire safety and row 2 under electrical safety; rows 1 and
            // 3 repeat, and row 1 is critical.
            var act = A(R("Нет огнетушителя", "Critical"), R("Кабель без изоляции"), R("нет огнетушителя."), R("Пожарный щит пуст"));
            // Six changes: two direction conclusions and four proposals.
            Assert.Equal(6, Generate(act));

            Assert.Equal(new[] { "direction:Пожарная безопасность", "direction:Электробезопасность" }, Keys(act.ConclusionItems));
            // The repeated finding appears once; items are joined by ";" and a line break, and the
            // last one ends with a period.
            Assert.Equal("Нет огнетушителя;" + Environment.NewLine + "Пожарный щит пуст.", act.ConclusionItems[0].Text);
            Assert.Equal("Электробезопасность", act.ConclusionItems[1].Direction);
            Assert.Equal(new[] { "action:remedy", "action:recurrence", "action:verification", "risk:critical" }, Keys(act.ProposalItems));
            // The recurrence proposal cites the repeated rows by number.
            Assert.Contains("№ 1, 3,", act.ProposalItems[1].Text);
            Assert.Contains("№ 1, до", act.ProposalItems[3].Text);
            Assert.Contains("Пожарный щит пуст.", act.Conclusions);
            Assert.Contains(act.ProposalItems[3].Text, act.Recommendations);
        }

        [Fact]
        public void SecondGenerateKeepsManualEditsAndDropsOutdatedDrafts()
        {
            // References are kept so these rows can be taken out, and the first one changed, after
            // the first Generate.
            ActRow first = R("Нет огнетушителя", "Critical"), cable = R("Кабель без изоляции"), board = R("Пожарный щит пуст");
            var act = A(first, cable, R("нет огнетушителя."), board);
            Generate(act);
            // Kept to prove that a regenerated draft is updated in place rather than replaced.
            var fire = act.ConclusionItems[0];
            act.ConclusionItems[1].Text = "Мой вывод";
            // Changing only the deadline is enough for the item to count as edited.
            act.ProposalItems[1].Deadline = "01.06";
            act.ProposalItems.Add(new ActTextItem { Text = "Ручное" });

            // Now only rows 1 and 2 remain, both the same finding, with no risk, so the
            // fingerprint must differ from the stored one.
            act.Rows.Remove(cable); act.Rows.Remove(board); first.RiskLevel = "";
            Assert.NotEqual(act.SummaryFingerprint, ActStatistics.Build(act).Fingerprint);
            // Unedited drafts follow the findings, edited ones stay even when no longer generated, manual items stay.
            Assert.Equal(2, Generate(act));
            Assert.Same(fire, act.ConclusionItems[0]);
            Assert.Equal(new[] { "Нет огнетушителя.", "Мой вывод" }, act.ConclusionItems.Select(i => i.Text));
            // The edited recurrence proposal keeps its place and text, though the repeat is now
            // rows 1 and 2; the manual item without OriginKey stays last.
            Assert.Equal(new[] { "action:remedy", "action:recurrence", "action:verification", null }, Keys(act.ProposalItems));
            Assert.Contains("№ 1, 3,", act.ProposalItems[1].Text);
            // A second run on unchanged findings must change nothing.
            Assert.Equal(0, Generate(act));

            // With no violations left, only the edited and manual items remain.
            act.Rows.Clear();
            // The unedited fire conclusion, remedy proposal and verification proposal are removed:
            // three changes.
            Assert.Equal(3, Generate(act));
            Assert.Equal(new[] { "Мой вывод" }, act.ConclusionItems.Select(i => i.Text));
            Assert.Equal(new[] { "01.06", null }, act.ProposalItems.Select(i => i.Deadline));
        }
    }
}
