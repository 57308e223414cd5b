/*
 * Tests the Word export of an act, the blank form and LegacyBridge. Acts are built in memory,
 * written as .docx, then opened as zip archives so the WordprocessingML in word/document.xml, the
 * relationships and the media entries can be read directly. The first test also writes a release
 * copy through ReleaseSnapshot and checks its files under the data folder. The last test needs no
 * files and checks that LegacyBridge hands back the act's own row objects and rejects bad photo or
 * id data.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using ProductionControl.Local;
using Xunit;

namespace ProductionControl.Tests.Local
{
    public class WordExportTests
    {
        static readonly XNamespace W = WordExport.W;

        /// <summary>
        /// A paragraph or cell's visible text is the concatenation of all its w:t runs, so
        /// formatting splits don't matter.
        /// </summary>
        static string Text(XElement element) { return string.Concat(element.Descendants(W + "t").Select(t => t.Value)); }

        static ActRow Row(string description)
        {
            var row = Defaults.NewRow();
            row.Description = description;
            return row;
        }

        [Fact]
        public void ActGoesToWordWithNumberedRowsPhotoFindingsProposalsAndSigners()
        {
            // DataFolder is disposed at the end of the using block, and the files written below go
            // under its folders.
            using (var data = new DataFolder())
            {
                var act = Defaults.NewAct();
                // Only this first photo has a real file; the second row photo points to a path
                // that is never created.
                string photo = Guid.NewGuid().ToString("D"), relative = "photos/" + act.Id + "/" + photo + ".jpg";
                Directory.CreateDirectory(Path.GetDirectoryName(Paths.Asset(relative)));
                // A small blank JPEG is enough for the exporter to embed.
                using (var bitmap = new Bitmap(40, 30)) bitmap.Save(Paths.Asset(relative), ImageFormat.Jpeg);
                var first = Row("Нет огнетушителя");
                first.Photos.Add(new PhotoEntry { Id = photo, RelativePath = relative, Caption = "вид" });
                first.Photos.Add(new PhotoEntry { Id = Guid.NewGuid().ToString("D"), RelativePath = "photos/нет.jpg" });
                act.Rows.Add(first);
                // An empty row in the middle must be left out of the table and must not take a
                // number.
                act.Rows.Add(Defaults.NewRow());
                act.Rows.Add(Row("Загромождён проход"));
                act.ConclusionItems = new ObservableCollection<ActTextItem> { new ActTextItem { Direction = "Пожарная безопасность", Text = "Огнетушители не проверены" } };
                act.ProposalItems = new ObservableCollection<ActTextItem> { new ActTextItem { Text = "Проверить огнетушители", Responsible = "Сидоров С.С.", Deadline = "01.06.2025" } };
                act.Commissions = new ObservableCollection<Commission> { new Commission { People = new ObservableCollection<ActSignatory> { new ActSignatory { FullName = "Иванов И.И.", Position = "инженер" } } } };
                act.AcknowledgementSigners = new ObservableCollection<ActSignatory> { new ActSignatory { FullName = "Петров П.П.", Position = "мастер" } };
                string path = Path.Combine(data.Folder, "акт.docx");
                WordExport.Save(act, path);
                // Called after the .docx exists, since the release is expected to contain a copy
                // named act.docx.
                ReleaseSnapshot.Save(act, path);

                using (var zip = ZipFile.OpenRead(path))
                {
                    var body = XDocument.Load(zip.GetEntry("word/document.xml").Open()).Root.Element(W + "body");
                    // The violations table is the first w:tbl after the paragraph whose text
                    // starts with "1. НАРУШЕНИЯ".
                    var table = body.Elements(W + "p").First(p => Text(p).StartsWith("1. НАРУШЕНИЯ")).ElementsAfterSelf(W + "tbl").First();
                    // Skip(1) drops the header row; cell 0 holds the number, cell 1 the
                    // description, cell 3 the photos.
                    var rows = table.Elements(W + "tr").Skip(1).Select(tr => tr.Elements(W + "tc").ToList()).ToList();
                    // The third act row is numbered 2 because the empty row was skipped.
                    Assert.Equal(new[] { "1 Нет огнетушителя", "2 Загромождён проход" }, rows.Select(cells => Text(cells[0]) + " " + Text(cells[1])));
                    Assert.Equal("rIdImage1", (string)rows[0][3].Descendants().Single(e => e.Name.LocalName == "blip").Attribute(WordExport.R + "embed"));
                    // The photo with no file gives a text placeholder in the same cell, not an
                    // image or an error.
                    Assert.Contains("Фото недоступно", Text(rows[0][3]));
                    Assert.NotEqual(0, zip.GetEntry("word/media/image1.jpeg").Length);
                    // Only the existing photo produces a media entry, named image1.jpeg and
                    // referenced from the document relationships.
                    Assert.Single(zip.Entries, e => e.FullName.StartsWith("word/media/"));
                    Assert.Contains("media/image1.jpeg", new StreamReader(zip.GetEntry("word/_rels/document.xml.rels").Open()).ReadToEnd());
                    var paragraphs = body.Descendants(W + "p").Select(Text).ToList();
                    // Conclusions are numbered under their direction, proposals carry
                    // "Ответственный:" and "Срок:" lines, commission members read "name —
                    // position" and acknowledgement signers "position, name".
                    foreach (var line in new[] { "1. Пожарная безопасность", "Огнетушители не проверены", "1. Проверить огнетушители", "Ответственный: Сидоров С.С.",
                        "Срок: 01.06.2025", "Подпись проверяющего:", "Иванов И.И. — инженер", "мастер, Петров П.П." })
                        Assert.Contains(line, paragraphs);
                }
                // Single() requires exactly one release folder for this act id.
                var release = Directory.GetDirectories(Path.Combine(data.Data, "releases", act.Id)).Single();
                Assert.True(File.Exists(Path.Combine(release, "act.docx")) && File.Exists(Path.Combine(release, "snapshot.json")));
            }
        }

        [Fact]
        public void BlankFormIsAReadableDocumentWithEmptyTableAndSignatureLines()
        {
            using (var data = new DataFolder())
            {
                string path = Path.Combine(data.Folder, "форма.docx");
                Directory.CreateDirectory(data.Folder);
                // SaveTemplate needs no act; the folder is created first, just as a caller would
                // have to.
                WordExport.SaveTemplate(path);
                using (var zip = ZipFile.OpenRead(path))
                {
                    var body = XDocument.Load(zip.GetEntry("word/document.xml").Open()).Root.Element(W + "body");
                    var table = body.Elements(W + "p").First(p => Text(p).StartsWith("1. НАРУШЕНИЯ")).ElementsAfterSelf(W + "tbl").First();
                    // Header row plus four rows left blank for filling in by hand.
                    Assert.Equal(5, table.Elements(W + "tr").Count());
                    Assert.Equal("", string.Concat(table.Elements(W + "tr").Skip(1).Select(Text)));
                    var paragraphs = body.Descendants(W + "p").Select(Text).ToList();
                    Assert.Contains("СОГЛАСОВАНО", paragraphs);
                    Assert.Contains("Подписи проверяющих", paragraphs);
                    Assert.Contains("3. ПРЕДЛОЖЕНИЯ ПО ИТОГАМ ПРОВЕРКИ", paragraphs);
                    // The form carries its own styles part.
                    Assert.NotNull(zip.GetEntry("word/styles.xml"));
                }
            }
        }

        [Fact]
        public void LegacyBridgeReturnsTheActsOwnRowsAndRefusesANullPhotoOrBadId()
        {
            var act = Defaults.NewAct();
            act.Rows.Add(Row("первая"));
            act.Rows.Add(Defaults.NewRow());
            act.Rows.Add(Row("третья"));
            // The returned list must hold the very same row objects, empty rows included, so
            // callers that change them change the act.
            var rows = LegacyBridge.Rows(act);
            Assert.Equal(3, rows.Count);
            for (int i = 0; i < 3; i++) Assert.Same(act.Rows[i], rows[i]);

            act.Rows[1].Photos.Add(null);
            // A null photo entry is refused with InvalidDataException.
            Assert.Throws<InvalidDataException>(() => LegacyBridge.Rows(act));
            act.Rows[1].Photos.Clear();
            act.Rows[2].Id = "не guid";
            // A row id that is not a GUID is refused with FormatException.
            Assert.Throws<FormatException>(() => LegacyBridge.Rows(act));
        }
    }
}
