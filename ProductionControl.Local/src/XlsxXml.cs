/*
 * Loads one named zip entry as an XDocument. A missing entry throws InvalidDataException with the
 * entry name. DTDs are prohibited, no external resolver is used, and the reader stops at 32 << 20
 * (33,554,432) characters.
 */
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Xml.Linq;

namespace ProductionControl.Local
{
    internal static class XlsxXml
    {
        internal static XDocument Load(ZipArchive zip, string name) {
            ZipArchiveEntry entry = zip.GetEntry(name);
            if (entry == null) throw new InvalidDataException("В XLSX отсутствует " + name + ".");
            using (Stream stream = entry.Open()) {
                XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings {
                    DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, MaxCharactersInDocument = 32 << 20
                });
                using (reader) return XDocument.Load(reader);
            }
        }
    }
}
