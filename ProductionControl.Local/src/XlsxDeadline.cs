using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace ProductionControl.Local
{
    internal static class XlsxDeadline
    {
        /// <summary>
        /// A numeric cell with a date style becomes dd.MM.yyyy. A 1904 serial is moved by the 1462
        /// days between the systems; a 1900 serial below 60 gets one day back for the 29.02.1900
        /// that the 1900 system counts. Any other cell, or a serial outside the dates, keeps its
        /// value.
        /// </summary>
        internal static string Read(XElement cell, string value, HashSet<int> dateFormats, bool date1904)
        {
            int style;
            double serial;
            int.TryParse((string)cell.Attribute("s"), out style);
            if (((string)cell.Attribute("t") ?? "n") != "n" || !dateFormats.Contains(style)
                || !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out serial)) return value;
            serial += date1904 ? 1462 : serial < 60 ? 1 : 0;
            if (serial < 1 || serial >= 2958466) return value;
            return DateTime.FromOADate(serial).ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
        }
    }
}
