/*
 * Reads one named worksheet from an XLSX zip into a list of rows. Each row maps column letters to
 * string values, plus a "__RowNumber" key. The sheet's file is found through workbook.xml and its
 * relationships file. Shared strings are loaded once, and every cell goes through CellValue.
 * Column G of the "Нарушения" sheet is also passed to XlsxDeadline with the workbook's date
 * formats and date system. Structural problems stop the read with InvalidDataException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace ProductionControl.Local
{
    internal static class XlsxReader
    {
        internal static List<Dictionary<string, string>> ReadSheet(ZipArchive zip, string sheetName)
        {
            XNamespace main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
            XNamespace office = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
            XNamespace package = "http://schemas.openxmlformats.org/package/2006/relationships";
            XDocument workbook = XlsxXml.Load(zip, "xl/workbook.xml");
            HashSet<int> dateFormats = XlsxDateFormats.Load(zip);
            XElement workbookPr = workbook.Root.Element(main + "workbookPr");
            // The date1904 flag counts only as "1" or "true" in any case. A missing element or
            // attribute means the default date system.
            string date1904 = workbookPr == null ? "" : (string)workbookPr.Attribute("date1904");
            bool date1904Enabled = date1904 == "1"
                || string.Equals(date1904, "true", StringComparison.OrdinalIgnoreCase);
            // SingleOrDefault throws InvalidOperationException if two sheets share the name,
            // instead of picking one.
            XElement sheet = workbook.Descendants(main + "sheet")
                .SingleOrDefault(x => (string)x.Attribute("name") == sheetName);
            if (sheet == null)
            {
                throw new InvalidDataException("В книге отсутствует лист «" + sheetName + "».");
            }
            string relationId = (string)sheet.Attribute(office + "id");
            XDocument relations = XlsxXml.Load(zip, "xl/_rels/workbook.xml.rels");
            XElement relation = relations.Descendants(package + "Relationship")
                .SingleOrDefault(x => (string)x.Attribute("Id") == relationId);
            if (relation == null)
            {
                throw new InvalidDataException("Повреждена ссылка на лист «" + sheetName + "».");
            }
            string target = (string)relation.Attribute("Target");
            // An empty target or an external link is rejected before any path is built.
            if (string.IsNullOrWhiteSpace(target)
                || (string)relation.Attribute("TargetMode") == "External")
            {
                throw new InvalidDataException("Недопустимая ссылка на лист XLSX.");
            }
            // Relative targets are resolved against "xl/" through a dummy URI, so
            // "worksheets/sheet1.xml" becomes "xl/worksheets/sheet1.xml". "../x.xml" collapses to
            // "x.xml", which then fails the check below.
            string worksheetPath = target.StartsWith("/")
                ? target.TrimStart('/')
                : new Uri(new Uri("http://local/xl/"), target)
                    .AbsolutePath.TrimStart('/');
            // Only entries under xl/worksheets/ may be loaded as the sheet.
            if (!worksheetPath.StartsWith(
                "xl/worksheets/",
                StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Недопустимый путь листа в XLSX.");
            }
            XDocument worksheet = XlsxXml.Load(zip, worksheetPath);
            List<string> strings = new List<string>();
            // The shared string table is optional. Without it, any "s" cell fails the index check
            // in CellValue.
            if (zip.GetEntry("xl/sharedStrings.xml") != null)
            {
                XDocument shared = XlsxXml.Load(zip, "xl/sharedStrings.xml");
                strings = shared.Descendants(main + "si")
                    .Select(si => XlsxText.Read(si, main))
                    .ToList();
            }
            List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
            foreach (XElement row in worksheet.Descendants(main + "sheetData").Elements(main + "row"))
            {
                Dictionary<string, string> values = new Dictionary<string, string>(
                    StringComparer.OrdinalIgnoreCase);
                foreach (XElement cell in row.Elements(main + "c"))
                {
                    string reference = (string)cell.Attribute("r") ?? "";
                    // Column letters are the leading letters of the reference, so "AB12" gives
                    // "AB". A missing reference, or a second cell in the same column, aborts the
                    // read.
                    string column = new string(reference.TakeWhile(char.IsLetter)
                        .ToArray()).ToUpperInvariant();
                    if (column.Length == 0 || values.ContainsKey(column))
                    {
                        throw new InvalidDataException(
                            "Повторяющаяся или неверная ячейка " + reference + ".");
                    }
                    string value = CellValue(cell, strings, main);
                    if (sheetName == "Нарушения" && column == "G")
                    {
                        value = XlsxDeadline.Read(cell, value, dateFormats, date1904Enabled);
                    }
                    values.Add(column, value);
                }
                // The row's own r attribute is preferred. Without it, the position in the list is
                // used, so the third row becomes "3".
                values["__RowNumber"] = (string)row.Attribute("r")
                    ?? (rows.Count + 1).ToString();
                rows.Add(values);
            }
            return rows;
        }

        /// <summary>
        /// Turns one cell into text according to its type attribute, which is treated as "n" when
        /// absent. Formula cells, error cells, unknown types and out-of-range shared string indexes
        /// throw. Numbers, booleans and dates come back as the raw stored text; for example, a true
        /// boolean is "1".
        /// </summary>
        internal static string CellValue(XElement cell, List<string> strings, XNamespace n)
        {
            if (cell.Element(n + "f") != null)
            {
                throw new InvalidDataException(
                    "Формулы в импортируемых ячейках не поддерживаются.");
            }
            string type = (string)cell.Attribute("t") ?? "n";
            if (type == "inlineStr")
            {
                return XlsxText.Read(cell.Element(n + "is"), n);
            }
            // A cell without a v element reads as an empty string.
            string raw = (string)cell.Element(n + "v") ?? "";
            switch (type)
            {
                case "s":
                    int index;
                    if (!int.TryParse(raw, out index) || index < 0 || index >= strings.Count)
                    {
                        throw new InvalidDataException(
                            "Неверная ссылка на общую строку XLSX.");
                    }
                    return strings[index];
                case "e":
                    throw new InvalidDataException("В XLSX есть ячейка с ошибкой: " + raw);
                case "str":
                    return XlsxEscapes.Decode(raw);
                case "n":
                case "b":
                case "d":
                    return raw;
                default:
                    throw new InvalidDataException(
                        "Неизвестный тип ячейки XLSX: " + type);
            }
        }
    }
}
