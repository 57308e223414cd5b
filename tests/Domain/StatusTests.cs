/*
 * Checks that completing a revision or changing its status is passed up to the groups above it. It
 * also checks how SetValidStatus derives a group's status and CompletedAt from its children.
 * Evaluate builds one group with the given status, an old CompletedAt and one child revision per
 * listed status, then applies SetValidStatus with a newer time.
 */
using static ProductionControl.Domain.Entities.Revisions.RevisionStatus;

namespace ProductionControl.Tests.Domain;

// Job 3: completing a revision or changing its status, with the groups above following.
public class StatusTests
{
    [Fact]
    public void CompletingTheLastRevisionCompletesTheGroupsAbove()
    {
        var root = Make.Group();
        var rev = Make.Rev(Make.Group(root));
        // A completed sibling under root, so all of root's children are complete once rev
        // completes.
        Make.Rev(root).Status = Completed;

        rev.Complete();

        Assert.Equal((Completed, Completed, Completed), (rev.Status, rev.Parent.Status, root.Status));
        Assert.NotNull(rev.CompletedAt);
        // Both groups take the revision's exact completion time.
        Assert.Equal((rev.CompletedAt, rev.CompletedAt), (rev.Parent.CompletedAt, root.CompletedAt));
    }

    [Fact]
    public void UnchangedStatusLeavesTheParentAlone()
    {
        var rev = Make.Rev(Make.Group());
        rev.Status = InProgress;
        rev.SetStatus(InProgress);
        // Setting the status the revision already has leaves the planned parent group unchanged.
        Assert.Equal(Planned, rev.Parent.Status);
    }

    static readonly DateTime Old = new DateTime(2024, 5, 1), New = Old.AddDays(1);

    static (RevisionStatus, DateTime?) Evaluate(RevisionStatus status, params RevisionStatus[] children)
    {
        var g = Make.Group();
        g.Status = status;
        g.CompletedAt = Old;
        foreach (var s in children)
            Make.Rev(g).Status = s;
        g.SetValidStatus(New);
        return (g.Status, g.CompletedAt);
    }

    [Fact]
    public void GroupStatusFollowsItsChildrenInRuleOrder()
    {
        // All children complete gives Completed, keeping an existing CompletedAt but otherwise
        // using the new time. All planned gives Planned, a mix gives InProgress, and either clears
        // CompletedAt. A group with no children counts as Completed.
        Assert.Equal((Completed, New), Evaluate(InProgress, Completed, Completed));
        Assert.Equal((Completed, Old), Evaluate(Completed, Completed));
        Assert.Equal((Planned, null), Evaluate(Completed, Planned, Planned));
        Assert.Equal((InProgress, null), Evaluate(Completed, Planned, Completed));
        Assert.Equal((Completed, New), Evaluate(Planned));
    }

    [Fact]
    public void UnchangedGroupStillPassesUpToItsParent()
    {
        var root = Make.Group();
        var group = Make.Group(root);
        group.Status = InProgress;
        Make.Rev(group).Status = InProgress;

        // root starts out Planned, as a new group does above, so seeing InProgress shows the call
        // went up even though group's own status did not change.
        group.SetValidStatus(null);

        Assert.Equal(InProgress, root.Status);
    }
}
