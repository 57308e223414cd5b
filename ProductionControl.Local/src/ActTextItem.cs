/*
 * Defines an editable conclusion or proposal item of an act and a text normalizer for comparing
 * wording. Item properties raise PropertyChanged only when a value differs. The origin key, text
 * and direction sit beside the editable text and direction, and suggestion code selects items by
 * origin-key prefix such as "risk:". Normalize reduces a string to lower-case words separated by
 * single spaces while keeping digits, symbols and number formatting, so texts that differ only in
 * case, punctuation or spacing compare equal.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ProductionControl.Local
{
    public class ActTextItem : INotifyPropertyChanged
    {
        private string direction;
        private string text;
        private string responsible;
        private string deadline;
        private string originKey;
        private string originText;
        private string originDirection;

        public string Id { get; set; }
        public string OriginalNumberedText { get; set; }

        public string Direction
        {
            get { return direction; }
            set { if (direction != value) { direction = value; Notify("Direction"); } }
        }

        public string Text
        {
            get { return text; }
            set { if (text != value) { text = value; Notify("Text"); } }
        }

        public string Responsible
        {
            get { return responsible; }
            set { if (responsible != value) { responsible = value; Notify("Responsible"); } }
        }

        public string Deadline
        {
            get { return deadline; }
            set { if (deadline != value) { deadline = value; Notify("Deadline"); } }
        }

        public string OriginKey
        {
            get { return originKey; }
            set { if (originKey != value) { originKey = value; Notify("OriginKey"); } }
        }

        public string OriginText
        {
            get { return originText; }
            set { if (originText != value) { originText = value; Notify("OriginText"); } }
        }

        public string OriginDirection
        {
            get { return originDirection; }
            set { if (originDirection != value) { originDirection = value; Notify("OriginDirection"); } }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ActTextItem()
        {
            // Each new item gets a fresh GUID in "D" form.
            Id = Guid.NewGuid().ToString("D");
        }

        private void Notify(string property)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(property));
        }
    }

    /// <summary>Нейтральная очистка без описательных словарей: меняется только ничего не значащая разметка.</summary>
    public static class ActTextNormalization
    {
        /// <summary>
        /// Returns "" for null, empty or whitespace-only input.
        /// </summary>
        public static string Normalize(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return "";
            // Composes to NFC first, so a letter written with a separate combining accent matches
            // its precomposed form, then lowercases independently of culture.
            var input = text.Normalize(NormalizationForm.FormC).ToLowerInvariant();
            var builder = new StringBuilder();
            var separator = false;
            for (int i = 0; i < input.Length; i++)
            {
                var character = input[i];
                // The digit checks look at neighbours in the lowered input, not in the output
                // built so far.
                var before = i > 0 && char.IsDigit(input[i - 1]);
                var after = i + 1 < input.Length && char.IsDigit(input[i + 1]);
                // A dot, comma or colon between two digits is kept, as in "1,5" or "12:30".
                // Anywhere else it counts as a word break.
                var numericDecimalSeparator = before && after && (character == '.' || character == ',' || character == ':');
                // A hyphen, minus or dash is kept whenever a digit follows, even with no digit
                // before it. So "-5" and "5–10" keep it, while "a - b" drops it.
                var numericRangeSeparator = after && (character == '-' || character == '−' || character == '–' || character == '—');
                var category = char.GetUnicodeCategory(character);
                // Any character that is not a letter, digit, symbol, combining mark, numeric
                // separator or one of the listed signs acts as a word break. Whitespace and most
                // punctuation fall here.
                if (!char.IsLetterOrDigit(character) && !char.IsNumber(character) && !char.IsSymbol(character)
                    && category != UnicodeCategory.NonSpacingMark && category != UnicodeCategory.SpacingCombiningMark
                    && category != UnicodeCategory.EnclosingMark && !numericDecimalSeparator && !numericRangeSeparator
                    && "/%°+=<>×*^·".IndexOf(character) < 0)
                {
                    // A space is set pending only once output exists, so leading punctuation adds
                    // nothing. A run of breaks yields a single space, and trailing breaks add
                    // nothing.
                    separator = builder.Length > 0;
                    continue;
                }
                if (separator && builder.Length > 0) builder.Append(' ');
                // A decimal comma becomes a dot, so "1,5" and "1.5" normalize the same. For
                // example, "Height: 1,5 m!" becomes "height 1.5 m".
                if (numericDecimalSeparator && character == ',') character = '.';
                // Every dash variant collapses to an ASCII hyphen, so "5–10" becomes "5-10".
                if (numericRangeSeparator) character = '-';
                builder.Append(character);
                separator = false;
            }
            return builder.ToString();
        }
    }
}
