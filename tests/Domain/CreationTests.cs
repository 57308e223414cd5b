/*
 * Checks what each factory sets on a new case and which collections it adds the case to, using the
 * in-memory EntityFactory.
 */
using ProductionControl.Domain.Factories.ViolationFactories;
using ProductionControl.Domain.Factories.ViolationFactories.AdditionalViolationFactories;

namespace ProductionControl.Tests.Domain;

// Job 1: creating violations and cases.
public class CreationTests
{
    readonly ConcreteRevision _rev = Make.Rev();
    readonly TypicalViolation _tv = Make.Typical();
    readonly RevisionObjectType _rot = new RevisionObjectType { Id = 4 };

    [Fact]
    public void ViolationFromTypicalViolationJoinsRevisionAndCatalogue()
    {
        _tv.IsCritical = true;
        _tv.RevisionObjectType = _rot;

        // The typical violation supplies the text, criticality and object type.
        var v = new ViolationFactory(new EntityFactory()).CreateViolation(_tv, _rev);

        Assert.NotEqual(Guid.Empty, v.Id);
        Assert.Equal((CaseStatus.Violation, _tv.Text, true), (v.Status, v.Description, v.IsCritical));
        Assert.Equal((_rot, _tv, _rev), (v.RevisionObjectType, v.TypicalViolation, v.Revision));
        // The timestamp is created in UTC.
        Assert.Equal(DateTimeKind.Utc, v.Timestamp.Kind);
        Assert.Equal(new[] { v }, _rev.Cases);
        Assert.Equal(new[] { v }, _tv.Cases);
    }

    [Fact]
    public void AdditionalViolationHasNoTypicalViolationAndJoinsOnlyTheRevision()
    {
        // Built from an object type and revision only, so it has no catalogue text and is not
        // critical.
        var v = new AdditionalViolationFactory(new EntityFactory()).CreateAdditionalViolation(_rot, _rev);

        Assert.True(v.IsAdditionalViolation);
        Assert.Equal((CaseStatus.Violation, null, false), (v.Status, v.Description, v.IsCritical));
        Assert.Equal((_rot, _rev), (v.RevisionObjectType, v.Revision));
        Assert.Equal(new[] { v }, _rev.Cases);
    }

    [Fact]
    public void BareCaseJoinsNoCollection()
    {
        // Create sets the fields but adds the case to neither the revision nor the typical
        // violation.
        var c = new CaseFactory(new EntityFactory()).Create(CaseStatus.ViolationEliminated, _tv, _rev);

        Assert.NotEqual(Guid.Empty, c.Id);
        Assert.Equal((CaseStatus.ViolationEliminated, _tv, _rev), (c.Status, c.TypicalViolation, c.Revision));
        Assert.Empty(_rev.Cases);
        Assert.Empty(_tv.Cases);
    }
}
