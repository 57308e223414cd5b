/*
 * Tests the round trip between an act and an .xlsx workbook: an act is exported, the workbook's
 * XML parts are edited directly inside the zip archive, as a spreadsheet program would save them,
 * and the act is imported again. Edit loads one part with LINQ to XML, applies a change and writes
 * it back, and Cell finds a cell by its reference. The tests therefore rely on the exported
 * layout: sheet row 2 onward holds the act's rows in order, with the row id in column A,
 * description in C, deadline in G and object id in K.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using ProductionControl.Local;
using Xunit;

namespace ProductionControl.Tests.Local
{
    public class ExcelExchangeTests
    {
        /// <summary>
        /// SpreadsheetML element names must be qualified with this namespace, or Descendants and
        /// Element find nothing in the sheet and styles parts.
        /// </summary>
        static readonly XNamespace S = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";

        /// <summary>
        /// Builds a new act with two fully filled rows, creating the folder first so Export can
        /// write a workbook into it. Norm ends with the description's length, so the two rows
        /// differ in every text field. Recommendation mixes an escape-like sequence, a carriage
        /// return and a control character, so the comparisons show that awkward text survives
        /// export and import unchanged.
        /// </summary>
        static Act ActWithRows(string folder)
        {
            Directory.CreateDirectory(folder);
            var act = Defaults.NewAct();
            foreach (var text in new[] { "Нет огнетушителя", "Загромождён проход" })
            {
                var row = Defaults.NewRow();
                row.Description = text; row.Norm = "ППР " + text.Length; row.Category = "Пожарная безопасность"; row.Recommendation = "_x0041_ и a\rb\u0001";
                row.Deadline = "в течение дня"; row.Responsible = "Сидоров"; row.RiskLevel = "High"; row.Critical = true;
                act.Rows.Add(row);
            }
            return act;
        }

        /// <summary>
        /// Joins every compared field with "|" so a whole row can be checked in one assertion;
        /// ObjectId is left out, so a change of object does not show here.
        /// </summary>
        static string Fields(ActRow row)
        {
            return string.Join("|", row.Id, row.Description, row.Norm, row.Category, row.Recommendation, row.Deadline, row.Responsible, row.RiskLevel, row.Critical);
        }

        /// <summary>Rewrites one part of the workbook in place.</summary>
        static void Edit(string path, string part, Action<XDocument> change)
        {
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Update))
            {
                // A part name that does not exist gives a null entry, and the test then fails on
                // Open.
                var entry = zip.GetEntry(part);
                XDocument document;
                using (var stream = entry.Open()) document = XDocument.Load(stream);
                change(document);
                // The entry is deleted and created again so its whole content is replaced and no
                // bytes of a longer previous text remain.
                entry.Delete();
                using (var writer = new StreamWriter(zip.CreateEntry(part).Open())) writer.Write(document.ToString());
            }
        }

        /// <summary>
        /// Single throws when the cell is missing or repeated, so any change to the exported layout
        /// fails the test at this point.
        /// </summary>
        static XElement Cell(XDocument sheet, string reference)
        {
            return sheet.Descendants(S + "c").Single(c => (string)c.Attribute("r") == reference);
        }

        [Fact]
        public void EditedWorkbookChangesOnlyTheEditedRowsTextDeadlineAndObject()
        {
            using (var data = new DataFolder())
            {
                var act = ActWithRows(data.Folder);
                // A general row with no heading, then both rows under object A; B has no rows yet.
                var general = Defaults.NewRow();
                general.Description = "Нет знаков";
                act.Rows.Insert(0, general);
                act.InspectionObjects = new ObservableCollection<InspectionObject> { new InspectionObject { Id = "A", Name = "Цех" }, new InspectionObject { Id = "B", Name = "Склад" } };
                ObjectHeadings.Insert(act, act.Rows[1].Id, "A");
                // a and b are captured before the import, so the assertions follow these same
                // instances rather than positions in the list.
                ActRow a = act.Rows[1], b = act.Rows[2];
                string path = Path.Combine(data.Folder, "нарушения.xlsx");
                ExcelExchange.Export(act, path);
                // Adds a custom date number format with id 164, the first id free for custom
                // formats, and a cellXfs entry that uses it. G4 below refers to style 2, which
                // relies on Export writing exactly two xf entries, so that the appended one gets
                // index 2.
                Edit(path, "xl/styles.xml", styles =>
                {
                    styles.Root.AddFirst(new XElement(S + "numFmts", new XElement(S + "numFmt", new XAttribute("numFmtId", 164), new XAttribute("formatCode", "dd.mm.yyyy"))));
                    styles.Root.Element(S + "cellXfs").Add(new XElement(S + "xf", new XAttribute("numFmtId", 164)));
                });
                Edit(path, "xl/worksheets/sheet1.xml", sheet =>
                {
                    // Row 2 holds the general row, row 3 holds a and row 4 holds b, so C4 is b's
                    // description.
                    Cell(sheet, "C4").Descendants(S + "t").Single().Value = "Проход освобождён";
                    // Replaces b's deadline text with a numeric serial under the date style;
                    // Import reads it back as dd.mm.yyyy text.
                    Cell(sheet, "G4").ReplaceWith(new XElement(S + "c", new XAttribute("r", "G4"), new XAttribute("s", 2), new XElement(S + "v", "45292")));
                    // K3 is a's object column, so a is moved from object A to object B.
                    Cell(sheet, "K3").Descendants(S + "t").Single().Value = "B";
                });
                string first = Fields(a), second = Fields(b);

                // Import reports 3 for this three-row act, although only b's text and deadline and
                // a's object changed.
                Assert.Equal(3, ExcelExchange.Import(act, path));
                Assert.Equal(first, Fields(a));
                // b keeps every field except the two edited cells, whose new values replace the
                // old ones in its field string.
                Assert.Equal(second.Replace("Загромождён проход", "Проход освобождён").Replace("в течение дня", "01.01.2024"), Fields(b));
                // ExcelActions.Import then marks the act, which renumbers.
                RowOrder.Apply(act);
                // ObjectIds are checked only after RowOrder.Apply, because Apply regroups the rows
                // under the headings of their objects.
                Assert.Equal(new[] { null, "B", "A" }, new[] { general, a, b }.Select(row => row.ObjectId));
                // The general row comes back with "" for its null object and gets no heading.
                Assert.Equal(2, act.ObjectHeadings.Count);
            }
        }

        [Fact]
        public void WorkbookOfAnotherActOrWithUnknownOrRepeatedIdIsRefusedWithNothingApplied()
        {
            using (var data = new DataFolder())
            {
                var act = ActWithRows(data.Folder);
                string path = Path.Combine(data.Folder, "нарушения.xlsx");
                ExcelExchange.Export(act, path);
                // A second act built the same way has a different id, so the workbook exported
                // from the first one is refused as belonging to another act.
                var other = ActWithRows(data.Folder);
                Assert.Contains("другого акта", Assert.Throws<InvalidDataException>(() => ExcelExchange.Import(other, path)).Message);

                string before = string.Join("\n", act.Rows.Select(Fields));
                Edit(path, "xl/worksheets/sheet1.xml", sheet =>
                {
                    // A valid edit in row 2 is combined with a duplicate id in row 3, so the final
                    // check shows that a refused workbook applies nothing, not even the valid
                    // change.
                    Cell(sheet, "C2").Descendants(S + "t").Single().Value = "изменено";
                    Cell(sheet, "A3").Descendants(S + "t").Single().Value = act.Rows[0].Id;
                });
                var error = Assert.Throws<InvalidDataException>(() => ExcelExchange.Import(act, path));
                Assert.Contains("Строка 3", error.Message);
                Assert.Contains("повторяется", error.Message);
                // A fresh Guid matches no row, so the same row 3 is now refused as not found.
                Edit(path, "xl/worksheets/sheet1.xml", sheet => Cell(sheet, "A3").Descendants(S + "t").Single().Value = Guid.NewGuid().ToString());
                error = Assert.Throws<InvalidDataException>(() => ExcelExchange.Import(act, path));
                Assert.Contains("Строка 3", error.Message);
                Assert.Contains("не найден", error.Message);
                // After both refusals every row still has the fields it had before the edits.
                Assert.Equal(before, string.Join("\n", act.Rows.Select(Fields)));
            }
        }

        [Fact]
        public void DeadlineReadsDateStyledSerialsInBothDateSystemsAndKeepsOtherCells()
        {
            // Style index 1 is the only date style. The last argument selects the 1904 date system
            // when true.
            var dates = new HashSet<int> { 1 };
            var dated = new XElement(S + "c", new XAttribute("s", 1));
            // The two serials are 1462 days apart, which is the offset between the 1904 and 1900
            // date systems, so both calls give the same day.
            Assert.Equal("01.01.2024", XlsxDeadline.Read(dated, "43830", dates, true));
            Assert.Equal("01.01.2024", XlsxDeadline.Read(dated, "45292", dates, false));
            // The 1900 system counts a 29.02.1900 that never was.
            Assert.Equal("01.01.1900", XlsxDeadline.Read(dated, "1", dates, false));
            // Serial 60 is the phantom leap day, so 59 and 61 are two consecutive real days.
            Assert.Equal("28.02.1900", XlsxDeadline.Read(dated, "59", dates, false));
            Assert.Equal("01.03.1900", XlsxDeadline.Read(dated, "61", dates, false));
            // 3000000 is beyond the last serial a date can have, so the raw text is returned.
            Assert.Equal("3000000", XlsxDeadline.Read(dated, "3000000", dates, false));
            // Style 0 is not in the date set, so the serial stays as raw text.
            Assert.Equal("45292", XlsxDeadline.Read(new XElement(S + "c", new XAttribute("s", 0)), "45292", dates, false));
            // t="str" marks a string cell, so its text is kept even though its style is a date
            // style.
            Assert.Equal("45292", XlsxDeadline.Read(new XElement(S + "c", new XAttribute("s", 1), new XAttribute("t", "str")), "45292", dates, false));
        }
    }
}
