namespace ProductionControl.Local
{
    internal static class WordFindingText
    {
        /// <summary>The finding's own text, trimmed; its direction is printed in the left column.</summary>
        internal static string Display(ActTextItem item)
        {
            return item.Text.Trim();
        }
    }
}
