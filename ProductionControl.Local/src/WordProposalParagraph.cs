using System.Xml.Linq;

namespace ProductionControl.Local
{
    internal static class WordProposalParagraph
    {
        /// <summary>"1. Text", justified; details keeps it on the page of the detail lines that follow.</summary>
        internal static XElement Text(int number, string text, bool details)
        {
            return WordExport.P(number + ". " + text, false, "both", keepNext: details);
        }

        /// <summary>"Label: value" under a proposal, such as the responsible person or the deadline.</summary>
        internal static XElement Detail(string label, string value, bool keepNext = false)
        {
            return WordExport.P(label + ": " + value, false, "both", 22, keepNext);
        }
    }
}
