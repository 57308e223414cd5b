using System;
using System.Windows.Controls;

namespace ProductionControl.Local
{
    internal static class WordRelease
    {
        /// <summary>
        /// Writes the open act to path, then keeps a release copy in Data. Returns false only when
        /// the release copy fails; a failed document write throws to the caller.
        /// </summary>
        internal static bool Save(UiContext ui, string path)
        {
            WordExport.Save(ui.Current, path);
            try
            {
                ReleaseSnapshot.Save(ui.Current, path);
            }
            catch (Exception error)
            {
                ErrorLog.Write(error, "Копия выпуска Word");
                ui.Find<TextBlock>("BottomStatus").Text = "Копия выпуска не сохранена: " + error.Message;
                return false;
            }
            // The new release makes "open saved Word" available.
            ReadyActButton.Update(ui);
            return true;
        }
    }
}
