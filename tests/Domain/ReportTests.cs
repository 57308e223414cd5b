/*
 * Checks how a Report stores named values. SetValue finds or creates a ReportTypeParameter through
 * the repository and EntityFactory, and links the value to both the report and the parameter. The
 * typed getters read values back or fall back to a default.
 */
namespace ProductionControl.Tests.Domain;

// Job 6: storing and reading report values.
public class ReportTests
{
    readonly Repo<ReportTypeParameter, int> _parameters = new Repo<ReportTypeParameter, int>();
    readonly EntityFactory _factory = new EntityFactory();

    Report NewReport(int id = 1) => new Report { Id = id, Type = ReportType.ComplexRevision };

    [Fact]
    public void ValuesAndCollectionsRoundTrip()
    {
        var report = NewReport();

        report.SetValue("count", 12, _parameters, _factory);
        // The empty string is dropped, so only "a" and "b" come back.
        report.SetCollectionValue("names", new[] { "a", "", "b" }, _parameters, _factory);

        Assert.Equal(12, report.GetValueOrDefault<int>("count"));
        Assert.Equal(new[] { "a", "b" }, report.GetCollectionValueOrEmpty<string>("names"));
    }

    [Fact]
    public void NewParameterComesFromTheFactoryAndValueIsLinkedBothWays()
    {
        var report = NewReport();
        // The stored parameter has the right name but a different report type, so it is not
        // reused.
        _parameters.Items.Add(new ReportTypeParameter { Name = "n", Type = ReportType.RevisionSchedule });

        report.SetValue("n", "x", _parameters, _factory);

        var value = report.Values.Single();
        Assert.Equal(("n", ReportType.ComplexRevision), (value.Parameter.Name, value.Parameter.Type));
        // The newly made parameter is not in the repository's Items afterwards.
        Assert.DoesNotContain(value.Parameter, _parameters.Items);
        Assert.Same(report, value.Report);
        Assert.Same(value, value.Parameter.GetValueByReportId(report.Id));
    }

    [Fact]
    public void StoredParameterIsReusedAndItsValueOverwritten()
    {
        var report = NewReport();
        var other = NewReport(2);
        var param = new ReportTypeParameter { Name = "n", Type = ReportType.ComplexRevision };
        _parameters.Items.Add(param);
        // other's value on the same parameter gives it two values, one per report, and that value
        // must survive report's overwrite.
        other.SetValue("n", "o", _parameters, _factory);
        report.SetValue("n", "x", _parameters, _factory);

        report.SetValue("n", "y", _parameters, _factory);

        // Overwriting replaces report's value rather than adding a third.
        Assert.Equal(2, param.Values.Count);
        Assert.Equal("y", report.Values.Single().Value);
        Assert.Equal("o", other.GetValueOrDefault<string>("n"));
    }

    [Fact]
    public void GettersFallBackToTheDefault()
    {
        var report = NewReport();
        Assert.Equal(5, report.GetValueOrDefault("n", 5));
        Assert.Empty(report.GetCollectionValueOrEmpty<int>("n"));

        // A value that cannot be read as an int yields the default, just as a missing name does.
        report.SetValue("n", "not a number", _parameters, _factory);
        Assert.Equal(5, report.GetValueOrDefault("n", 5));
        Assert.Equal(5, report.GetValueOrDefault("other", 5));
    }
}
