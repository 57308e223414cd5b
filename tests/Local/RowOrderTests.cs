/*
 * Tests RowOrder, which numbers only the rows with printable content, remembers that numbering,
 * and, when it changes, rewrites point references in the act's conclusion and proposal texts.
 * PointReferenceUpdate.Rewrite maps each referenced number through the previous and current lists
 * of numbered row ids. Apply returns true only when it renumbered something, so a second call with
 * nothing moved changes no text. Also covered are the grouping of legacy acts that have no
 * headings, and RiskLevels' normalisation.
 */
using System;
using System.Linq;
using ProductionControl.Local;
using Xunit;

namespace ProductionControl.Tests.Local
{
    public class RowOrderTests
    {
        /// <summary>
        /// Text that replaces a reference to a row that no longer exists.
        /// </summary>
        const string Removed = "[ссылка на удалённое нарушение]";

        /// <summary>An act as Documents.Open holds it; an empty text gives a fresh Defaults.NewRow.</summary>
        internal static Act ActWith(params string[] texts)
        {
            var act = Defaults.NewAct();
            foreach (string text in texts)
            {
                var row = Defaults.NewRow();
                // An empty text gives a null Description, the state of a freshly added row.
                row.Description = text == "" ? null : text;
                act.Rows.Add(row);
            }
            ActLogicMigration.Normalize(act);
            return act;
        }

        /// <summary>
        /// Row descriptions in list order, for comparing the result of moves.
        /// </summary>
        static string Order(Act act) { return string.Join(" ", act.Rows.Select(r => r.Description)); }

        [Fact]
        public void TypingIntoAFreshRowNumbersItAndShiftsPointReferences()
        {
            // The empty middle row is not numbered, so a is point 1 and b is point 2.
            var act = ActWith("a", "", "b");
            RowOrder.Apply(act);
            Assert.Equal(new[] { "a", "b" }, RowOrder.Numbered(act).Select(r => r.Description));
            act.ConclusionItems.Add(new ActTextItem { Text = "Нарушения по пунктам 1-2 устранить" });
            act.ProposalItems.Add(new ActTextItem { Text = "См. пункт № 2", OriginText = "пункт 2" });

            // Typing into the middle row numbers it: a stays 1, "новый" becomes 2 and b becomes 3.
            // The range "1-2" no longer covers contiguous points, so it is written as the list "1,
            // 3".
            act.Rows[1].Description = "новый";
            Assert.True(RowOrder.Apply(act));
            Assert.Equal("Нарушения по пунктам 1, 3 устранить", act.ConclusionItems[0].Text);
            Assert.Equal("См. пункт № 3", act.ProposalItems[0].Text);
            // OriginalNumberedText keeps the proposal text as it was before the rewrite, while
            // OriginText is rewritten like Text.
            Assert.Equal("См. пункт № 2", act.ProposalItems[0].OriginalNumberedText);
            Assert.Equal("пункт 3", act.ProposalItems[0].OriginText);
            // Recommendations is built from the proposal items, so it picks up the rewritten
            // number.
            Assert.Equal("См. пункт № 3", act.Recommendations);
            // Nothing moved since: no second rewrite.
            Assert.False(RowOrder.Apply(act));
            Assert.Equal("См. пункт № 3", act.ProposalItems[0].Text);
        }

        [Fact]
        public void DeletedOrMovedRowsRewriteReferencesAndTheDeletedRowsHeadingMovesOn()
        {
            var act = ActWith("a", "b", "c", "d", "e");
            var x = new InspectionObject { Name = "Цех" };
            act.InspectionObjects.Add(x);
            ObjectHeadings.Insert(act, act.Rows[1].Id, x.Id);
            RowOrder.Apply(act);
            act.ConclusionItems.Add(new ActTextItem { Text = "пункты 1, 2 и 4" });

            // RowDelete.Delete: BeforeDelete, then the removal, then Mark.
            ActRow b = act.Rows[1];
            // BeforeDelete runs before the removal so that b's heading passes to the next row, c,
            // and c, d and e keep object x.
            ObjectHeadings.BeforeDelete(act, b);
            act.Rows.Remove(b);
            RowOrder.Apply(act);
            // Before the deletion the points were a=1, b=2, d=4. After it, b is replaced by the
            // removed marker and d becomes 3.
            Assert.Equal("пункты 1, " + Removed + " и 3", act.ConclusionItems[0].Text);
            Assert.Equal(new[] { null, x.Id, x.Id, x.Id }, act.Rows.Select(r => r.ObjectId));

            // RowMenu.Move: one up inside the object, between rows that carry no heading.
            act.ConclusionItems[0].Text = "пункт 3, пункт 4";
            // Moves e above d. Point 3 (d) becomes 4 and point 4 (e) becomes 3, so the two
            // references swap.
            act.Rows.Move(3, 2);
            RowOrder.Apply(act);
            Assert.Equal("a c e d", Order(act));
            Assert.Equal("пункт 4, пункт 3", act.ConclusionItems[0].Text);
            Assert.Equal(new[] { null, x.Id, x.Id, x.Id }, act.Rows.Select(r => r.ObjectId));
        }

