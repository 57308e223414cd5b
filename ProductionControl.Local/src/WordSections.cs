using System.Xml.Linq;

namespace ProductionControl.Local
{
    /// <summary>
    /// A4 sections. Portrait keeps 2 cm margins, leaving 9638 twips of text width; landscape keeps
    /// 1.5 cm at the sides, leaving 15138.
    /// </summary>
    internal static class WordSections
    {
        static readonly XNamespace W = WordExport.W;

        /// <summary>An empty paragraph that ends the section before it; landscape is that section's orientation.</summary>
        internal static XElement Break(bool landscape)
        {
            return new XElement(W + "p", new XElement(W + "pPr", Properties(landscape)));
        }

        /// <summary>Section properties; as the last child of the body they cover the last section.</summary>
        internal static XElement Properties(bool landscape)
        {
            var side = landscape ? 850 : 1134;
            return new XElement(W + "sectPr",
                new XElement(W + "pgSz", new XAttribute(W + "w", landscape ? 16838 : 11906), new XAttribute(W + "h", landscape ? 11906 : 16838), landscape ? new XAttribute(W + "orient", "landscape") : null),
                new XElement(W + "pgMar", new XAttribute(W + "top", 1134), new XAttribute(W + "right", side), new XAttribute(W + "bottom", 1134), new XAttribute(W + "left", side), new XAttribute(W + "header", 709), new XAttribute(W + "footer", 709), new XAttribute(W + "gutter", 0)));
        }
    }
}
