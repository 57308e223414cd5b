/*
 * Reads the text of a shared-string or inline-string element. Direct t children and the t elements
 * inside r runs are joined in order. Other children are ignored, and the result is decoded by
 * XlsxEscapes. A null element gives an empty string.
 */
using System.Linq;
using System.Xml.Linq;
namespace ProductionControl.Local
{
    internal static class XlsxText
    {
        internal static string Read(XElement item, XNamespace n) {
            if (item == null) return "";
            return XlsxEscapes.Decode(string.Concat(item.Elements().Where(node => node.Name == n + "t" || node.Name == n + "r")
                .Select(node => node.Name == n + "t" ? node.Value : string.Concat(node.Elements(n + "t").Select(t => t.Value)))));
        }
    }
}
