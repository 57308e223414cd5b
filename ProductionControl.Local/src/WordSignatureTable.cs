using System.Collections.Generic;
using System.Xml.Linq;

namespace ProductionControl.Local
{
    internal static class WordSignatureTable
    {
        static readonly XNamespace W = WordExport.W;

        /// <summary>
        /// One row per signer: name, a line to sign and the date. With empty false, a blank name or
        /// date gets a line to fill in by hand. headings adds a repeated heading row and borders.
        /// </summary>
        internal static XElement Build(IEnumerable<ActSignatory> signers, bool empty = true, bool headings = false)
        {
            var widths = new[] { 4638, 2500, 2500 };
            var blank = empty ? "" : "____________________";
            var table = WordTable.Create(widths, headings);
            if (headings) table.Add(new XElement(W + "tr", new XElement(W + "trPr", new XElement(W + "tblHeader")), WordTable.Cell(widths[0], WordExport.P("Должность, Ф. И. О.", true, "center", 22)), WordTable.Cell(widths[1], WordExport.P("Подпись", true, "center", 22)), WordTable.Cell(widths[2], WordExport.P("Дата", true, "center", 22))));
            foreach (var signer in signers)
                table.Add(new XElement(W + "tr",
                    WordTable.Cell(widths[0], WordExport.P(string.IsNullOrWhiteSpace(signer.FullName) ? blank : signer.FullName, size: 22)),
                    WordTable.Cell(widths[1], WordExport.P("______________", false, "center", 22)),
                    WordTable.Cell(widths[2], WordExport.P(string.IsNullOrWhiteSpace(signer.Date) ? blank : signer.Date, false, "center", 22))));
            return table;
        }
    }
}
