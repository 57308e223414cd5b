using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace ProductionControl.Local
{
    /// <summary>
    /// Reads a workbook written by CatalogWorkbook into an import plan. Nothing is written here;
    /// CatalogCommit.Apply applies the plan once the preview is confirmed.
    /// </summary>
    static class CatalogSource
    {
        /// <summary>
        /// With checkRevision, a workbook exported from another state of the catalogue is refused.
        /// Entries missing from the sheet stay as they are, and blank rows are skipped.
        /// </summary>
        internal static CatalogImportPlan Preview(List<CatalogEntry> current, string path, bool checkRevision)
        {
            var plan = new CatalogImportPlan { Revision = CatalogRevision.Of(current) };
            List<Dictionary<string, string>> meta, rows;
            using (var zip = ZipFile.OpenRead(path)) { meta = XlsxReader.ReadSheet(zip, CatalogWorkbook.MetaSheet); rows = XlsxReader.ReadSheet(zip, CatalogWorkbook.Sheet); }
            // The meta sheet must hold the pairs that CatalogSheet.Meta writes for the current
            // catalogue: the same type and version, and with checkRevision the same revision.
            XNamespace m = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
            foreach (var pair in XDocument.Parse(CatalogSheet.Meta(plan.Revision)).Descendants(m + "row").Select(row => row.Elements(m + "c").Select(cell => XlsxReader.CellValue(cell, null, m)).ToList()))
            {
                var found = meta.Where(row => ExcelExchange.Cell(row, "A") == pair[0]).Select(row => ExcelExchange.Cell(row, "B")).FirstOrDefault();
                if (found == pair[1] || pair[0] == "Revision" && !checkRevision) continue;
                throw new InvalidDataException(pair[0] == "Revision" ? "Каталог изменился после выгрузки этой книги. Выгрузите каталог заново и внесите изменения в новую книгу." : "Книга не является выгрузкой каталога нарушений.");
            }
            if (rows.Count == 0 || CatalogSheet.Headers.Where((header, index) => ExcelExchange.Cell(rows[0], Column(index)) != header).Any())
                throw new InvalidDataException("Первая строка листа «" + CatalogWorkbook.Sheet + "» должна содержать заголовки: " + string.Join(", ", CatalogSheet.Headers) + ".");
            var byId = current.ToDictionary(entry => entry.Id, StringComparer.OrdinalIgnoreCase);
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var cells in rows.Skip(1))
            {
                if (CatalogSheet.Headers.Select((header, index) => ExcelExchange.Cell(cells, Column(index))).All(string.IsNullOrWhiteSpace)) continue;
                var after = CatalogImportRow.Read(cells, byId, seen);
                CatalogEntry before; byId.TryGetValue(after.Id, out before);
                plan.SourceCount++;
                if (before != null && CatalogDifference.Same(before, after)) { plan.Unchanged++; continue; }
                // A flipped «Доступно» counts as disabled or enabled, whatever else changed.
                if (before == null) plan.Added++; else if (before.Disabled != after.Disabled) { if (after.Disabled) plan.Disabled++; else plan.Enabled++; } else plan.Edited++;
                plan.Changes.Add(after); plan.Preview.Add(CatalogDifference.Describe(before, after));
            }
            plan.Retained = current.Count - seen.Count;
            plan.Prepared = true;
            return plan;
        }

        static string Column(int index) { return ((char)('A' + index)).ToString(); }
    }

    /// <summary>
    /// One sheet row as the entry it describes. A blank ID makes a new entry (with allowNew); a
    /// malformed, unknown or repeated ID, or a blank wording, is an InvalidDataException naming
    /// the row. IsUser and Critical are not in the sheet, so an existing entry keeps its own.
    /// </summary>
    static class CatalogRowParser
    {
        internal static CatalogEntry Read(Dictionary<string, string> cells, Dictionary<string, CatalogEntry> current, HashSet<string> seen, bool allowNew)
        {
            var row = "Строка " + ExcelExchange.Cell(cells, "__RowNumber") + ": ";
            var id = ExcelExchange.Cell(cells, "A").Trim(); var text = ExcelExchange.Cell(cells, "C").Trim();
            CatalogEntry before = null; Guid parsed;
            if (id.Length == 0) { if (!allowNew) throw new InvalidDataException(row + "не указан ID."); id = Guid.NewGuid().ToString(); }
            else if (!Guid.TryParse(id, out parsed) || parsed == Guid.Empty) throw new InvalidDataException(row + "неверный ID «" + id + "».");
            else if (!current.TryGetValue(id, out before)) throw new InvalidDataException(row + "ID «" + id + "» нет в каталоге.");
            else if (!seen.Add(before.Id)) throw new InvalidDataException(row + "ID «" + id + "» повторяется.");
            if (text.Length == 0) throw new InvalidDataException(row + "не заполнена формулировка нарушения.");
            return new CatalogEntry { Id = before == null ? id : before.Id, Category = ExcelExchange.Cell(cells, "B").Trim(), Text = text, Norm = ExcelExchange.Cell(cells, "D").Trim(), Tags = ExcelExchange.Cell(cells, "E").Trim(), IsUser = before != null && before.IsUser, Critical = before != null && before.Critical, Disabled = string.Equals(ExcelExchange.Cell(cells, "F").Trim(), "Нет", StringComparison.OrdinalIgnoreCase) };
        }
    }
}
