/*
 * Takes an edited catalog through preview to commit. A CatalogImportPlan is built against the
 * effective catalog, which is factory rows with overrides merged with the user's own templates.
 * CatalogPreview shows the plan's counts and before/after text, and CatalogCommit writes the
 * accepted rows into catalog-overrides.json. The plan carries a SHA-256 fingerprint of the catalog
 * it was built from. Commit recomputes that fingerprint from disk and refuses to write if it
 * differs, so a preview must be rebuilt after any catalog change. Helper types compare entries,
 * order numbered section paths, read and merge the override file, and build worksheet XML.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using S = System.Windows.Shapes;
using D = System.Windows.Documents;

namespace ProductionControl.Local
{
    static class CatalogCommit
    {
        // Повторная проверка защищает от случайного применения устаревшего предпросмотра.
        internal static string Apply(CatalogImportPlan plan, IEnumerable<CatalogEntry> own)
        {
            // The effective catalog is rebuilt from disk, not taken from the plan, so the
            // fingerprint catches any change made since the preview.
            var current = CatalogEffective.All(Catalog.Load(), own);
            if (plan.Revision != CatalogRevision.Of(current)) throw new InvalidDataException("Каталог изменился после предпросмотра. Загрузите файл заново.");
            // With no changes, no snapshot or override file is written, and null is returned
            // instead of a snapshot path.
            if (plan.Changes.Count == 0) return null;
            // Existing overrides are kept. A plan row replaces the override with the same id (case
            // ignored) and otherwise is added.
            var overrides = CatalogOverlay.Read().ToDictionary(row => row.Id, StringComparer.OrdinalIgnoreCase);
            foreach (var row in plan.Changes) overrides[row.Id] = row;
            Directory.CreateDirectory(Paths.Root);
            var history = Path.Combine(Paths.Root, "catalog-history"); Directory.CreateDirectory(history);
            // A millisecond timestamp plus a random GUID keeps snapshot names distinct, even for
            // two commits within one millisecond.
            var full = Path.Combine(history, "catalog-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + Guid.NewGuid().ToString("N") + ".json");
            // The pre-change effective catalog is saved before the override file is written, so
            // the previous edition is already on disk if that write fails.
            Write(full, current);
            Write(Path.Combine(Paths.Root, "catalog-overrides.json"), overrides.Values.ToList());
            return full;
        }

        // Сериализуем тем же контрактом, которым читается штатный каталог.
        internal static void Write(string path, List<CatalogEntry> rows)
        {
            ExportFile.Write(path, delegate(Stream stream)
            {
                new DataContractJsonSerializer(typeof(List<CatalogEntry>)).WriteObject(stream, rows);
            });
        }
    }

    static class CatalogDifference
    {
        // ID не входит в изменяемые поля; Доступно сравнивается как бизнес-значение, а не как текст.
        internal static bool Same(CatalogEntry left, CatalogEntry right)
        {
            // Null and empty strings count as equal, and Id, IsUser and Critical are ignored. For
            // example, two rows that differ only in Critical are Same.
            return (left.Category ?? "") == (right.Category ?? "") && (left.Text ?? "") == (right.Text ?? "")
                && (left.Norm ?? "") == (right.Norm ?? "") && (left.Tags ?? "") == (right.Tags ?? "")
                && left.Disabled == right.Disabled;
        }

        // Человек подтверждает пары «было/стало», а не множество отдельных строк.
        internal static string Describe(CatalogEntry before, CatalogEntry after)
        {
            // after must not be null, because its Id is always read. A null before gives the
            // new-entry heading and only the "Будет" block.
            var result = (before == null ? "НОВАЯ ЗАПИСЬ" : "ИЗМЕНЕНИЕ") + " · " + after.Id + "\n";
            if (before != null) result += "Было:\nРаздел: " + before.Category + "\nНарушение: " + before.Text + "\nОснование: " + before.Norm + "\nКлючевые слова: " + before.Tags + "\nДоступно: " + (before.Disabled ? "Нет" : "Да") + "\n";
            return result + "Будет:\nРаздел: " + after.Category + "\nНарушение: " + after.Text + "\nОснование: " + after.Norm + "\nКлючевые слова: " + after.Tags + "\nДоступно: " + (after.Disabled ? "Нет" : "Да");
        }
    }

    static class CatalogEffective
    {
        // Пользовательские и статические записи объединяются по ID; при совпадении ID остаётся статическая запись.
        internal static List<CatalogEntry> All(IEnumerable<CatalogEntry> shared, IEnumerable<CatalogEntry> own)
        {
            var result = new Dictionary<string, CatalogEntry>(StringComparer.OrdinalIgnoreCase);
            // Own rows go in first, so a shared row with the same id (case ignored) overwrites
            // them. Sorting by Category, then Text, then Id gives a stable order for equal inputs.
            foreach (var row in own ?? Enumerable.Empty<CatalogEntry>()) result[row.Id] = row;
            foreach (var row in shared ?? Enumerable.Empty<CatalogEntry>()) result[row.Id] = row;
            return result.Values.OrderBy(e => e.Category, StringComparer.OrdinalIgnoreCase).ThenBy(e => e.Text, StringComparer.OrdinalIgnoreCase).ThenBy(e => e.Id).ToList();
        }
    }

    /// <summary>
    /// This one shape is used for catalog.json, the override file, history snapshots and the
    /// revision hash. Every public property is serialized, so adding one changes every fingerprint.
    /// </summary>
    public class CatalogEntry
    {
        /// <summary>
        /// Must parse as a non-empty GUID that is unique within its file, or catalog.json and the
        /// override file fail to load.
        /// </summary>
        public string Id { get; set; }
        public string Category { get; set; }
        public string Text { get; set; }
        public string Norm { get; set; }
        public string Tags { get; set; }
        public bool IsUser { get; set; }
        public bool Critical { get; set; }
        /// <summary>
        /// True shows as "Нет" under Доступно, and false as "Да", both in the workbook and in the
        /// preview text.
        /// </summary>
        public bool Disabled { get; set; }
    }

    static class CatalogImport
    {
        internal static CatalogImportPlan Preview(List<CatalogEntry> current, string path)
        {
            return CatalogSource.Preview(current, path, true);
        }
    }

    sealed class CatalogImportPlan
    {
        /// <summary>
        /// Fingerprint from CatalogRevision.Of taken when the plan was built. CatalogCommit.Apply
        /// compares it with a fresh one before writing.
        /// </summary>
        internal string Revision;
        /// <summary>
        /// These counts fill the preview summary. Added and Edited also appear in the status line
        /// after a successful apply.
        /// </summary>
        internal int Added, Edited, Disabled, Enabled, Unchanged;
        internal bool Prepared;
        internal int SourceCount, Retained;
        /// <summary>
        /// Rows written to the override file on apply. When this list is empty, the Apply button is
        /// disabled and the preview shows that nothing changes.
        /// </summary>
        internal List<CatalogEntry> Changes = new List<CatalogEntry>();
        /// <summary>
        /// One text block per change, joined with a separator line in the preview window.
        /// </summary>
        internal List<String> Preview = new List<String>();
    }

    static class CatalogImportRow
    {
        internal static CatalogEntry Read(Dictionary<string, string> cells, Dictionary<string, CatalogEntry> current, HashSet<string> seen)
        {
            return CatalogRowParser.Read(cells, current, seen, true);
        }
    }

    static class CatalogMatch
    {
        internal static List<CatalogEntry> Find(UiContext ui, string query)
        {
            return string.IsNullOrWhiteSpace(query) ? new List<CatalogEntry>() : CatalogSearch.Find(ui, query, null, 8);
        }

        /// <summary>
        /// Null becomes "". Lower-casing is culture-invariant and ё folds to е, so "Ёлка" and
        /// "елка" normalize alike.
        /// </summary>
        internal static string Normalize(string text) { return (text ?? "").ToLowerInvariant().Replace('ё', 'е'); }
    }

    // Нумерация пунктов не является строковой: 1.10 в документе идёт после 1.9.
    public class CatalogOrder : IComparer<string>
    {
        // Сравнивается каждый путь раздела отдельно, чтобы точки внутри номеров не меняли структуру.
        public int Compare(string left, string right)
        {
            // Null is treated as an empty path. Segments split on " / " are compared pairwise,
            // left to right.
            var l = (left ?? "").Split(new[] { " / " }, StringSplitOptions.None); var r = (right ?? "").Split(new[] { " / " }, StringSplitOptions.None);
            var numbers = new ProductionControl.Domain.Entities.MethodologicalMaterials.RevisionObjectTypeCatalog.NumberComparer();
            for (var index = 0; index < Math.Min(l.Length, r.Length); index++)
            {
                var leftParts = NumberParts(l[index]); var rightParts = NumberParts(r[index]); int value = 0;
                // A segment that starts with a number sorts before one that does not, so "2
                // Прочее" comes before "Общие".
                if ((leftParts == null) != (rightParts == null)) return leftParts != null ? -1 : 1;
                if (leftParts != null)
                {
                    // Numeric parts are rejoined with dots for NumberComparer. On a tie, the
                    // segment with fewer parts comes first, and after that the full text decides
                    // by current culture, ignoring case.
                    value = numbers.Compare(string.Join(".", leftParts), string.Join(".", rightParts));
                    if (value == 0) value = leftParts.Length.CompareTo(rightParts.Length);
                }
                if (value == 0) value = string.Compare(l[index], r[index], StringComparison.CurrentCultureIgnoreCase);
                if (value != 0) return value;
            }
            // When every shared segment is equal, the shorter path wins, so a section precedes its
            // subsections.
            return l.Length.CompareTo(r.Length);
        }

        // Только строка целых чисел через точку считается нумерацией; обычный текст остаётся текстом.
        private static string[] NumberParts(string value)
        {
            // Only the first whitespace-separated token is examined, with trailing dots trimmed,
            // so "1.2. Текст" yields ["1","2"].
            var parts = value.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;
            var text = parts[0].TrimEnd('.'); var numbers = text.Split('.');
            // NumberStyles.None rejects signs, spaces and empty pieces, so "-1" or "1..2" leaves
            // the segment as plain text.
            foreach (var number in numbers) { int unused; if (!int.TryParse(number, NumberStyles.None, CultureInfo.InvariantCulture, out unused)) return null; }
            return numbers;
        }
    }

    static class CatalogOverlay
    {
        // Файл изменений появляется только после первого сохранения; пока его нет, изменений нет.
        internal static List<CatalogEntry> Read()
        {
            var path = Path.Combine(Paths.Root, "catalog-overrides.json");
            if (!File.Exists(path)) return new List<CatalogEntry>();
            using (var stream = File.OpenRead(path))
            {
                var rows = (List<CatalogEntry>)new DataContractJsonSerializer(typeof(List<CatalogEntry>)).ReadObject(stream);
                if (rows == null) throw new InvalidDataException("Не удалось прочитать изменения каталога.");
                var ids = new HashSet<Guid>();
                // One bad row rejects the whole override file, just as a bad row rejects
                // catalog.json.
                foreach (var row in rows) { Guid id; if (row == null || !Guid.TryParse(row.Id, out id) || id == Guid.Empty || !ids.Add(id) || string.IsNullOrWhiteSpace(row.Text)) throw new InvalidDataException("В изменениях каталога повреждена запись или повторяется ID."); }
                return rows;
            }
        }

        // Локальная запись заменяет заводскую и сохраняет свой ID; другие записи заводского файла не меняются.
        internal static List<CatalogEntry> Apply(List<CatalogEntry> factory)
        {
            // Ids compare ignoring case. An override replaces the factory row with the same id,
            // and an override with a new id is added.
            var result = factory.ToDictionary(row => row.Id, StringComparer.OrdinalIgnoreCase);
            foreach (var row in Read()) result[row.Id] = row;
            return result.Values.ToList();
        }
    }

    static class CatalogPreview
    {
        // Просмотр ограничен границей окна и подтверждением пользователя; ничего не меняется до ответа «Применить».
        internal static void Show(UiContext ui, CatalogImportPlan plan)
        {
            // Marks are cleared on each call, so they only ever describe the latest preview
            // window.
            CatalogPreviewTiming.Marks.Clear();
            var timing = System.Diagnostics.Stopwatch.StartNew();
            var window = new Window { Owner = ui.Window, Title = "Изменения каталога", Width = 900, Height = 680, MinWidth = 650, MinHeight = 420, WindowStartupLocation = WindowStartupLocation.CenterOwner, FontFamily = ui.Window.FontFamily, FontSize = 16, Background = ui.Window.Background };
            var panel = new DockPanel { Margin = new Thickness(18) };
            var summary = new TextBlock { Text = "Новых: " + plan.Added + ". Изменено: " + plan.Edited + ". Отключается: " + plan.Disabled + ". Возвращается: " + plan.Enabled + ".", FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 10) };
            DockPanel.SetDock(summary, Dock.Top); panel.Children.Add(summary);
            var hint = new TextBlock { Text = "Проверьте изменения ниже. Пропущенные в таблице записи сохраняются. Уже созданные акты не меняются. Перед применением будет сохранена предыдущая редакция каталога.", TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12) };
            DockPanel.SetDock(hint, Dock.Top); panel.Children.Add(hint);
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 12, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            // Enter triggers Apply through IsDefault and Escape triggers Close through IsCancel.
            // Apply stays disabled while the plan has no changes.
            var apply = new Button { Content = "Применить изменения", Padding = new Thickness(18, 9, 18, 9), IsDefault = true, IsEnabled = plan.Changes.Count > 0 };
            var cancel = new Button { Content = "Закрыть", Padding = new Thickness(18, 9, 18, 9), Margin = new Thickness(10, 0, 0, 0), IsCancel = true };
            cancel.Click += delegate { window.Close(); };
            apply.Click += delegate
            {
                // On success the catalog is reloaded so the UI sees the new overrides, and setting
                // DialogResult closes the window. On failure the error is logged and shown, and
                // the window stays open.
                try { CatalogCommit.Apply(plan, ui.State.OwnTemplates); ui.Catalog = Catalog.Load(); ui.Find<TextBlock>("BottomStatus").Text = "Каталог обновлён. Новых записей: " + plan.Added + "; изменено: " + plan.Edited + ". Предыдущая редакция сохранена."; window.DialogResult = true; }
                catch (Exception exc) { ErrorLog.Write(exc, "Применение изменений каталога"); MessageBox.Show(window, exc.Message, "Не удалось применить изменения", MessageBoxButton.OK, MessageBoxImage.Error); }
            };
            buttons.Children.Add(apply); buttons.Children.Add(cancel);
            DockPanel.SetDock(buttons, Dock.Bottom); panel.Children.Add(buttons);
            // Полный текст предпросмотра выводится в обычный TextBox.
            CatalogPreviewTiming.Marks.Add("before-textbox=" + timing.ElapsedMilliseconds);
            // Above 32768 characters of preview text, the vertical scroll bar is always shown
            // instead of appearing automatically.
            var box = new TextBox { IsReadOnly = true, TextWrapping = TextWrapping.Wrap, VerticalScrollBarVisibility = plan.Preview.Sum(value => value.Length) > 32768 ? ScrollBarVisibility.Visible : ScrollBarVisibility.Auto, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, Padding = new Thickness(10) };
            CatalogPreviewTiming.Marks.Add("textbox-created=" + timing.ElapsedMilliseconds);
            var preview = plan.Changes.Count == 0 ? "Изменений нет." : string.Join("\n\n────────────────────\n\n", plan.Preview);
            CatalogPreviewTiming.Marks.Add("text-joined=" + timing.ElapsedMilliseconds);
            box.Text = preview;
            CatalogPreviewTiming.Marks.Add("text-assigned=" + timing.ElapsedMilliseconds);
            panel.Children.Add(box);
            window.ContentRendered += delegate { CatalogPreviewTiming.Marks.Add("rendered=" + timing.ElapsedMilliseconds); };
            window.Loaded += delegate { CatalogPreviewTiming.Marks.Add("loaded=" + timing.ElapsedMilliseconds); };
            window.Content = panel;

            // ShowDialog blocks until the window closes, so the "closed" mark records how long the
            // user kept it open.
            window.ShowDialog();
            CatalogPreviewTiming.Marks.Add("closed=" + timing.ElapsedMilliseconds);
        }
    }

    static class CatalogRevision
    {
        // Отпечаток считается по нормализованной структуре полей, чтобы устаревший просмотр не был молча применён.
        internal static string Of(IEnumerable<CatalogEntry> entries)
        {
            // Sorting by id makes the hash independent of input order. Every serialized property,
            // IsUser and Critical included, affects it.
            var rows = entries.OrderBy(row => row.Id, StringComparer.OrdinalIgnoreCase).ToList();
            using (var stream = new MemoryStream()) using (var sha = SHA256.Create())
            {
                new DataContractJsonSerializer(typeof(List<CatalogEntry>)).WriteObject(stream, rows);
                // The 32-byte hash becomes 64 uppercase hex characters once BitConverter's dashes
                // are removed.
                return BitConverter.ToString(sha.ComputeHash(stream.ToArray())).Replace("-", "");
            }
        }
    }

    // Лист книги редактируется в Excel, поэтому пользовательский SpreadsheetML должен быть нормальным и без Shared Strings.
    static class CatalogSheet
    {
        static readonly XNamespace M = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        internal static readonly string[] Headers = new[] { "ID", "Раздел", "Формулировка нарушения", "Нормативное основание", "Ключевые слова", "Доступно" };
        internal static string Build(List<CatalogEntry> entries)
        {
            // Row 1 holds the headers with style index 1. Column letters are "A" plus the index,
            // which works only for up to 26 columns.
            var data = new XElement(M + "sheetData", new XElement(M + "row", new XAttribute("r", 1), Headers.Select((value, index) => XlsxCell.Text(M, ((char)('A' + index)) + "1", value, 1))));
            // Data rows start at 2. number ends on the last row written, which sizes the
            // autofilter range.
            var number = 1; foreach (var e in entries) { number++; var values = new[] { e.Id, e.Category, e.Text, e.Norm, e.Tags, e.Disabled ? "Нет" : "Да" }; data.Add(new XElement(M + "row", new XAttribute("r", number), values.Select((value, col) => XlsxCell.Text(M, "" + (char)('A' + col) + number, value, 0)))); }
            // Widths match Headers by position. The ID column is hidden, so its value travels with
            // each row but stays out of view.
            var widths = new[] { 38, 46, 78, 72, 34, 14 };
            // The frozen pane keeps the header row visible while scrolling.
            return new XDocument(new XElement(M + "worksheet",
                new XElement(M + "sheetViews", new XElement(M + "sheetView", new XAttribute("workbookViewId", 0), new XElement(M + "pane", new XAttribute("ySplit", 1), new XAttribute("topLeftCell", "B2"), new XAttribute("activePane", "bottomLeft"), new XAttribute("state", "frozen")))),
                new XElement(M + "cols", widths.Select((width, col) => new XElement(M + "col", new XAttribute("min", col + 1), new XAttribute("max", col + 1), new XAttribute("width", width), new XAttribute("customWidth", 1), new XAttribute("hidden", col == 0 ? 1 : 0)))),
                data, new XElement(M + "autoFilter", new XAttribute("ref", "A1:F" + Math.Max(2, number)))))
                .ToString();
        }

        // Скрытый лист подписан проверкой версии и контрольной суммой, чтобы другой файл не применился по ошибке.
        internal static string Meta(string revision)
        {
            // Three key/value rows in columns A and B: the marker, the format version, and the
            // revision the workbook was exported from.
            var rows = new[] { new[] { "Type", "AktariumCatalog" }, new[] { "Version", "1" }, new[] { "Revision", revision } };
            return new XDocument(new XElement(M + "worksheet", new XElement(M + "sheetData", rows.Select((pair, index) => new XElement(M + "row", new XAttribute("r", index + 1), XlsxCell.Text(M, "A" + (index + 1), pair[0], 0), XlsxCell.Text(M, "B" + (index + 1), pair[1], 0)))))).ToString();
        }
    }
}
