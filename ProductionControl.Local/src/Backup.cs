/*
 * Writes a zip of every file under the data folder to a chosen path, refusing destinations inside
 * that folder or files that already exist. The archive is built in a uniquely named .tmp file
 * beside the target and is moved into place only after it is flushed to disk. The finally block
 * deletes the temporary file whenever the move did not happen.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace ProductionControl.Local {
    public static class Backup {
        public static void Create(string destination) {
            if (string.IsNullOrWhiteSpace(destination))
                throw new ArgumentException("Не выбран файл архива.", "destination");
            if (!Directory.Exists(Paths.Root))
                throw new DirectoryNotFoundException("Нет сохранённых данных.");
            string output = Path.GetFullPath(destination);
            string dataRoot = Path.GetFullPath(Paths.Root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // An archive inside the data folder would be swept into its own file list. The
            // trailing separator keeps a sibling folder such as DataOld from matching the prefix.
            if (output.StartsWith(dataRoot, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Архив нужно сохранить вне папки данных.");
            string parent = Path.GetDirectoryName(output);
            if (!Directory.Exists(parent)) Directory.CreateDirectory(parent);
            if (File.Exists(output)) throw new IOException("Файл архива уже существует: " + output);
            string partial = output + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try {
                using (FileStream stream = new FileStream(partial, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None)) {
                    using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create, true)) {
                        string[] files = Directory.GetFiles(Paths.Root, "*", SearchOption.AllDirectories);
                        foreach (string file in files) {
                            // Entry names are relative to the data folder with forward slashes,
                            // for example Root\photos\a.jpg becomes photos/a.jpg.
                            string entry = Path.GetFullPath(file).Substring(dataRoot.Length).Replace('\\', '/');
                            archive.CreateEntryFromFile(file, entry, CompressionLevel.Optimal);
                        }
                    }
                    stream.Flush(true);
                }
                File.Move(partial, output);
            } finally {
                if (File.Exists(partial)) File.Delete(partial);
            }
        }
    }
}
