/*
 * Round-trips the catalogue through a spreadsheet. The effective catalogue (loaded entries plus
 * the user's own templates) is exported to .xlsx and its sheet XML is edited directly. Previewing
 * the import yields a plan counting edits, additions, disabled entries and unchanged rows, and
 * committing it writes an overrides file and a history snapshot. Edit unzips the workbook, changes
 * the first sheet's sheetData and zips it back. Refused applies such an edit and returns the
 * message of the InvalidDataException that Preview throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Xml.Linq;
using ProductionControl.Local;
using Xunit;

namespace ProductionControl.Tests.Local
{
    public class CatalogTests
    {
        /// <summary>
        /// The SpreadsheetML main namespace that the sheet's elements live in.
        /// </summary>
        static readonly XNamespace M = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";

        // An own template as TemplateAction.Save makes it: no tags.
        static readonly List<CatalogEntry> Own = new List<CatalogEntry> { new CatalogEntry { Id = Guid.NewGuid().ToString(), Category = "Своё", Text = "Своя формулировка", Norm = "", IsUser = true } };

        static string Exported(DataFolder data, string name)
        {
            Directory.CreateDirectory(data.Folder);
            var path = Path.Combine(data.Folder, name);
            // Every export and preview includes Own, so the own template shows up as an unchanged
            // row.
            CatalogWorkbook.Export(CatalogEffective.All(Catalog.Load(), Own), path);
            return path;
        }

        static CatalogImportPlan Preview(string path) { return CatalogImport.Preview(CatalogEffective.All(Catalog.Load(), Own), path); }

        /// <summary>Rewrites the data of the catalogue sheet (the first sheet) inside the .xlsx.</summary>
        static void Edit(string path, Action<XElement> edit)
        {
            // Extracts into a sibling folder named after the file, which is deleted once the
            // workbook is rebuilt.
            var parts = path + ".parts"; ZipFile.ExtractToDirectory(path, parts);
            var part = Path.Combine(parts, "xl", "worksheets", "sheet1.xml");
            var sheet = XDocument.Load(part);
            edit(sheet.Descendants(M + "sheetData").Single());
            // The old workbook is deleted first because ZipFile.CreateFromDirectory will not
            // overwrite an existing file.
            sheet.Save(part); File.Delete(path);
            ZipFile.CreateFromDirectory(parts, path); Directory.Delete(parts, true);
        }

        /// <summary>
        /// Returns the text element of the cell with the given reference, such as C2; setting its
        /// Value changes that cell's text.
        /// </summary>
        static XElement Cell(XElement data, string reference) { return data.Descendants(M + "c").Single(c => (string)c.Attribute("r") == reference).Descendants(M + "t").Single(); }

        static string Refused(string path, Action<XElement> edit)
        {
            Edit(path, edit);
            return Assert.Throws<InvalidDataException>(() => Preview(path)).Message;
        }

        [Fact]
        public void CatalogueEditedInExcelPreviewsAsOneEditAndOneAdditionAndCommits()
        {
            using (var data = new DataFolder())
            {
                var before = CatalogEffective.All(Catalog.Load(), Own);
                var path = Exported(data, "catalog.xlsx");
                Edit(path, sheet =>
                {
                    // Row 1 is the header, so C2 holds the first entry's text.
                    Cell(sheet, "C2").Value = "Исправленная формулировка";
                    // After one header row and Count data rows, the new row is number Count + 2.
                    // Its empty id in column A makes it an addition, and columns B to F hold the
                    // category, text, norm, an empty cell and the availability flag.
                    sheet.Add(new XElement(M + "row", new XAttribute("r", before.Count + 2), new[] { "", "Новое направление", "Новая формулировка", "п. 1", "", "Да" }
                        .Select((value, col) => XlsxCell.Text(M, (char)('A' + col) + (before.Count + 2).ToString(), value, 0))));
                });
                var plan = Preview(path);
                // One edit, one addition, and every other existing row unchanged.
                Assert.Equal(new[] { 1, 1, before.Count - 1 }, new[] { plan.Edited, plan.Added, plan.Unchanged });

                // Apply returns the path of the history snapshot, which still holds the entry's
                // text from before the commit.
                var history = CatalogCommit.Apply(plan, Own);
                Assert.True(File.Exists(Path.Combine(data.Data, "catalog-overrides.json")));
                Assert.Equal(Path.Combine(data.Data, "catalog-history"), Path.GetDirectoryName(history));
                using (var stream = File.OpenRead(history))
                    Assert.Equal(before[0].Text, ((List<CatalogEntry>)new DataContractJsonSerializer(typeof(List<CatalogEntry>)).ReadObject(stream)).Single(e => e.Id == before[0].Id).Text);
                var loaded = Catalog.Load();
                Assert.Equal("Исправленная формулировка", loaded.Single(e => e.Id == before[0].Id).Text);
                // The added entry receives a real, non-empty Guid id.
                Assert.Contains(loaded, e => e.Text == "Новая формулировка" && e.Category == "Новое направление" && Guid.Parse(e.Id) != Guid.Empty);
            }
        }

        [Fact]
        public void UnchangedWorkbookWritesNothingAndAStalePlanOrWorkbookIsRefused()
        {
            using (var data = new DataFolder())
            {
                var stale = Exported(data, "old.xlsx");
                var unchanged = Preview(stale);
                Assert.Empty(unchanged.Changes);
                // A plan with no changes writes nothing and returns null, and the Data folder is
                // not even created.
                Assert.Null(CatalogCommit.Apply(unchanged, Own));
                Assert.False(Directory.Exists(data.Data));

                // A flipped «Доступно» counts as a disabled entry, and its commit changes the catalogue.
                var path = Exported(data, "new.xlsx");
                // F3 is the second entry's availability cell.
                Edit(path, sheet => Cell(sheet, "F3").Value = "Нет");
                var plan = Preview(path);
                Assert.Equal(1, plan.Disabled);
                CatalogCommit.Apply(plan, Own);
                Assert.Single(Catalog.Load(), e => e.Disabled);

                // The plan was previewed before the later commit, so applying it now is refused.
                Assert.Contains("изменился после предпросмотра", Assert.Throws<InvalidDataException>(() => CatalogCommit.Apply(unchanged, Own)).Message);
                // The workbook was exported before that commit, so previewing it is refused as
                // well.
                Assert.Contains("изменился после выгрузки", Assert.Throws<InvalidDataException>(() => Preview(stale)).Message);
            }
        }

        [Fact]
        public void BadSheetRowsAreRefusedNamingTheRow()
        {
            using (var data = new DataFolder())
            {
                var path = Exported(data, "catalog.xlsx");
                // Copying row 2's id into row 3 makes a duplicate id, and the message names row 3.
                var message = Refused(path, sheet => Cell(sheet, "A3").Value = Cell(sheet, "A2").Value);
                Assert.StartsWith("Строка 3: ", message);
                Assert.EndsWith("повторяется.", message);
                // An id not in the catalogue, a blank text and a changed header are each refused
                // with their own message.
                Assert.EndsWith("нет в каталоге.", Refused(Exported(data, "unknown.xlsx"), sheet => Cell(sheet, "A2").Value = Guid.NewGuid().ToString()));
                Assert.StartsWith("Строка 4: не заполнена", Refused(Exported(data, "blank.xlsx"), sheet => Cell(sheet, "C4").Value = " "));
                Assert.StartsWith("Первая строка листа", Refused(Exported(data, "header.xlsx"), sheet => Cell(sheet, "C1").Value = "Текст"));
            }
        }

        [Fact]
        public void OverridesReplaceByIdIgnoringCaseAndADamagedFileIsRefused()
        {
            using (var data = new DataFolder())
            {
                var shipped = Catalog.Load();
                // The id is upper-cased to show that overrides match ids without regard to case;
                // the override replaces its entry instead of adding one.
                var edited = new CatalogEntry { Id = shipped[0].Id.ToUpperInvariant(), Category = shipped[0].Category, Text = "Заменено" };
                Directory.CreateDirectory(data.Data);
                CatalogCommit.Write(Path.Combine(data.Data, "catalog-overrides.json"), new List<CatalogEntry> { edited });
                var loaded = Catalog.Load();
                Assert.Equal(shipped.Count, loaded.Count);
                Assert.Equal("Заменено", loaded.Single(e => string.Equals(e.Id, shipped[0].Id, StringComparison.OrdinalIgnoreCase)).Text);

                // The same id twice in the overrides file makes loading fail.
                CatalogCommit.Write(Path.Combine(data.Data, "catalog-overrides.json"), new List<CatalogEntry> { edited, edited });
                Assert.Throws<InvalidDataException>(() => Catalog.Load());
            }
        }

        [Fact]
        public void DirectionTreeHoldsSubdirectionEntriesUnderCaseInsensitivePaths()
        {
            Func<string, CatalogEntry> entry = category => new CatalogEntry { Id = Guid.NewGuid().ToString(), Category = category, Text = "т" };
            // Categories split on " / " into nested directions. Each node holds its whole
            // subtree's entries, so the root has all four and Электро holds both. Spellings that
            // differ only in case share a node, keeping the first spelling. Электроника stays
            // separate from Электро, and a null category appears only at the root.
            var tree = TreeNode.Build(new[] { entry("Электро / Щиты"), entry("электро / Кабели"), entry("Электроника"), entry(null) });
            Assert.Equal(4, tree.Entries.Count);
            Assert.Equal(new[] { "Электро", "Электроника" }, tree.Children.Select(c => c.Path));
            Assert.Equal(2, tree.Children[0].Entries.Count);
            Assert.Equal("Электро / Щиты", tree.Children[0].Children[0].Path);
            // CatalogOrder compares leading dotted numbers numerically (1.9 before 1.10) and puts
            // text without a number after them.
            Assert.Equal(new[] { "1.9 Б", "1.10 А", "Общее" }, new[] { "Общее", "1.10 А", "1.9 Б" }.OrderBy(p => p, new CatalogOrder()));
        }
    }
}
