/*
 * Imports image files into the data folder as photo entries. Every source is validated first, then
 * each file is copied under a new GUID name into photos or photos/<act guid>. If any step fails,
 * the copies made so far are deleted. Validation requires the file to exist, have a listed image
 * extension and decode to an image of at least 1 by 1 pixel, and decoder failures are turned into
 * InvalidDataException. RecoveryMessage builds the user-facing text for a damaged state file and
 * mentions the .bak copy when one exists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace ProductionControl.Local {
    public static class PhotoStorage {
        /// <summary>
        /// Returns an empty list for null paths. Each entry gets an empty caption and a relative
        /// path such as photos/&lt;guid&gt;.jpg, which Paths.Asset accepts.
        /// </summary>
        public static List<PhotoEntry> Add(string[] paths, string actId = null) {
            List<PhotoEntry> added = new List<PhotoEntry>();
            if (paths == null) return added;
            List<string> sources = PhotoValidation.Validate(paths);
            List<string> copies = new List<string>();
            try {
                string directory = "photos";
                if (actId != null) {
                    Guid id;
                    if (!Guid.TryParse(actId, out id))
                        throw new InvalidDataException("Неверный идентификатор проверки для фото.");
                    // The parsed GUID is reformatted, so only its canonical form reaches the
                    // directory name, never the raw actId text.
                    directory += "/" + id.ToString("D");
                }
                Directory.CreateDirectory(Paths.Asset(directory));
                foreach (string source in sources) {
                    string id = Guid.NewGuid().ToString("D");
                    string relative = directory + "/" + id + Path.GetExtension(source).ToLowerInvariant();
                    string target = Paths.Asset(relative);
                    // The target is recorded before copying so the catch block can remove it if
                    // the copy or a later step fails; the Exists check skips targets that were
                    // never written.
                    copies.Add(target);
                    File.Copy(source, target, false);
                    added.Add(new PhotoEntry { Id = id, RelativePath = relative, Caption = "" });
                }
                return added;
            } catch {
                foreach (string file in copies) if (File.Exists(file)) File.Delete(file);
                throw;
            }
        }
    }

    internal static class PhotoValidation {
        internal static List<string> Validate(string[] paths) {
            List<string> sources = new List<string>();
            foreach (string path in paths) {
                if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                    throw new FileNotFoundException("Фотография не найдена.", path);
                string extension = Path.GetExtension(path).ToLowerInvariant();
                if (extension != ".jpg" && extension != ".jpeg" && extension != ".png" &&
                    extension != ".bmp" && extension != ".gif" && extension != ".tif" && extension != ".tiff")
                    throw new InvalidDataException("Неподдерживаемый формат фотографии: " + extension);
                // Image.FromFile keeps the file locked, so close it immediately after a basic pixel check.
                try { using (Image image = Image.FromFile(path)) if (image.Width < 1 || image.Height < 1) throw new InvalidDataException("Пустое изображение: " + path); }
                catch (ArgumentException error) { throw new InvalidDataException("Не удалось прочитать изображение. Проверьте формат файла: " + path, error); }
                catch (OutOfMemoryException error) { throw new InvalidDataException("Не удалось прочитать изображение. Файл может быть повреждён или слишком велик: " + path, error); }
                // Full paths are returned so the later copies do not depend on the current
                // directory.
                sources.Add(Path.GetFullPath(path));
            }
            return sources;
        }
    }

    internal static class RecoveryMessage {
        internal static string For(string path, string reason) {
            string text = reason + Environment.NewLine + path + Environment.NewLine +
                "Файлы не изменены. Перед восстановлением сохраните копию всей папки Data.";
            if (File.Exists(path + ".bak"))
                text += Environment.NewLine + "Есть предыдущая копия: " + path + ".bak" + Environment.NewLine +
                    "При закрытой программе её можно скопировать в state.json. Последние изменения в ней могут отсутствовать.";
            return text;
        }
    }
}
