using System.Windows;

namespace ProductionControl.Local
{
    /// <summary>
    /// A smart-input suggestion shows the entry's text with its norm below, as the catalogue menu
    /// does.
    /// </summary>
    static class SuggestionTemplate
    {
        internal static DataTemplate Create() { return CatalogMenuTemplate.Create(); }
    }
}
