using System;
using System.IO;

namespace ProductionControl.Local {
    public static class SavedAct {
        /// <summary>
        /// The act.docx of the newest finished release of the act, as ReleaseSnapshot lays them
        /// out; null when there is none or the folder can't be read.
        /// </summary>
        public static string Latest(Act act) {
            Guid actId;
            if (act == null || !Guid.TryParse(act.Id, out actId)) return null;
            try {
                string root = Paths.Asset(Path.Combine("releases", actId.ToString()));
                if (!Directory.Exists(root)) return null;
                string[] releases = Directory.GetDirectories(root);
                // Release folder names start with a sortable timestamp.
                Array.Sort(releases, StringComparer.Ordinal);
                for (int i = releases.Length - 1; i >= 0; i--) {
                    if (releases[i].EndsWith(".pending", StringComparison.OrdinalIgnoreCase)) continue;
                    string document = Path.Combine(releases[i], "act.docx");
                    if (File.Exists(document)) return document;
                }
            } catch (IOException) {
            } catch (UnauthorizedAccessException) {
            }
            return null;
        }
    }
}
