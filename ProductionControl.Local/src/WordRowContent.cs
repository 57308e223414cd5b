using System.Collections.Generic;
using System.Xml.Linq;

namespace ProductionControl.Local
{
    /// <summary>What of a violation row reaches Word. Free of WPF types.</summary>
    public static class WordRowContent
    {
        /// <summary>
        /// True when the row prints something: a description, a norm, a photo, or a risk level
        /// while risk is on. A fresh row from Defaults.NewRow has none, so it gets no number and
        /// stays out of Word.
        /// </summary>
        public static bool HasContent(ActRow row, bool riskEnabled)
        {
            return !string.IsNullOrWhiteSpace(row.Description) || !string.IsNullOrWhiteSpace(row.Norm)
                || row.Photos != null && row.Photos.Count > 0
                || riskEnabled && !string.IsNullOrWhiteSpace(row.RiskLevel);
        }

        /// <summary>
        /// The description cell: the description in one paragraph. The risk level has its own
        /// column, so riskEnabled changes nothing here.
        /// </summary>
        public static List<XElement> Description(ActRow row, bool riskEnabled)
        {
            return new List<XElement> { WordExport.P(row.Description, size: 22) };
        }
    }
}
