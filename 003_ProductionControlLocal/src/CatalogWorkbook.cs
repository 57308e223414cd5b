using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace ProductionControl.Local
{
    /// <summary>
    /// The catalogue as an .xlsx: the visible sheet for editing and the hidden meta sheet with the
    /// revision it was written from. CatalogSource reads both back.
    /// </summary>
    static class CatalogWorkbook
    {
        internal const string Sheet = "Каталог", MetaSheet = "Meta";

        internal static void Export(List<CatalogEntry> entries, string path)
        {
            WritePackage(path, CatalogSheet.Build(entries), CatalogSheet.Meta(CatalogRevision.Of(entries)));
        }

        // The package around the two sheets: content types, relationships, the workbook (the meta
        // sheet hidden) and the styles with cell format 0 for the body and 1 for the header.
        static void WritePackage(string path, string sheet, string meta)
        {
            const string Main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main", Rels = "http://schemas.openxmlformats.org/package/2006/relationships", Office = "http://schemas.openxmlformats.org/officeDocument/2006/relationships", Sml = "application/vnd.openxmlformats-officedocument.spreadsheetml.";
            var parts = new Dictionary<string, string>
            {
                { "[Content_Types].xml", "<Types xmlns='http://schemas.openxmlformats.org/package/2006/content-types'><Default Extension='rels' ContentType='application/vnd.openxmlformats-package.relationships+xml'/><Default Extension='xml' ContentType='application/xml'/><Override PartName='/xl/workbook.xml' ContentType='" + Sml + "sheet.main+xml'/><Override PartName='/xl/worksheets/sheet1.xml' ContentType='" + Sml + "worksheet+xml'/><Override PartName='/xl/worksheets/sheet2.xml' ContentType='" + Sml + "worksheet+xml'/><Override PartName='/xl/styles.xml' ContentType='" + Sml + "styles+xml'/></Types>" },
                { "_rels/.rels", "<Relationships xmlns='" + Rels + "'><Relationship Id='rId1' Type='" + Office + "/officeDocument' Target='xl/workbook.xml'/></Relationships>" },
                { "xl/workbook.xml", "<workbook xmlns='" + Main + "' xmlns:r='" + Office + "'><sheets><sheet name='" + Sheet + "' sheetId='1' r:id='rId1'/><sheet name='" + MetaSheet + "' sheetId='2' state='hidden' r:id='rId2'/></sheets></workbook>" },
                { "xl/_rels/workbook.xml.rels", "<Relationships xmlns='" + Rels + "'><Relationship Id='rId1' Type='" + Office + "/worksheet' Target='worksheets/sheet1.xml'/><Relationship Id='rId2' Type='" + Office + "/worksheet' Target='worksheets/sheet2.xml'/><Relationship Id='rId3' Type='" + Office + "/styles' Target='styles.xml'/></Relationships>" },
                { "xl/styles.xml", "<styleSheet xmlns='" + Main + "'><fonts count='2'><font><sz val='11'/><name val='Calibri'/></font><font><b/><sz val='11'/><name val='Calibri'/></font></fonts><fills count='2'><fill><patternFill patternType='none'/></fill><fill><patternFill patternType='gray125'/></fill></fills><borders count='1'><border><left/><right/><top/><bottom/><diagonal/></border></borders><cellStyleXfs count='1'><xf numFmtId='0' fontId='0' fillId='0' borderId='0'/></cellStyleXfs><cellXfs count='2'><xf numFmtId='0' fontId='0' fillId='0' borderId='0' xfId='0' applyAlignment='1'><alignment vertical='top' wrapText='1'/></xf><xf numFmtId='0' fontId='1' fillId='0' borderId='0' xfId='0' applyFont='1' applyAlignment='1'><alignment vertical='top' wrapText='1'/></xf></cellXfs><cellStyles count='1'><cellStyle name='Normal' xfId='0' builtinId='0'/></cellStyles></styleSheet>" },
                { "xl/worksheets/sheet1.xml", sheet },
                { "xl/worksheets/sheet2.xml", meta }
            };
            ExportFile.Write(path, stream =>
            {
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                    foreach (var part in parts) using (var writer = new StreamWriter(zip.CreateEntry(part.Key, CompressionLevel.Optimal).Open())) writer.Write(part.Value);
            });
        }
    }
}
