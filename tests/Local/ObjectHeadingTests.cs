/*
 * Checks how units of the organisation structure become inspection objects of an act and how
 * object headings group the act's rows. InspectionScope.Include turns a unit into an object.
 * ObjectHeadings.Insert, Assign and Remove place or drop headings. RowOrder.Apply then regroups
 * the rows and sets each row's ObjectId from the heading it falls under. Each test ends a step
 * with Apply because Apply is what rewrites ObjectId.
 */
using System.Collections.ObjectModel;
using System.Linq;
using ProductionControl.Local;
using Xunit;

namespace ProductionControl.Tests.Local
{
    public class ObjectHeadingTests
    {
        /// <summary>
        /// A three-level chain r, then s, then u, so the unit at the bottom has a root for the
        /// organisation name and an intermediate unit for the division path.
        /// </summary>
        static AppState StateWithBranch()
        {
            return new AppState
            {
                Units = new ObservableCollection<OrgUnit>
                {
                    new OrgUnit { Id = "r", Name = "ООО Нефть" },
                    new OrgUnit { Id = "s", ParentId = "r", Name = "Цех 1" },
                    new OrgUnit { Id = "u", ParentId = "s", Name = "Участок 2" }
                }
            };
        }

        [Fact]
        public void NewActForABranchHasTheUnitAsObjectWithAHeadingOverAnUnnumberedRow()
        {
            // Documents.New(ui, unit), then Open's RowOrder.Apply.
            var state = StateWithBranch();
            var act = Defaults.NewAct();
            ActLogicMigration.Normalize(act);
            // Includes the deepest unit. Its object is named after the unit, and its Division
            // joins the root and intermediate names with " / ". The act takes the root's name as
            // Organization and the unit's name as Site.
            InspectionObject inspected = InspectionScope.Include(state, act, state.Units[2]);
            act.Rows.Add(Defaults.NewRow());
            ObjectHeadings.Insert(act, act.Rows[0].Id, inspected.Id);
            RowOrder.Apply(act);

            Assert.Equal("Участок 2", inspected.Name);
            Assert.Equal("ООО Нефть / Цех 1", inspected.Division);
            Assert.Equal("ООО Нефть", act.Organization);
            Assert.Equal("Участок 2", act.Site);
            Assert.Equal(inspected.Id, act.Rows[0].ObjectId);
            // The caption joins the object's name and division with " · ".
            Assert.Equal("Участок 2 · ООО Нефть / Цех 1", ObjectHeadings.Caption(act, act.ObjectHeadings.Single()));
            // The fresh row sits under the heading but has no printable content, so it gets no
            // number.
            Assert.Empty(RowOrder.Numbered(act));
            // A unit that is not in the structure is not included.
            Assert.Null(InspectionScope.Include(state, act, new OrgUnit { Id = "x", Name = "Чужой" }));
        }

        [Fact]
        public void IncludingAUnitAtTheCurrentRowTakesItsBlockOnceOnly()
        {
            // StructureScopeAction.Include with the second row current.
            var state = StateWithBranch();
            // The heading goes at row b, so b and c join the object while a, above it, stays
            // general with a null ObjectId.
            var act = RowOrderTests.ActWith("a", "b", "c");
            var scope = InspectionScope.Include(state, act, state.Units[1]);
            var heading = ObjectHeadings.Insert(act, act.Rows[1].Id, scope.Id);
            RowOrder.Apply(act);
            Assert.Equal(new[] { null, scope.Id, scope.Id }, act.Rows.Select(r => r.ObjectId));
            // Organization comes from the root even though the included unit is one level below
            // it.
            Assert.Equal("ООО Нефть", act.Organization);

            // Again: "Уже включено", the same object and heading.
            Assert.Same(scope, InspectionScope.Include(state, act, state.Units[1]));
            // Insert matches the object id without regard to case and returns the existing heading
            // rather than adding a second one at another row.
            Assert.Same(heading, ObjectHeadings.Insert(act, act.Rows[2].Id, scope.Id.ToUpperInvariant()));
            Assert.Single(act.InspectionObjects);
            Assert.Single(act.ObjectHeadings);
        }

        [Fact]
        public void AssigningARowSurvivesRenumberingAndLeavesOtherRowsTheirObjects()
        {
            var act = RowOrderTests.ActWith("a", "b", "c", "d");
            var x = new InspectionObject { Name = "X" };
            var y = new InspectionObject { Name = "Y" };
            act.InspectionObjects.Add(x);
            act.InspectionObjects.Add(y);
            ObjectHeadings.Insert(act, act.Rows[0].Id, x.Id);
            ObjectHeadings.Insert(act, act.Rows[3].Id, y.Id);

            // RowObjectBinding: a row inside X's block to Y, then Mark's RowOrder.Apply.
            ActRow b = act.Rows[1];
            // Moves b from X's block into Y's block; Apply then places it just before d, at the
            // start of Y's rows.
            ObjectHeadings.Assign(act, b, y.Id);
            RowOrder.Apply(act);
            Assert.Equal("a c b d", string.Join(" ", act.Rows.Select(r => r.Description)));
            Assert.Equal(new[] { x.Id, x.Id, y.Id, y.Id }, act.Rows.Select(r => r.ObjectId));

            // The last row to a new object (RowObjectCreate), then the row before it to general.
            var z = new InspectionObject { Name = "Z" };
            act.InspectionObjects.Add(z);
            ObjectHeadings.Assign(act, act.Rows[3], z.Id);
            RowOrder.Apply(act);
            // Assigning null makes b a general row. After Apply it stays between X's rows and Z's
            // row, and no other row changes its object.
            ObjectHeadings.Assign(act, b, null);
            RowOrder.Apply(act);
            Assert.Equal("a c b d", string.Join(" ", act.Rows.Select(r => r.Description)));
            Assert.Equal(new[] { x.Id, x.Id, null, z.Id }, act.Rows.Select(r => r.ObjectId));
        }

        [Fact]
        public void RemovingAHeadingKeepsItsRowsUnderThePrecedingObject()
        {
            var act = RowOrderTests.ActWith("a", "b", "c");
            var x = new InspectionObject { Name = "X" };
            var y = new InspectionObject { Name = "Y" };
            act.InspectionObjects.Add(x);
            act.InspectionObjects.Add(y);
            ObjectHeadings.Insert(act, act.Rows[0].Id, x.Id);
            var heading = ObjectHeadings.Insert(act, act.Rows[1].Id, y.Id);

            // With Y's heading gone, rows b and c fall under X's heading, and no row is removed.
            ObjectHeadings.Remove(act, heading);
            RowOrder.Apply(act);
            Assert.Equal(3, act.Rows.Count);
            Assert.All(act.Rows, r => Assert.Equal(x.Id, r.ObjectId));
        }
    }
}
