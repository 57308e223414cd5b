using System;
using System.IO;

namespace ProductionControl.Local {
    public static class ExportFile {
        /// <summary>
        /// Writes through a temporary file beside the target, which replaces the target only once
        /// the callback has finished. I/O and access errors reach the caller as they are.
        /// </summary>
        public static void Write(string path, Action<Stream> write) {
            string target = Path.GetFullPath(path);
            string partial = target + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try {
                using (FileStream stream = new FileStream(partial, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None)) {
                    write(stream);
                    stream.Flush(true);
                }
                if (File.Exists(target)) File.Replace(partial, target, null);
                else File.Move(partial, target);
            } finally {
                if (File.Exists(partial)) File.Delete(partial);
            }
        }
    }
}
