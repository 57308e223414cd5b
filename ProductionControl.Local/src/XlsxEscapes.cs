using System.Globalization;
using System.Text.RegularExpressions;

namespace ProductionControl.Local
{
    /// <summary>
    /// The _xHHHH_ escapes of the OOXML string type. Encode writes characters that XML cannot hold
    /// (and CR, which XML parsers turn into LF) as escapes, and writes the "_" that starts an
    /// escape-like text as _x005F_, so Decode gives back the original text.
    /// </summary>
    internal static class XlsxEscapes
    {
        internal static string Encode(string text)
        {
            string escaped = Regex.Replace(text ?? "", "_(?=x[0-9A-Fa-f]{4}_)", "_x005F_");
            return Regex.Replace(escaped, @"[\x00-\x08\x0B-\x1F\uFFFE\uFFFF]|[\uD800-\uDBFF](?![\uDC00-\uDFFF])|(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]",
                match => "_x" + ((int)match.Value[0]).ToString("X4") + "_");
        }

        /// <summary>
        /// One left-to-right pass, so "_x005F_x0041_" gives "_x0041_".
        /// </summary>
        internal static string Decode(string text)
        {
            return Regex.Replace(text ?? "", "_x([0-9A-Fa-f]{4})_",
                match => ((char)int.Parse(match.Groups[1].Value, NumberStyles.HexNumber)).ToString());
        }
    }
}
