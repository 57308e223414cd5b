using ProductionControl.Local;

#nullable enable

namespace ProductionControl.Local;

/// <summary>Pairs a source row with its statistic result.</summary>
internal class StatisticSourceRow
{
    /// <summary>
    /// Both fields are always set by StatisticProjection. null! only silences the nullable warning.
    /// </summary>
    internal ActRow Source = null!;
    internal ActStatisticRow Result = null!;
}
