/*
 * Builds worksheet XML for exporting an act's rows, plus a small metadata sheet. Build writes a
 * header row and then one row per act row across columns A–M. It fixes column widths, hides
 * technical columns, freezes the header and adds an autofilter. Meta writes a two-row key/value
 * sheet with the act id and the value "2" under "Version". Both return the XML as one unformatted
 * string.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace ProductionControl.Local
{
    internal static class XlsxSheet
    {
        internal static string Build(Act act)
        {
            XNamespace ns = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
            string[] headers = { "ID", "Каталог ID", "Описание", "Нормативное основание",
                "Направление", "Рекомендация", "Срок", "Ответственный",
                "Критично", "Риск", "Объект ID", "Объект", "Вид нарушения" };
            XElement data = new XElement(ns + "sheetData");
            data.Add(new XElement(ns + "row", new XAttribute("r", 1),
                new XAttribute("ht", 34), new XAttribute("customHeight", 1),
                headers.Select((h, c) => XlsxCell.Text(ns, (char)('A' + c) + "1", h, 1))));
            int number = 2;
            foreach (ActRow row in act.Rows)
            {
                // The object name comes from the first inspection object with a matching id. It is
                // empty when no object matches or the list is null.
                InspectionObject source = act.InspectionObjects == null ? null
                    : act.InspectionObjects.FirstOrDefault(item => item.Id == row.ObjectId);
                // Value order must match the headers array. Critical becomes "Да" or "Нет", and
                // the risk code becomes its caption.
                string[] values = { row.Id, row.CatalogId, row.Description, row.Norm,
                    row.Category, row.Recommendation, row.Deadline, row.Responsible,
                    row.Critical ? "Да" : "Нет", RiskLevels.Caption(row.RiskLevel),
                    row.ObjectId, source == null ? "" : source.Name, row.RepeatGroup };
                data.Add(new XElement(ns + "row", new XAttribute("r", number),
                    new XAttribute("ht", 60), new XAttribute("customHeight", 1),
                    values.Select((v, c) => XlsxCell.Text(ns,
                        (char)('A' + c) + number.ToString(), v, 0))));
                number++;
            }
            XElement cols = new XElement(ns + "cols");
            int[] widths = { 38, 38, 72, 52, 32, 52, 18, 34, 14, 18, 38, 36, 40 };
            for (int c = 0; c < widths.Length; c++)
            {
                cols.Add(new XElement(ns + "col", new XAttribute("min", c + 1), new XAttribute("max", c + 1),
                    new XAttribute("width", widths[c]), new XAttribute("customWidth", 1),
                    new XAttribute("hidden", c < 2 || c == 8 || c == 10 || (c == 9 && !act.RiskEnabled) ? 1 : 0)));
            }
            XDocument doc = new XDocument(new XDeclaration("1.0", "utf-8", null),
                new XElement(ns + "worksheet",
                    new XElement(ns + "sheetViews", new XElement(ns + "sheetView",
                        new XAttribute("workbookViewId", 0),
                        new XElement(ns + "pane", new XAttribute("ySplit", 1),
                            new XAttribute("topLeftCell", "C2"), new XAttribute("activePane", "bottomLeft"),
                            new XAttribute("state", "frozen")))),
                    new XElement(ns + "sheetFormatPr", new XAttribute("defaultRowHeight", 18)),
                    cols, data, new XElement(ns + "autoFilter", new XAttribute("ref", "A1:M" + Math.Max(2, number - 1)))));
            return doc.ToString(SaveOptions.DisableFormatting);
        }

        internal static string Meta(string actId)
        {
            XNamespace ns = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
            // The metadata keys sit in column A and their values in column B.
            XDocument doc = new XDocument(new XDeclaration("1.0", "utf-8", null),
                new XElement(ns + "worksheet", new XElement(ns + "sheetData",
                    new XElement(ns + "row", new XAttribute("r", 1), XlsxCell.Text(ns, "A1", "ActID", 0), XlsxCell.Text(ns, "B1", actId, 0)),
                    new XElement(ns + "row", new XAttribute("r", 2), XlsxCell.Text(ns, "A2", "Version", 0), XlsxCell.Text(ns, "B2", "2", 0)))));
            return doc.ToString(SaveOptions.DisableFormatting);
        }
    }
}
