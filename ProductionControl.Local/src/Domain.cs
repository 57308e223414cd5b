/*
 * Domain types and helper routines for inspection acts. Commission and InspectionObject raise
 * change notifications for bound views, and Defaults seeds new acts and rows. FindingDirection
 * sorts statistic rows into safety directions, and FindingDrafts turns each direction into a draft
 * conclusion. The migration classes fill structured people and kind fields from older free-text
 * fields. The sync classes flatten structured collections back into those text fields.
 * MetadataSync runs InspectionDetailsMigration before it formats anything, and InspectionScope
 * finishes by calling LogicSync so the act's Site text matches its inspection objects.
 */
#pragma warning disable 1591
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace ProductionControl.Local {
    /// <summary>
    /// Only Name and Members raise PropertyChanged, and only when the new value differs. When
    /// People is null, InspectionDetailsMigration parses it from Members and keeps the old text in
    /// LegacyMembers.
    /// </summary>
    public class Commission : INotifyPropertyChanged {
        string name, members;
        public ObservableCollection<ActSignatory> People { get; set; }
        public string LegacyMembers { get; set; }
        public string Name { get { return name; } set { if (name != value) { name = value; Notify("Name"); } } }
        public string Members { get { return members; } set { if (members != value) { members = value; Notify("Members"); } } }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot cause a null dereference.
        /// </summary>
        void Notify(string property) { var handler = PropertyChanged; if (handler != null) handler(this, new PropertyChangedEventArgs(property)); }
    }
    public class CommissionPreset {
        public string Name { get; set; }
        public string Members { get; set; }
        public ObservableCollection<ActSignatory> People { get; set; }
    }
    public static class Defaults {
        /// <summary>
        /// All three dates start as today in day.month.year text. Rows starts as an empty
        /// collection, so callers can add to it without a null check.
        /// </summary>
        public static Act NewAct() { return new Act { Id = System.Guid.NewGuid().ToString(), Title = "Новая проверка", Date = System.DateTime.Today.ToString("dd.MM.yyyy"), BeginDate = System.DateTime.Today.ToString("dd.MM.yyyy"), EndDate = System.DateTime.Today.ToString("dd.MM.yyyy"), Copies = "1", Rows = new ObservableCollection<ActRow>() }; }
        public static ActRow NewRow() { return new ActRow { Id = System.Guid.NewGuid().ToString(), Photos = new ObservableCollection<PhotoEntry>() }; }
    }
    internal static class FindingDirection {
        internal static string For(ActStatisticRow row) {
            // Only the text before the first " / " is used, and a leading outline number is
            // removed, so "2.1. охрана труда / Площадка" becomes "охрана труда". The pattern needs
            // whitespace after the number.
            var prefix = System.Text.RegularExpressions.Regex.Replace((row.Direction ?? "").Split(new[] { " / " }, System.StringSplitOptions.None)[0].Trim(), @"^\d+(?:\.\d+)*[.]?\s+", "");
            var known = new[] { "Охрана труда", "Промышленная безопасность", "Противофонтанная безопасность", "Пожарная безопасность", "Электробезопасность", "Охрана окружающей среды", "Экологическая безопасность" };
            // The match ignores case but returns the canonical spelling from the list.
            // "Экологическая безопасность" can only come from this step, because no keyword check
            // below returns it.
            foreach (var d in known) if (string.Equals(prefix, d, System.StringComparison.OrdinalIgnoreCase)) return d;
            // The description is lowercased and ё becomes е, so the patterns below only need one
            // spelling. The checks run in a fixed order and the first hit wins: a description that
            // mentions both a fire and a cable is filed under fire safety. Text matching no check
            // falls through to "Общие нарушения".
            var t = (row.Description ?? "").ToLowerInvariant().Replace('ё', 'е');
            if (System.Text.RegularExpressions.Regex.IsMatch(t, @"противофонтан|превентор|\bпво\b")) return "Противофонтанная безопасность";
            if (System.Text.RegularExpressions.Regex.IsMatch(t, @"пожар|огнетуш")) return "Пожарная безопасность";
            if (System.Text.RegularExpressions.Regex.IsMatch(t, @"отход|окружающ.{0,8}сред|загрязнен.{0,12}почв|разлив.{0,12}нефт")) return "Охрана окружающей среды";
            if (System.Text.RegularExpressions.Regex.IsMatch(t, @"электро|кабел|заземлен|розетк")) return "Электробезопасность";
            if (System.Text.RegularExpressions.Regex.IsMatch(t, @"огражден|проход|переход|лестниц|падени|высот|предохранительн.{0,5}пояс|наряд.{0,2}допуск|аварийн.{0,5}освещен")) return "Охрана труда";
            if (System.Text.RegularExpressions.Regex.IsMatch(t, @"\bопо\b|кран|подъемн|освидетельствован|промышленн.{0,5}безопасност|сосуд.{0,15}давлен")) return "Промышленная безопасность";
            return "Общие нарушения";
        }
    }
    internal static class FindingDrafts {
        internal static void Add(ActSuggestionSet result, ActStatisticsSnapshot snapshot) {
            // When the snapshot has no Rows, rows are rebuilt from the groups. Each group yields
            // one row per row number, carrying the group label as the description and the group
            // direction.
            var rows = snapshot.Rows ?? snapshot.Groups.SelectMany(group => group.RowNumbers.Select(number => new ActStatisticRow { Number = number, Description = group.Label, Direction = group.Direction })).ToList();
            // Rows are sorted by number before grouping. GroupBy keeps first-appearance order, so
            // directions appear in order of their lowest-numbered row, and findings keep row order
            // within each direction.
            foreach (var direction in rows.OrderBy(row => row.Number).GroupBy(FindingDirection.For)) {
                // Descriptions that normalize alike count as one finding. The first one's text is
                // kept, trimmed of trailing periods and semicolons.
                var findings = direction.GroupBy(row => ActTextNormalization.Normalize(row.Description)).Select(group => group.First().Description.Trim().TrimEnd('.', ';'));
                // Findings are joined with ";" and a newline, and a single period ends the list.
                // For example, "A." and "B" produce "A;" then "B.". The key is "direction:" plus
                // the direction name.
                result.Conclusions.Add(GeneratedText.Create("direction:" + direction.Key, direction.Key, string.Join(";" + System.Environment.NewLine, findings) + "."));
            }
        }
    }
    internal static class GeneratedText {
        internal static ActTextItem Create(string key, string direction, string text) {
            // The Origin fields keep a second copy of the text and direction as generated, next to
            // the key.
            return new ActTextItem { Text = text, Direction = direction, OriginKey = key, OriginText = text, OriginDirection = direction };
        }
    }
    public static class InspectionDetailsMigration {
        /// <summary>
        /// Each step is guarded, so the method can run repeatedly. A people list is parsed only
        /// while it is null, and the text it came from is saved in the matching Legacy field.
        /// </summary>
        public static void Apply(Act act) {
            if (act == null) return;
            if (act.ResponsiblePeople == null) { act.LegacyResponsible = act.InspectionResponsible; act.ResponsiblePeople = PeopleText.Parse(act.InspectionResponsible); }
            if (act.Commissions != null) foreach (var group in act.Commissions) if (group != null && group.People == null) { group.LegacyMembers = group.Members; group.People = PeopleText.Parse(group.Members); }
            // Once InspectionKindMigrated is set, the only remaining work is to fill a missing
            // InspectionKindText from InspectionKind.Display.
            if (act.InspectionKindMigrated) { if (act.InspectionKindText == null) act.InspectionKindText = InspectionKind.Display(act); return; }
            var text = (act.InspectionType ?? "").Trim();
            // The type is split only if it consists entirely of these words. "Плановая комплексная
            // проверка" gives planning "Плановая" and coverage "Комплексная". "Внеплановая" is
            // tested first, so it wins over "Плановая".
            if (System.Text.RegularExpressions.Regex.IsMatch(text, @"^(?:(?:комплексная|целевая|плановая|внеплановая|проверка)\s*)+$", System.Text.RegularExpressions.RegexOptions.IgnoreCase)) {
                if (System.Text.RegularExpressions.Regex.IsMatch(text, @"\bвнеплановая\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase)) act.InspectionPlanning = "Внеплановая"; else if (System.Text.RegularExpressions.Regex.IsMatch(text, @"\bплановая\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase)) act.InspectionPlanning = "Плановая";
                if (System.Text.RegularExpressions.Regex.IsMatch(text, @"\bкомплексная\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase)) act.InspectionCoverage = "Комплексная"; else if (System.Text.RegularExpressions.Regex.IsMatch(text, @"\bцелевая\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase)) act.InspectionCoverage = "Целевая";
            } else if (text.Length > 0) act.InspectionCoverage = text;
            act.InspectionKindMigrated = true;
            // The trimmed original wording is kept, and Display returns it in preference to
            // recombining planning and coverage.
            if (act.InspectionKindText == null) act.InspectionKindText = text;
        }
    }
    internal static class InspectionKind {
        internal static string Display(Act act) {
            // When no kind text is stored, the non-blank planning and coverage values are joined
            // with a space, so "Плановая" and "Целевая" give "Плановая Целевая".
            return act.InspectionKindText ?? string.Join(" ", new[] { act.InspectionPlanning, act.InspectionCoverage }.Where(s => !string.IsNullOrWhiteSpace(s)));
        }
    }
    public class InspectionObject : INotifyPropertyChanged {
        string name, division, responsible;
        public string Id { get; set; }
        public string ResponsibleName { get; set; }
        public string ResponsiblePosition { get; set; }
        public bool ResponsibleMigrated { get; set; }
        public string LegacyResponsible { get; set; }
        public string SourceUnitId { get; set; }
        public string StructurePath { get; set; }
        public string Name { get { return name; } set { if (name != value) { name = value; Notify("Name"); } } }
        public string Division { get { return division; } set { if (division != value) { division = value; Notify("Division"); } } }
        public string Responsible { get { return responsible; } set { if (responsible != value) { responsible = value; Notify("Responsible"); } } }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each new object gets a hyphenated GUID as its Id.
        /// </summary>
        public InspectionObject() { Id = System.Guid.NewGuid().ToString("D"); }
        void Notify(string property) { var handler = PropertyChanged; if (handler != null) handler(this, new PropertyChangedEventArgs(property)); }
    }
    public static class InspectionScope {
        public static InspectionObject Include(AppState state, Act act, OrgUnit unit) {
            // A unit that is not in state.Units is rejected with null.
            if (unit == null || !state.Units.Contains(unit)) return null;
            ActLogicMigration.Normalize(act);
            var scope = new System.Collections.Generic.List<OrgUnit>();
            var seen = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
            // The loop walks parent links and inserts each unit at the front, so scope runs from
            // the root down to the chosen unit. A repeated Id ends the walk, which prevents
            // endless loops on cyclic parent chains.
            for (var cursor = unit; cursor != null && seen.Add(cursor.Id); cursor = state.Units.FirstOrDefault(value => value.Id == cursor.ParentId)) scope.Insert(0, cursor);
            var path = string.Join(" / ", scope.Select(value => value.Name));
            // The division drops the unit itself. Root, Shop, Site gives path "Root / Shop / Site"
            // and division "Root / Shop". A top-level unit gets an empty division.
            var division = string.Join(" / ", scope.Take(scope.Count - 1).Select(value => value.Name));
            var existing = act.InspectionObjects.FirstOrDefault(value => string.Equals(value.SourceUnitId, unit.Id, System.StringComparison.OrdinalIgnoreCase));
            // If an object already exists for this unit, it is returned unchanged, and no sync
            // runs.
            if (existing != null) return existing;
            var item = new InspectionObject { SourceUnitId = unit.Id, StructurePath = path, Name = unit.Name, Division = division };
            act.InspectionObjects.Add(item);
            // The organization name is taken from the root unit only while it is blank.
            if (string.IsNullOrWhiteSpace(act.Organization)) act.Organization = scope[0].Name;
            LogicSync.Apply(act);
            return item;
        }
    }
    internal static class LogicLegacyItems {
        internal static ObservableCollection<ActSignatory> Signers(string name, string position) {
            var result = new ObservableCollection<ActSignatory>();
            // Both of these methods return an empty collection for blank input, and otherwise a
            // single entry.
            if (!string.IsNullOrWhiteSpace(name) || !string.IsNullOrWhiteSpace(position)) result.Add(new ActSignatory { FullName = name, Position = position });
            return result;
        }
        internal static ObservableCollection<ActTextItem> Texts(string text) {
            var result = new ObservableCollection<ActTextItem>();
            if (!string.IsNullOrWhiteSpace(text)) result.Add(new ActTextItem { Text = text });
            return result;
        }
    }
    public static class LogicSync {
        public static void Apply(Act act) {
            if (act == null) return;
            ActLogicMigration.Normalize(act);
            // Null items and blank values are skipped, and the rest are joined one per line. Names
            // and positions are filtered separately. So when some signers lack one of the two, a
            // line in AgreedBy need not match the same line in AgreedPosition.
            act.Conclusions = string.Join(System.Environment.NewLine, act.ConclusionItems.Where(item => item != null && !string.IsNullOrWhiteSpace(item.Text)).Select(item => item.Text));
            act.Recommendations = string.Join(System.Environment.NewLine, act.ProposalItems.Where(item => item != null && !string.IsNullOrWhiteSpace(item.Text)).Select(item => item.Text));
            act.AgreedBy = string.Join(System.Environment.NewLine, act.AgreementSigners.Where(item => item != null && !string.IsNullOrWhiteSpace(item.FullName)).Select(item => item.FullName));
            act.AgreedPosition = string.Join(System.Environment.NewLine, act.AgreementSigners.Where(item => item != null && !string.IsNullOrWhiteSpace(item.Position)).Select(item => item.Position));
            act.ApprovedBy = string.Join(System.Environment.NewLine, act.ApprovalSigners.Where(item => item != null && !string.IsNullOrWhiteSpace(item.FullName)).Select(item => item.FullName));
            act.ApprovedPosition = string.Join(System.Environment.NewLine, act.ApprovalSigners.Where(item => item != null && !string.IsNullOrWhiteSpace(item.Position)).Select(item => item.Position));
            act.Site = string.Join(System.Environment.NewLine, act.InspectionObjects.Where(item => item != null && !string.IsNullOrWhiteSpace(item.Name)).Select(item => item.Name));
        }
    }
    public static class MetadataMigration {
        public static void Normalize(AppState state) {
            if (state == null) return;
            // Acts that already have Commissions are skipped completely, including the
            // ShowApproval check. A non-null list, even an empty one, stops any later run from
            // adding the default commission again.
            if (state.CommissionPresets == null) state.CommissionPresets = new List<CommissionPreset>();
            if (state.Acts == null) return;
            foreach (var act in state.Acts) {
                if (act == null || act.Commissions != null) continue;
                act.Commissions = new ObservableCollection<Commission>();
                if (!string.IsNullOrWhiteSpace(act.Commissioners)) act.Commissions.Add(new Commission { Name = "Состав проверки", Members = act.Commissioners });
                // Existing approval data turns the approval block on, so migrated acts keep
                // showing it.
                if (!string.IsNullOrWhiteSpace(act.ApprovedBy) || !string.IsNullOrWhiteSpace(act.ApprovedPosition)) act.ShowApproval = true;
            }
        }
    }
    public static class MetadataSync {
        public static void Apply(Act act) {
            // Nothing happens while Commissions is null, so MetadataMigration.Normalize must run
            // first. The people-list migration runs next, so the People lists exist before they
            // are formatted.
            if (act == null || act.Commissions == null) return;
            InspectionDetailsMigration.Apply(act);
            // Members is rewritten from People each time, so the structured list is the source of
            // the text.
            foreach (var group in act.Commissions.Where(group => group != null)) group.Members = PeopleText.Format(group.People);
            act.InspectionResponsible = PeopleText.Format(act.ResponsiblePeople);
            // Every member text is split on semicolons and line breaks, then trimmed, with empty
            // parts dropped. "A; B" becomes "A" and "B" on separate lines. Duplicates across
            // commissions are kept.
            act.Commissioners = string.Join(System.Environment.NewLine, act.Commissions.Where(group => group != null && !string.IsNullOrWhiteSpace(group.Members)).SelectMany(group => group.Members.Split(new[] { ';', '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries)).Select(member => member.Trim()).Where(member => member.Length > 0));
        }
    }
    public sealed class ObjectHeading {
        public string Id { get; set; }
        public string BeforeRowId { get; set; }
        public string ObjectId { get; set; }
    }
}
