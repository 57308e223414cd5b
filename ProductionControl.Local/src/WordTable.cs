using System.Linq;
using System.Xml.Linq;

namespace ProductionControl.Local
{
    internal static class WordTable
    {
        static readonly XNamespace W = WordExport.W;

        /// <summary>
        /// An empty table with fixed column widths in twips; callers add the rows. Header tables
        /// are drawn with single borders, the others have none. tblCellMar starts with 0 top and
        /// bottom.
        /// </summary>
        internal static XElement Create(int[] widths, bool header)
        {
            var borders = header ? new XElement(W + "tblBorders", new[] { "top", "left", "bottom", "right", "insideH", "insideV" }.Select(side => new XElement(W + side, new XAttribute(W + "val", "single"), new XAttribute(W + "sz", 4), new XAttribute(W + "space", 0), new XAttribute(W + "color", "000000")))) : null;
            return new XElement(W + "tbl",
                new XElement(W + "tblPr",
                    new XElement(W + "tblW", new XAttribute(W + "w", widths.Sum()), new XAttribute(W + "type", "dxa")),
                    borders,
                    new XElement(W + "tblLayout", new XAttribute(W + "type", "fixed")),
                    new XElement(W + "tblCellMar", new[] { "top", "bottom" }.Select(side => new XElement(W + side, new XAttribute(W + "w", 0), new XAttribute(W + "type", "dxa"))))),
                new XElement(W + "tblGrid", widths.Select(width => new XElement(W + "gridCol", new XAttribute(W + "w", width)))));
        }

        /// <summary>
        /// A cell of the given width holding one paragraph or table, or a sequence of them. tcPr
        /// always ends with vAlign center, which callers may change. span is the number of grid
        /// columns; tall above 1 starts a vertical merge that the rows below continue.
        /// </summary>
        internal static XElement Cell(int width, object content, string fill = null, int span = 1, int tall = 1)
        {
            return new XElement(W + "tc",
                new XElement(W + "tcPr",
                    new XElement(W + "tcW", new XAttribute(W + "w", width), new XAttribute(W + "type", "dxa")),
                    span > 1 ? new XElement(W + "gridSpan", new XAttribute(W + "val", span)) : null,
                    tall > 1 ? new XElement(W + "vMerge", new XAttribute(W + "val", "restart")) : null,
                    fill == null ? null : new XElement(W + "shd", new XAttribute(W + "val", "clear"), new XAttribute(W + "color", "auto"), new XAttribute(W + "fill", fill)),
                    new XElement(W + "vAlign", new XAttribute(W + "val", "center"))),
                content);
        }
    }
}
