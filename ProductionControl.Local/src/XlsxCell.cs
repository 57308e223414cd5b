using System.Xml.Linq;

namespace ProductionControl.Local
{
    internal static class XlsxCell
    {
        /// <summary>
        /// An inline-string cell, so the workbook needs no shared strings. style is the cellXfs
        /// index: 0 body, 1 header.
        /// </summary>
        internal static XElement Text(XNamespace ns, string reference, string value, int style)
        {
            return new XElement(ns + "c", new XAttribute("r", reference), new XAttribute("s", style),
                new XAttribute("t", "inlineStr"), new XElement(ns + "is", new XElement(ns + "t",
                    new XAttribute(XNamespace.Xml + "space", "preserve"), XlsxEscapes.Encode(value))));
        }
    }
}
