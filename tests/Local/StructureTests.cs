/*
 * Tests StructureService, which edits the organisation tree kept in AppState.Units as a flat list
 * linked by ParentId. Its operations are adding, renaming, moving with cycle checks, and removing
 * a branch with a way to restore it. Its first call also adopts the free-text Division values of
 * existing acts, only once, as recorded by StructureVersion.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ProductionControl.Local;
using Xunit;

namespace ProductionControl.Tests.Local
{
    public class StructureTests
    {
        /// <summary>
        /// Lists units in list order as "Name" or "Name&lt;ParentName"; First throws when a
        /// ParentId names no unit.
        /// </summary>
        static string Names(AppState state)
        {
            return string.Join(" ", state.Units.Select(u => u.Name + (u.ParentId == null ? "" : "<" + state.Units.First(p => p.Id == u.ParentId).Name)));
        }

        [Fact]
        public void AddPlacesTheUnitUnderAnExistingParent()
        {
            var state = new AppState();
            // The name is trimmed, and a blank parent id in the third call counts as no parent.
            var plant = StructureService.Add(state, "  Завод ", null);
            StructureService.Add(state, "Цех", plant.Id);
            StructureService.Add(state, "Склад", " ");
            Assert.Equal("Завод Цех<Завод Склад", Names(state));
            // A blank name and an unknown parent are both refused, and the failed calls add no
            // unit.
            Assert.Throws<ArgumentException>(() => StructureService.Add(state, " ", null));
            Assert.Throws<ArgumentException>(() => StructureService.Add(state, "X", "нет"));
            Assert.Equal(3, state.Units.Count);
        }

        [Fact]
        public void RenameTrimsAndRefusesBlankOrUnknown()
        {
            var state = new AppState();
            var unit = StructureService.Add(state, "Цех", null);
            StructureService.Rename(state, unit, " Цех 2 ");
            Assert.Equal("Цех 2", unit.Name);
            Assert.Throws<ArgumentException>(() => StructureService.Rename(state, unit, ""));
            // A unit that is not in the state is refused even with a valid name, and the failed
            // renames leave the name unchanged.
            Assert.Throws<ArgumentException>(() => StructureService.Rename(state, new OrgUnit { Id = "нет" }, "X"));
            Assert.Equal("Цех 2", unit.Name);
        }

        [Fact]
        public void MoveRefusesCyclesAndMissingParents()
        {
            var state = new AppState();
            var a = StructureService.Add(state, "A", null);
            var b = StructureService.Add(state, "B", a.Id);
            var c = StructureService.Add(state, "C", b.Id);
            var d = StructureService.Add(state, "D", null);
            // C moves with its new parent d, and its old chain through b no longer matters.
            StructureService.Move(state, c, d.Id);
            Assert.Equal("A B<A C<D D", Names(state));

            // Moving a under its own child b, or under itself, would close a loop and is refused
            // with InvalidOperationException; an unknown parent gives ArgumentException instead.
            Assert.Throws<InvalidOperationException>(() => StructureService.Move(state, a, b.Id));
            Assert.Throws<InvalidOperationException>(() => StructureService.Move(state, a, a.Id));
            Assert.Throws<ArgumentException>(() => StructureService.Move(state, a, "нет"));
            // A chain that already loops is refused instead of walked forever.
            var x = StructureService.Add(state, "X", null);
            var y = StructureService.Add(state, "Y", x.Id);
            // The loop x to y to x is made directly, bypassing Move's checks.
            x.ParentId = y.Id;
            Assert.Throws<InvalidOperationException>(() => StructureService.Move(state, d, x.Id));
            Assert.Null(a.ParentId);
            Assert.Null(d.ParentId);

            // An empty parent id moves the unit to the top level.
            StructureService.Move(state, b, "");
            Assert.Null(b.ParentId);
        }

        [Fact]
        public void RemovedBranchIsRestoredInPlace()
        {
            var state = new AppState();
            var a = StructureService.Add(state, "A", null);
            var b = StructureService.Add(state, "B", a.Id);
            StructureService.Add(state, "X", null);
            StructureService.Add(state, "C", b.Id);
            var before = Names(state);

            // Removing a also takes b and C, its descendants, leaving only X.
            var removal = StructureService.RemoveBranch(state, a);
            Assert.Equal("X", Names(state));
            removal.Restore(state);
            // A second Restore changes nothing, so no unit is duplicated.
            removal.Restore(state);
            Assert.Equal(before, Names(state));

            // A branch whose parent has gone since is brought back at top level, its index clamped to the list.
            var inner = StructureService.RemoveBranch(state, b);
            StructureService.RemoveBranch(state, a);
            // b's parent a is gone, so b returns at the top level, and C comes back under b.
            inner.Restore(state);
            Assert.Equal("X B C<B", Names(state));
        }

        [Fact]
        public void FirstStructureCallAdoptsLegacyDivisionsOnce()
        {
            var shop = new OrgUnit { Id = "u1", Name = "Цех 1" };
            // The acts' Division values differ only in case and surrounding spaces; the last act
            // already has a UnitId.
            var acts = new[] { new Act { Division = " цех 1 " }, new Act { Division = "Склад" }, new Act { Division = "склад" }, new Act { Division = "Гараж", UnitId = "u1" } };
            var state = new AppState { Units = new ObservableCollection<OrgUnit> { shop }, Acts = new ObservableCollection<Act>(acts) };

            StructureService.Add(state, "Новый", null);
            // " цех 1 " matches the existing "Цех 1" after trimming and ignoring case. "Склад" and
            // "склад" share one new unit, named from the first, which is placed before the unit
            // added by the call itself.
            Assert.Equal("Цех 1 Склад Новый", Names(state));
            // The act that already had a UnitId keeps it, even though its Division names no unit.
            Assert.Equal(new[] { "u1", state.Units[1].Id, state.Units[1].Id, "u1" }, acts.Select(x => x.UnitId));
            // StructureVersion 1 records that adoption is done, so later calls skip it.
            Assert.Equal(1, state.StructureVersion);

            var late = new Act { Division = "Гараж" };
            state.Acts.Add(late);
            StructureService.Add(state, "Ещё", null);
            // An act added after adoption keeps a null UnitId, even with a Division that is not
            // yet a unit.
            Assert.Null(late.UnitId);
        }
    }
}
