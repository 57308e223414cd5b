/*
 * Saves releases of an act and keeps the "open ready act" button in step with the act's latest
 * saved release. A release is a timestamped folder holding the generated Word file and a JSON
 * serialization of the act. The folder is written under a ".pending" name and renamed to its final
 * name only after both files are written. A failed save removes the staging folder.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Json;
using System.Windows;
using SD = System.Drawing;
using System.Windows.Controls;

namespace ProductionControl.Local
{
    internal static class ReadyActButton
    {
        internal static void Wire(UiContext ui)
        {
            Button button = ui.Find<Button>("OpenReadyAct");
            button.Click += delegate
            {
                string ready = SavedAct.Latest(ui.Current);
                // If no saved release is found at click time, the button state is refreshed
                // instead of opening anything.
                if (ready == null) { Update(ui); return; }
                ExportOpen.Show(ready, ui.Find<TextBlock>("BottomStatus"));
            };
        }

        internal static void Update(UiContext ui)
        {
            Button button = ui.Find<Button>("OpenReadyAct");
            string ready = SavedAct.Latest(ui.Current);
            button.IsEnabled = ready != null;
            button.ToolTip = ready == null
                ? "После формирования Word здесь можно открыть сохранённый результат."
                : "Последний сохранённый выпуск. Более поздние правки черновика попадут в Word после нового формирования.";
        }
    }

    public static class ReleaseSnapshot
    {
        public static void Save(Act act, string documentPath)
        {
            Guid actId;
            // The id becomes a folder name, so a null act or an id that is not a Guid is rejected
            // before anything touches the disk.
            if (act == null || !Guid.TryParse(act.Id, out actId))
                throw new InvalidDataException("Неверный идентификатор акта для сохранения выпуска.");

            string root = Paths.Asset(Path.Combine("releases", actId.ToString()));
            // A millisecond timestamp plus a random Guid keeps two saves made in the same
            // millisecond from sharing a folder.
            string target = Path.Combine(root,
                DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + Guid.NewGuid().ToString("N"));
            string staging = target + ".pending";
            Directory.CreateDirectory(staging);
            try
            {
                File.Copy(documentPath, Path.Combine(staging, "act.docx"));
                // CreateNew throws if the file already exists instead of overwriting it.
                // Flush(true) pushes the JSON to disk before the rename.
                using (FileStream stream = new FileStream(Path.Combine(staging, "snapshot.json"),
                    FileMode.CreateNew, FileAccess.Write))
                {
                    new DataContractJsonSerializer(typeof(Act)).WriteObject(stream, act);
                    stream.Flush(true);
                }
                Directory.Move(staging, target);
            }
            finally
            {
                // After a successful Move the staging path is gone, so this runs only when a step
                // threw. It deletes just the two known files so the non-recursive Directory.Delete
                // finds an empty folder.
                if (Directory.Exists(staging))
                {
                    foreach (string partial in new[] { "act.docx", "snapshot.json" })
                    {
                        string partialPath = Path.Combine(staging, partial);
                        if (File.Exists(partialPath)) File.Delete(partialPath);
                    }
                    Directory.Delete(staging);
                }
            }
        }
    }
}
