/*
 * Exercises the revision's "no violations" mark and a violation's elimination case. The shared
 * fixtures are one revision, one typical violation, a case factory and a recording repository
 * whose Removed list shows what each reset deleted. xUnit builds a new instance of the class for
 * each test, so these fields start fresh every time.
 */
namespace ProductionControl.Tests.Domain;

// Job 2: the "no violations" mark and a violation's elimination.
public class MarkAndEliminationTests
{
    readonly CaseFactory _cases = new CaseFactory(new EntityFactory());
    readonly Repo<Case, Guid> _repo = new Repo<Case, Guid>();
    readonly ConcreteRevision _rev = Make.Rev();
    readonly TypicalViolation _tv = Make.Typical();

    [Fact]
    public void MarkIsSetQueriedAndReset()
    {
        _rev.SetNoViolationsMark(_tv, _cases);
        Assert.True(_rev.HasNoViolationsMark(_tv));
        _rev.ResetNoViolationsMark(_tv, _repo);
        Assert.False(_rev.HasNoViolationsMark(_tv));
    }

    [Fact]
    public void ResetRemovesTheMarkFromBothCollectionsAndTheRepository()
    {
        _rev.SetNoViolationsMark(_tv, _cases);
        var mark = _tv.Cases.Single();
        // Status and identity are compared as one tuple: the mark is an Ok case, and the same
        // object sits in both the typical violation's Cases and the revision's Cases.
        Assert.Equal((CaseStatus.Ok, mark), (mark.Status, _rev.Cases.Single()));

        _rev.ResetNoViolationsMark(_tv, _repo);

        Assert.Empty(_rev.Cases);
        Assert.Empty(_tv.Cases);
        Assert.Equal(new[] { mark }, _repo.Removed);
    }

    [Fact]
    public void MarkBelongsToItsOwnRevisionAndNullCasesMeanNoMark()
    {
        _rev.SetNoViolationsMark(_tv, _cases);
        // A mark set on _rev is not seen from another revision, and a freshly constructed typical
        // violation reports no mark instead of throwing.
        Assert.False(Make.Rev().HasNoViolationsMark(_tv));
        Assert.False(_rev.HasNoViolationsMark(new TypicalViolation()));
    }

    [Fact]
    public void DuplicateMarksAreNotGuardedAndResetThenThrows()
    {
        _rev.SetNoViolationsMark(_tv, _cases);
        _rev.SetNoViolationsMark(_tv, _cases);
        Assert.Equal(2, _rev.Cases.Count);
        // With two matching marks, reset throws InvalidOperationException instead of removing
        // either of them.
        Assert.Throws<InvalidOperationException>(() => _rev.ResetNoViolationsMark(_tv, _repo));
    }

    [Fact]
    public void FirstEliminationCreatesAPlainCaseAndARepeatOnlyRefreshesIt()
    {
        var v = new Violation { Status = CaseStatus.Violation, TypicalViolation = _tv };

        v.SetNewViolationElimination(_rev);
        var e = v.ViolationElimination;
        Assert.IsType<Case>(e);
        // The elimination gets a non-empty Guid Id when it is created.
        Assert.NotEqual(Guid.Empty, e.Id);
        Assert.Equal((CaseStatus.ViolationEliminated, CaseStatus.ViolationEliminated), (e.Status, v.Status));
        Assert.Equal((_tv, _rev), (e.TypicalViolation, e.Revision));

        // Timestamp is wound back so the repeat call can be seen to refresh it.
        e.Timestamp = DateTime.MinValue;
        // A second call with a different revision keeps the same case and its original revision;
        // only the timestamp changes.
        v.SetNewViolationElimination(Make.Rev());
        Assert.Same(e, v.ViolationElimination);
        Assert.Same(_rev, e.Revision);
        Assert.NotEqual(DateTime.MinValue, e.Timestamp);
    }

    [Fact]
    public void ResetEliminationRemovesItAndRestoresTheStatusOnlyWhenThereIsOne()
    {
        var v = new Violation { Status = CaseStatus.ViolationEliminated };
        // With no elimination present, reset leaves the status alone and never reaches the
        // repository.
        v.ResetViolationElimination(_repo);
        Assert.Equal(CaseStatus.ViolationEliminated, v.Status);
        Assert.Empty(_repo.Removed);

        v.SetNewViolationElimination();
        var e = v.ViolationElimination;
        v.ResetViolationElimination(_repo);
        Assert.Null(v.ViolationElimination);
        Assert.Equal(CaseStatus.Violation, v.Status);
        Assert.Equal(new[] { e }, _repo.Removed);
    }
}
