using System;
using System.Collections.Generic;
using System.Linq;

namespace ProductionControl.Local
{
    /// <summary>
    /// The directions a row's wording can be saved into: every category of the effective
    /// catalogue, once each ignoring case, in CatalogOrder.
    /// </summary>
    static class CatalogDirections
    {
        internal static List<string> All(UiContext ui)
        {
            return CatalogEffective.All(ui.Catalog, ui.State.OwnTemplates).Select(e => e.Category).Where(c => !string.IsNullOrWhiteSpace(c))
                .Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(c => c, new CatalogOrder()).ToList();
        }
    }
}
