/*
 * Exercises the local act lifecycle. It covers numbering new acts per year, the number counters
 * and their manual sequence, moving acts to the trash and back, rollback when saving fails, and
 * finding the newest finished release. Most tests run inside a DataFolder and reload with
 * Store.Load to check what was actually saved. NewAct numbers an act before inserting it at the
 * front, so numbering sees the acts that existed before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ProductionControl.Local;
using Xunit;

namespace ProductionControl.Tests.Local
{
    public class ActLifecycleTests
    {
        static readonly int Year = DateTime.Today.Year;

        // As Documents.New: a new act is numbered, then inserted first.
        static Act NewAct(AppState state, string number = null)
        {
            var act = Defaults.NewAct();
            act.Number = number;
            ActNumbering.Assign(state, act);
            state.Acts.Insert(0, act);
            return act;
        }

        [Fact]
        public void NewActsAreNumberedInTurnForTheirYear()
        {
            using (new DataFolder())
            {
                var state = Store.Load();
                // Numbers take the form sequence/year and start at 1.
                Assert.Equal("1/" + Year, NewAct(state).Number);
                Assert.Equal("2/" + Year, NewAct(state).Number);
                // A number set in advance is kept as it is.
                Assert.Equal("№ 7", NewAct(state, "№ 7").Number);
                var old = Defaults.NewAct();
                old.Date = "05.03.2024";
                // An act dated in another year gets the first number of that year's own sequence,
                // whatever the current year's count.
                ActNumbering.Assign(state, old);
                Assert.Equal("1/2024", old.Number);
            }
        }

        [Fact]
        public void SetNextStartsAManualSequenceThatActNumbersNoLongerRaise()
        {
            using (new DataFolder())
            {
                var state = Store.Load();
                NewAct(state, "АБ-9/" + Year);
                // The prefixed number in use, ending in 9, still moves the next number to 10.
                Assert.Equal(10, ActNumberSequence.Next(state, Year));
                // SetNext lowers the next number to 3 although 9 is taken, and from then on
                // existing act numbers no longer push it up.
                ActNumberSequence.SetNext(state, Year, 3);
                Assert.Equal(3, ActNumberSequence.Next(state, Year));
                Assert.Equal("3/" + Year, NewAct(state).Number);
                Store.Save(state);
                // After a save and reload, the single counter keeps the manual flag and 3 as its
                // last number.
                var counter = Store.Load().ActNumberCounters.Single();
                Assert.True(counter.ManualSequence);
                Assert.Equal(3, counter.LastNumber);
                // Year 10000 and a next number of 0 are both refused.
                Assert.Throws<ArgumentOutOfRangeException>(() => ActNumberSequence.SetNext(state, 10000, 1));
                Assert.Throws<ArgumentOutOfRangeException>(() => ActNumberSequence.SetNext(state, Year, 0));
            }
        }

        [Fact]
        public void CountersCatchUpWithUsedNumbersMergeByYearAndRefuseBadValues()
        {
            // Built in memory without Store.Load; this test never saves.
            var state = new AppState { Acts = new System.Collections.ObjectModel.ObservableCollection<Act>() };
            // Two counters for the same year; numbering merges them into one.
            state.ActNumberCounters = new List<ActNumberCounter> { new ActNumberCounter { Year = Year, LastNumber = 2 }, new ActNumberCounter { Year = Year, LastNumber = 4 } };
            NewAct(state, "12/" + Year);
            // The act numbered 12 is above both counters (2 and 4), so the next act gets 13.
            Assert.Equal("13/" + Year, NewAct(state).Number);
            Assert.Single(state.ActNumberCounters);

            state.ActNumberCounters[0].LastNumber = int.MaxValue;
            // Next returns a long, so int.MaxValue + 1 is reported without wrapping, but numbering
            // a new act at that point throws InvalidOperationException.
            Assert.Equal(int.MaxValue + 1L, ActNumberSequence.Next(state, Year));
            Assert.Throws<InvalidOperationException>(() => NewAct(state));

            // A null counter, a counter for year 0 and one with a negative last number are each
            // rejected as damaged data.
            foreach (var bad in new[] { null, new ActNumberCounter { Year = 0 }, new ActNumberCounter { Year = Year, LastNumber = -1 } })
            {
                state.ActNumberCounters = new List<ActNumberCounter> { bad };
                Assert.Throws<InvalidDataException>(() => NewAct(state));
            }
        }

        [Fact]
        public void DeletedActGoesToTheTrashKeepsItsNumberTakenAndIsRestoredFirst()
        {
            using (new DataFolder())
            {
                var state = Store.Load();
                var first = NewAct(state);
                var last = NewAct(state);
                var typed = NewAct(state, "5/" + Year);
                // typed is the newest act, at index 0; deleting it leaves the other two in order
                // and saves it to DeletedActs.
                ActTrash.Delete(state, typed);
                Assert.Equal(new[] { last, first }, state.Acts);
                Assert.Equal(typed.Id, Store.Load().DeletedActs.Single().Id);
                // The trashed act's number is remembered, so it is not handed out again.
                Assert.Equal("6/" + Year, NewAct(state).Number);
                // An act already in the trash cannot be deleted a second time.
                Assert.Throws<InvalidOperationException>(() => ActTrash.Delete(state, typed));

                // RestoreLast puts the act back at the front and saves the emptied trash; once the
                // trash is empty it returns null.
                Assert.Same(typed, ActTrash.RestoreLast(state));
                Assert.Same(typed, state.Acts[0]);
                Assert.Empty(Store.Load().DeletedActs);
                Assert.Null(ActTrash.RestoreLast(state));
            }
        }

        [Fact]
        public void FailedSaveRollsDeletionAndRestoreBack()
        {
            using (var data = new DataFolder())
            {
                var state = Store.Load();
                var first = NewAct(state);
                var second = NewAct(state);
                var trashed = Defaults.NewAct();
                // Set directly so RestoreLast has something to bring back.
                state.DeletedActs = new List<Act> { trashed };
                // A file where the Data folder should be makes every save fail.
                Directory.CreateDirectory(data.Folder);
                File.WriteAllText(data.Data, "");
                Assert.ThrowsAny<IOException>(() => ActTrash.Delete(state, first));
                // After each failed save, Acts and DeletedActs are exactly as they were before the
                // call.
                Assert.Equal(new[] { second, first }, state.Acts);
                Assert.Equal(new[] { trashed }, state.DeletedActs);
                Assert.ThrowsAny<IOException>(() => ActTrash.RestoreLast(state));
                Assert.Equal(new[] { second, first }, state.Acts);
                Assert.Equal(new[] { trashed }, state.DeletedActs);
            }
        }

        [Fact]
        public void LatestGivesTheNewestFinishedReleaseOrNull()
        {
            using (var data = new DataFolder())
            {
                var act = Defaults.NewAct();
                // An act with no releases yet gives null.
                Assert.Null(SavedAct.Latest(act));
                string document = Path.Combine(data.Folder, "act.docx");
                Directory.CreateDirectory(data.Folder);
                foreach (string text in new[] { "первый", "второй" })
                {
                    File.WriteAllText(document, text);
                    ReleaseSnapshot.Save(act, document);
                    // The pause makes the second release later than the first.
                    Thread.Sleep(20);
                }
                // Releases are kept per act under Data/releases/<act id>.
                string releases = Path.Combine(data.Data, "releases", act.Id);
                // A later unfinished folder and a later folder without act.docx are both passed over.
                Directory.CreateDirectory(Path.Combine(releases, "99991231-000000-000-x.pending"));
                File.WriteAllText(Path.Combine(releases, "99991231-000000-000-x.pending", "act.docx"), "черновик");
                Directory.CreateDirectory(Path.Combine(releases, "99991231-000000-000-y"));
                // Latest still returns the second real release.
                Assert.Equal("второй", File.ReadAllText(SavedAct.Latest(act)));

                // A failed release leaves no folder behind.
                Assert.Throws<FileNotFoundException>(() => ReleaseSnapshot.Save(act, Path.Combine(data.Folder, "нет.docx")));
                // The two real releases plus the two folders made above; the failed save added
                // none.
                Assert.Equal(4, Directory.GetDirectories(releases).Length);
            }
        }
    }
}
