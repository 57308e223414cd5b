using System.Collections.Generic;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace ProductionControl.Local
{
    internal static class XlsxDateFormats
    {
        /// <summary>
        /// The cellXfs indexes whose number format is a date: a built-in date or time id (14-22,
        /// 45-47) or a custom code with d, m or y outside quotes, escapes and [sections]. A custom
        /// code given for a built-in id wins. Without styles.xml the set is empty.
        /// </summary>
        internal static HashSet<int> Load(ZipArchive zip)
        {
            HashSet<int> result = new HashSet<int>();
            if (zip.GetEntry("xl/styles.xml") == null) return result;
            XNamespace main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
            XDocument styles = XlsxXml.Load(zip, "xl/styles.xml");
            Dictionary<int, string> custom = new Dictionary<int, string>();
            foreach (XElement format in styles.Root.Elements(main + "numFmts").Elements(main + "numFmt"))
            {
                int id;
                if (int.TryParse((string)format.Attribute("numFmtId"), out id)) custom[id] = (string)format.Attribute("formatCode") ?? "";
            }
            int index = 0;
            foreach (XElement xf in styles.Root.Elements(main + "cellXfs").Elements(main + "xf"))
            {
                int id;
                string code;
                int.TryParse((string)xf.Attribute("numFmtId"), out id);
                if (custom.TryGetValue(id, out code)
                    ? Regex.IsMatch(Regex.Replace(code, @"""[^""]*""|\\.|[_*].|\[[^\]]*\]", ""), "[dmyDMY]")
                    : id >= 14 && id <= 22 || id >= 45 && id <= 47) result.Add(index);
                index++;
            }
            return result;
        }
    }
}
