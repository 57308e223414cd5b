/*
 * Moves an act's violation rows to and from a minimal .xlsx package. Export builds two worksheet
 * XML strings: the visible violation sheet and a hidden meta sheet that holds the act's ID.
 * WritePackage wraps them with the workbook, relationship, content-type and style parts. Import
 * opens the package and refuses it unless the meta sheet's ActID equals the open act's ID. It then
 * reads and matches every data row by ID, and only after that applies the rows through
 * XlsxRowApply, sending object changes through ObjectHeadings. Cell is the shared lookup for row
 * and meta dictionaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace ProductionControl.Local
{
    /// <summary>
    /// The act's violations as an .xlsx and back. The hidden meta sheet ties a workbook to the act
    /// it was exported from.
    /// </summary>
    internal static class ExcelExchange
    {
        /// <summary>
        /// Import finds both sheets by these names, so export and import must use the same values.
        /// </summary>
        const string Sheet = "Нарушения", MetaSheet = "Meta";

        internal static void Export(Act act, string path)
        {
            // The order of the tuples fixes the layout: the violation sheet becomes sheet1.xml
            // with rId1, and the meta sheet becomes sheet2.xml with rId2 and is hidden.
            WritePackage(path, (Sheet, XlsxSheet.Build(act), false), (MetaSheet, XlsxSheet.Meta(act.Id), true));
        }

        /// <summary>
        /// Rows are matched by ID, and all are read before any is applied, so a bad row leaves the
        /// act as it was. Act rows missing from the sheet are kept. Returns the number of rows
        /// applied.
        /// </summary>
        internal static int Import(Act act, string path)
        {
            // Filled while the archive is open and applied only after it is closed, so any throw
            // during reading leaves the act untouched.
            var matches = new List<(XlsxImportRow Source, ActRow Target)>();
            using (ZipArchive zip = ZipFile.OpenRead(path))
            {
                var meta = new Dictionary<string, string>();
                // Column A holds the key and column B the value; a repeated key keeps its last
                // value.
                foreach (var row in XlsxReader.ReadSheet(zip, MetaSheet)) meta[Cell(row, "A")] = Cell(row, "B");
                // A workbook with no ActID row, or one carrying another act's ID, fails here
                // before any data row is read.
                if (Cell(meta, "ActID") != act.Id) throw new InvalidDataException("Книга выгружена из другого акта. Выберите файл, выгруженный из открытого акта.");
                // Version 2 carries the risk, object and repeat-group columns.
                bool logic = Cell(meta, "Version") == "2";
                // IDs already matched; a second sheet row with the same ID is an error rather than
                // a second update of one act row.
                var seen = new HashSet<string>();
                // Row 1 is the header. Rows left without any text are skipped.
                foreach (var cells in XlsxReader.ReadSheet(zip, Sheet).Skip(1))
                {
                    // The reader's "__RowNumber" entry is ignored here, so a row counts as blank
                    // only when all of its real cells are empty or whitespace.
                    if (cells.All(cell => cell.Key == "__RowNumber" || string.IsNullOrWhiteSpace(cell.Value))) continue;
                    // Columns B and L are not read. Critical is true only for "Да" after trimming,
                    // compared without case. Without Version 2 the risk level stays null, and
                    // HasLogicFields tells the apply step that the logic columns are absent.
                    var source = new XlsxImportRow { Id = Cell(cells, "A"), Description = Cell(cells, "C"), Norm = Cell(cells, "D"),
                        Category = Cell(cells, "E"), Recommendation = Cell(cells, "F"), Deadline = Cell(cells, "G"), Responsible = Cell(cells, "H"),
                        Critical = string.Equals(Cell(cells, "I").Trim(), "Да", StringComparison.OrdinalIgnoreCase),
                        RiskLevel = logic ? XlsxRisk.Parse(Cell(cells, "J")) : null, ObjectId = Cell(cells, "K"), RepeatGroup = Cell(cells, "M"), HasLogicFields = logic };
                    // Matching is by exact ID string, so the order of sheet rows does not matter.
                    ActRow target = act.Rows.FirstOrDefault(row => row.Id == source.Id);
                    // The order of the two tests matters. An unknown ID fails with the not-found
                    // message and is never added to seen. A known ID seen before fails with the
                    // repeat message. Example: if sheet rows 2 and 3 both carry ID "7", row 2
                    // passes and row 3 throws, quoting its "__RowNumber".
                    if (target == null || !seen.Add(source.Id))
                        throw new InvalidDataException("Строка " + cells["__RowNumber"] + ": ID «" + source.Id + "» " + (target == null ? "не найден в этом акте." : "повторяется."));
                    matches.Add((source, target));
                }
            }
            // Every row here is known and unique, so applying cannot fail on matching.
            foreach (var match in matches)
            {
                // Captured before Apply, which may overwrite ObjectId from column K.
                string before = match.Target.ObjectId;
                XlsxRowApply.Apply(match.Source, match.Target);
                // A bare ObjectId would be set back from the headings by the next Sync, so a changed
                // object goes through Assign. Null and "" both mean no object.
                string after = string.IsNullOrEmpty(match.Target.ObjectId) ? null : match.Target.ObjectId;
                // Example: before "" and an empty K compare as null against null, so nothing is
                // called. Before "3" and K "5" calls Assign(act, row, "5"). Clearing K calls
                // Assign with null.
                if (after != (string.IsNullOrEmpty(before) ? null : before)) ObjectHeadings.Assign(act, match.Target, after);
            }
            // Counts every matched row, including rows whose values did not change.
            return matches.Count;
        }

        /// <summary>
        /// Writes a workbook of the given worksheet parts, in order, as sheet1.xml.. with rId1..,
        /// through ExportFile.Write. A hidden sheet gets state="hidden". styles.xml holds the two
        /// cell formats XlsxCell uses: 0 body (wrapped, top), 1 header (bold, centred, wrapped).
        /// </summary>
        internal static void WritePackage(string path, params (string Name, string Xml, bool Hidden)[] sheets)
        {
            // These are the SpreadsheetML, office-relationship, package-relationship and
            // content-type namespaces; each part below is built in the namespace its schema
            // requires.
            XNamespace main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
            XNamespace office = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
            XNamespace package = "http://schemas.openxmlformats.org/package/2006/relationships";
            XNamespace types = "http://schemas.openxmlformats.org/package/2006/content-types";
            // Prefix shared by the workbook, styles and worksheet content types.
            string format = "application/vnd.openxmlformats-officedocument.spreadsheetml.";
            ExportFile.Write(path, stream =>
            {
                // leaveOpen is true so the stream stays owned by ExportFile.Write.
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    // Content types: rels and xml are typed by extension, plus an override per
                    // part so the workbook, the styles and each sheet get their own type. The
                    // sheet overrides must name the same sheetN.xml paths that the final loop
                    // writes.
                    WordExport.Put(zip, "[Content_Types].xml", new XElement(types + "Types",
                        new XElement(types + "Default", new XAttribute("Extension", "rels"), new XAttribute("ContentType", "application/vnd.openxmlformats-package.relationships+xml")),
                        new XElement(types + "Default", new XAttribute("Extension", "xml"), new XAttribute("ContentType", "application/xml")),
                        new XElement(types + "Override", new XAttribute("PartName", "/xl/workbook.xml"), new XAttribute("ContentType", format + "sheet.main+xml")),
                        new XElement(types + "Override", new XAttribute("PartName", "/xl/styles.xml"), new XAttribute("ContentType", format + "styles+xml")),
                        sheets.Select((sheet, i) => new XElement(types + "Override", new XAttribute("PartName", "/xl/worksheets/sheet" + (i + 1) + ".xml"), new XAttribute("ContentType", format + "worksheet+xml")))).ToString());
                    // Package root relationship pointing at the workbook as the office document.
                    WordExport.Put(zip, "_rels/.rels", new XElement(package + "Relationships", Relationship(package, "rId1", "officeDocument", "xl/workbook.xml")).ToString());
                    // sheetId and r:id use the same 1-based index as the part name, so the i-th
                    // tuple maps to sheet(i+1).xml through rId(i+1). For a visible sheet the state
                    // attribute is null, and XElement drops it.
                    WordExport.Put(zip, "xl/workbook.xml", new XElement(main + "workbook", new XAttribute(XNamespace.Xmlns + "r", office),
                        new XElement(main + "sheets", sheets.Select((sheet, i) => new XElement(main + "sheet", new XAttribute("name", sheet.Name),
                            new XAttribute("sheetId", i + 1), sheet.Hidden ? new XAttribute("state", "hidden") : null, new XAttribute(office + "id", "rId" + (i + 1)))))).ToString());
                    // The IDs here must match the r:id values above; styles uses rIdStyles so it
                    // cannot collide with any sheet's rIdN.
                    WordExport.Put(zip, "xl/_rels/workbook.xml.rels", new XElement(package + "Relationships",
                        sheets.Select((sheet, i) => Relationship(package, "rId" + (i + 1), "worksheet", "worksheets/sheet" + (i + 1) + ".xml")),
                        Relationship(package, "rIdStyles", "styles", "styles.xml")).ToString());
                    // Defines two fonts (regular and bold), fills none and gray125, one empty
                    // border and one base xf. cellXfs index 0 uses font 0 aligned to the top and
                    // wrapped; index 1 uses bold font 1, centred both ways and wrapped. Reordering
                    // cellXfs changes what XlsxCell's 0 and 1 refer to.
                    WordExport.Put(zip, "xl/styles.xml", new XElement(main + "styleSheet",
                        new XElement(main + "fonts", new XAttribute("count", 2),
                            new XElement(main + "font", new XElement(main + "sz", new XAttribute("val", 11)), new XElement(main + "name", new XAttribute("val", "Calibri"))),
                            new XElement(main + "font", new XElement(main + "b"), new XElement(main + "sz", new XAttribute("val", 11)), new XElement(main + "name", new XAttribute("val", "Calibri")))),
                        new XElement(main + "fills", new XAttribute("count", 2),
                            new XElement(main + "fill", new XElement(main + "patternFill", new XAttribute("patternType", "none"))),
                            new XElement(main + "fill", new XElement(main + "patternFill", new XAttribute("patternType", "gray125")))),
                        new XElement(main + "borders", new XAttribute("count", 1), new XElement(main + "border",
                            new XElement(main + "left"), new XElement(main + "right"), new XElement(main + "top"), new XElement(main + "bottom"), new XElement(main + "diagonal"))),
                        new XElement(main + "cellStyleXfs", new XAttribute("count", 1), new XElement(main + "xf",
                            new XAttribute("numFmtId", 0), new XAttribute("fontId", 0), new XAttribute("fillId", 0), new XAttribute("borderId", 0))),
                        new XElement(main + "cellXfs", new XAttribute("count", 2),
                            new XElement(main + "xf", new XAttribute("numFmtId", 0), new XAttribute("fontId", 0), new XAttribute("fillId", 0), new XAttribute("borderId", 0),
                                new XAttribute("xfId", 0), new XAttribute("applyAlignment", 1),
                                new XElement(main + "alignment", new XAttribute("vertical", "top"), new XAttribute("wrapText", 1))),
                            new XElement(main + "xf", new XAttribute("numFmtId", 0), new XAttribute("fontId", 1), new XAttribute("fillId", 0), new XAttribute("borderId", 0),
                                new XAttribute("xfId", 0), new XAttribute("applyFont", 1), new XAttribute("applyAlignment", 1),
                                new XElement(main + "alignment", new XAttribute("horizontal", "center"), new XAttribute("vertical", "center"), new XAttribute("wrapText", 1)))),
                        new XElement(main + "cellStyles", new XAttribute("count", 1), new XElement(main + "cellStyle",
                            new XAttribute("name", "Normal"), new XAttribute("xfId", 0), new XAttribute("builtinId", 0)))).ToString());
                    // Sheet XML is stored as given, so each string must already be a complete
                    // worksheet document.
                    for (int i = 0; i < sheets.Length; i++) WordExport.Put(zip, "xl/worksheets/sheet" + (i + 1) + ".xml", sheets[i].Xml);
                }
            });
        }

        /// <summary>
        /// Builds one relationship entry; the type is the last segment appended to the
        /// officeDocument relationships URI, such as "worksheet" or "styles".
        /// </summary>
        static XElement Relationship(XNamespace package, string id, string type, string target)
        {
            return new XElement(package + "Relationship", new XAttribute("Id", id),
                new XAttribute("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/" + type), new XAttribute("Target", target));
        }

        /// <summary>
        /// An empty cell is left out of the row, so a missing column reads as "".
        /// </summary>
        internal static string Cell(Dictionary<string, string> cells, string column)
        {
            string value;
            // A missing key and a null value both yield "", so callers can compare and trim
            // without null checks.
            return cells.TryGetValue(column, out value) && value != null ? value : "";
        }
    }
}
