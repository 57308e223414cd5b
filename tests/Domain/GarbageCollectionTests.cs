/*
 * Tests that the garbage-collection services drop blank recommendations, conclusions and
 * violations from a revision or group. Each dropped item is passed to its repository, and
 * described items are kept in their order.
 */
using ProductionControl.Domain.Services.GarbageCollectionServices;

namespace ProductionControl.Tests.Domain;

// Job 7: garbage collection in a revision before saving.
public class GarbageCollectionTests
{
    readonly Repo<Case, Guid> _cases = new Repo<Case, Guid>();
    readonly Repo<RevisionRecommendation, int> _recommendations = new Repo<RevisionRecommendation, int>();
    readonly Repo<RevisionConclusion, int> _conclusions = new Repo<RevisionConclusion, int>();

    [Fact]
    public void BlankItemsGoAndDescribedItemsAndMarksStay()
    {
        // A whitespace-only description counts as blank.
        var r = new[] { new RevisionRecommendation { Description = "r" }, new RevisionRecommendation { Description = " " } };
        var c = new[] { new RevisionConclusion(), new RevisionConclusion { Description = "c" } };
        // The bare Case is kept; only the blank violation goes.
        var cases = new[] { new Violation { Description = "v" }, new Violation { Description = "" }, new Case() };
        var rev = new ConcreteRevision { Recommendations = r.ToList(), Conclusions = c.ToList(), Cases = cases.ToList() };

        new ConcreteRevisionGarbageCollectionService(_cases, _recommendations, _conclusions).CollectFor(rev);

        Assert.Equal(new[] { r[0] }, rev.Recommendations);
        Assert.Equal(new[] { r[1] }, _recommendations.Removed);
        Assert.Equal(new[] { c[1] }, rev.Conclusions);
        Assert.Equal(new[] { c[0] }, _conclusions.Removed);
        Assert.Equal(new[] { cases[0], cases[2] }, rev.Cases);
        Assert.Equal(new[] { cases[1] }, _cases.Removed);
    }

    [Fact]
    public void GroupServiceCollectsRecommendationsAndConclusions()
    {
        var g = new RevisionGroup
        {
            Recommendations = new List<RevisionRecommendation> { new RevisionRecommendation() },
            Conclusions = new List<RevisionConclusion> { new RevisionConclusion { Description = "\t" } }
        };
        // A null description and a tab-only description are both blank.
        new RevisionGroupGarbageCollectionService(_recommendations, _conclusions).CollectFor(g);
        Assert.Empty(g.Recommendations);
        Assert.Empty(g.Conclusions);
        Assert.Single(_recommendations.Removed);
        Assert.Single(_conclusions.Removed);
    }

    [Fact]
    public void MissingCollectionThrows()
    {
        var rev = Make.Rev();
        // A null collection throws ArgumentNullException instead of being skipped.
        rev.Cases = null;
        Assert.Throws<ArgumentNullException>(() =>
            new ConcreteRevisionGarbageCollectionService(_cases, _recommendations, _conclusions).CollectFor(rev));
    }
}