        [Fact]
        public void OnlyPointReferencesToThisActAreRewritten()
        {
            var previous = new[] { "a", "b", "c" }.ToList();
            var current = new[] { "c", "a" }.ToList();
            // The previous numbering is a=1, b=2, c=3. The current one is c=1, a=2, and b is gone.
            Func<string, string> rewrite = text => PointReferenceUpdate.Rewrite(text, previous, current);
            Assert.Equal("Пункт 2", rewrite("Пункт 1"));
            // The range 1–3 is expanded to one entry per point: a becomes 2, b the removed marker
            // and c becomes 1.
            Assert.Equal("пункты: 2, " + Removed + ", 1", rewrite("пункты: 1–3"));
            Assert.Equal("пунктов 2 и 1", rewrite("пунктов 1 и 3"));
            // A subsection number such as 3.2, and point 7, which the previous list does not have,
            // are both left as they are.
            Assert.Equal("пункт 3.2 и пункт 7", rewrite("пункт 3.2 и пункт 7"));
            // A point followed by a number of another document is not a reference to this act's
            // rows, so it is left unchanged.
            Assert.Equal("пункт 1 приказа № 3", rewrite("пункт 1 приказа № 3"));
            // A number without the word for a point is never touched.
            Assert.Equal("в 3 местах", rewrite("в 3 местах"));
            Assert.Null(rewrite(null));
        }

        [Fact]
        public void OpeningALegacyActGroupsInterleavedObjectsAndRenumbers()
        {
            var act = ActWith("a", "b", "c", "d");
            // With no headings, the act is treated as legacy: the rows carry interleaved
            // ObjectIds, and one of those ids names no object.
            act.ObjectHeadings = null;
            var x = new InspectionObject { Name = "X" };
            var y = new InspectionObject { Name = "Y" };
            act.InspectionObjects.Add(x);
            act.InspectionObjects.Add(y);
            act.Rows[0].ObjectId = x.Id;
            act.Rows[1].ObjectId = y.Id;
            act.Rows[2].ObjectId = x.Id;
            act.Rows[3].ObjectId = "нет такого";
            act.NumberedRowIds = act.Rows.Select(r => r.Id).ToList();
            act.ConclusionItems.Add(new ActTextItem { Text = "пункты 2, 3" });

            // Apply groups the rows by object in the order each object first appears (X, then Y).
            // The row with an unknown id becomes general and goes last, and one heading is made
            // per group, including a null one for the general rows.
            Assert.True(RowOrder.Apply(act));
            Assert.Equal("a c b d", Order(act));
            Assert.Equal(new[] { x.Id, x.Id, y.Id, null }, act.Rows.Select(r => r.ObjectId));
            Assert.Equal(new[] { x.Id, y.Id, null }, act.ObjectHeadings.Select(h => h.ObjectId));
            // b and c were points 2 and 3. In the new order "a c b d", c is 2 and b is 3, so the
            // two numbers swap.
            Assert.Equal("пункты 3, 2", act.ConclusionItems[0].Text);
        }

        [Fact]
        public void PrintableContentDecidesNumbersAndRiskCountsOnlyWhileOn()
        {
            // Apart from a, the rows have only a norm, only a photo, only a risk level, and a
            // description made of spaces.
            var act = ActWith("a", "", "", "", "");
            act.Rows[1].Norm = "ППР п. 5";
            act.Rows[2].Photos.Add(new PhotoEntry { Id = "p" });
            act.Rows[3].RiskLevel = "High";
            act.Rows[4].Description = "  ";
            // A description of only spaces is not printable content, so four of the five rows are
            // numbered.
            Assert.Equal(4, RowOrder.Numbered(act).Count);
            act.RiskEnabled = false;
            // Once risk is turned off, a risk level alone no longer earns a number.
            Assert.Equal(3, RowOrder.Numbered(act).Count);
            Assert.DoesNotContain(act.Rows[3], RowOrder.Numbered(act));
        }

        [Fact]
        public void RiskLevelsNormalizeToFourValuesAndRefuseOthers()
        {
            // Normalize trims and ignores case, and null becomes "". Caption maps a blank level to
            // the caption for an unassessed risk.
            Assert.Equal("High", RiskLevels.Normalize(" high "));
            Assert.Equal("", RiskLevels.Normalize(null));
            Assert.Equal("Критический", RiskLevels.Caption("CRITICAL"));
            Assert.Equal("Не оценён", RiskLevels.Caption(" "));
            // Only the four codes are accepted; a caption given in place of a code is refused with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => RiskLevels.Normalize("Высокий"));
        }
    }
}
