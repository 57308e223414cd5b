/*
 * Opens the export panel, passing true as its flag.
 */
using System.Windows;

namespace ProductionControl.Local
{
    public static class WordAction
    {
        public static void Export(UiContext ui)
        {
            ExportPanel.Show(ui, true);
        }
    }
}
