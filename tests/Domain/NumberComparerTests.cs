/*
 * Checks that NumberComparer compares dotted numbers segment by segment as integers, so 10 sorts
 * after 9.
 */
namespace ProductionControl.Tests.Domain;

public class NumberComparerTests
{
    [Fact]
    public void ComparesSegmentsAsNumbers()
    {
        Assert.True(new NumberComparer().Compare("1.2.10", "1.2.9") > 0);
        Assert.True(new NumberComparer().Compare("1.2", "2.1") < 0);
    }

    [Fact]
    public void PrefixComparesEqual()
    {
        Assert.Equal(0, new NumberComparer().Compare("1", "1.2"));
    }

    [Fact]
    public void UnparsedSegmentCountsAsEqual()
    {
        // Non-numeric middle segments compare equal, so the last segments, 3 against 2, decide the
        // result.
        Assert.Equal(1, new NumberComparer().Compare("1.a.3", "1.b.2"));
    }
}
