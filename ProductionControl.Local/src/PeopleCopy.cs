using System.Collections.ObjectModel;
using System.Linq;

#nullable enable

namespace ProductionControl.Local;

/// <summary>Value copy of people lists read from an act or a source.</summary>
internal static class PeopleCopy
{
    /// <summary>Copies each non-null people record field by field.</summary>
    internal static ObservableCollection<ActSignatory>? From(ObservableCollection<ActSignatory>? source) =>
        source == null
            ? null
            : new ObservableCollection<ActSignatory>(
                source.Where(p => p != null).Select(p => new ActSignatory
                {
                    FullName = p.FullName,
                    Position = p.Position,
                    Organization = p.Organization,
                    Date = p.Date
                }));
}
