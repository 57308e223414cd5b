using System.Collections.Generic;

namespace ProductionControl.Local
{
    /// <summary>
    /// The catalogue as an .xlsx: the visible sheet for editing and the hidden meta sheet with the
    /// revision it was written from. CatalogSource reads both back.
    /// </summary>
    static class CatalogWorkbook
    {
        internal const string Sheet = "Каталог", MetaSheet = "Meta";

        internal static void Export(List<CatalogEntry> entries, string path)
        {
            ExcelExchange.WritePackage(path, (Sheet, CatalogSheet.Build(entries), false), (MetaSheet, CatalogSheet.Meta(CatalogRevision.Of(entries)), true));
        }
    }
}
