/*
 * Locates the Data folder beside the executable and resolves attachment paths inside it. A path is
 * rejected if it is blank, rooted or contains a colon, or if it leaves the folder once normalized.
 */
using System;
using System.IO;

namespace ProductionControl.Local {
    public static class Paths {
        public static string Root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");

        public static string Asset(string relative) {
            if (string.IsNullOrWhiteSpace(relative) || Path.IsPathRooted(relative) || relative.IndexOf(':') >= 0)
                throw new InvalidDataException("Недопустимый путь вложения.");
            string root = Path.GetFullPath(Root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(root, relative));
            // For example photos/../../x resolves above the root and fails this prefix check.
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Недопустимый путь вложения.");
            return full;
        }
    }
}
