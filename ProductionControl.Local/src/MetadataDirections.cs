/*
 * Edits the act's InspectionDirections text as a grid of fixed checkboxes plus a free-text box.
 * Bind splits the stored value into entries, ticks each checkbox whose label matches an entry
 * ignoring case, and puts every other entry in the text box. Save does the reverse: it joins the
 * ticked labels and typed entries one per line and writes them back only when the result differs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ProductionControl.Domain;

namespace ProductionControl.Local
{
    static class MetadataDirections
    {
        internal static void Bind(MetadataContext context)
        {
            var editor = context.Find<TextBox>("InspectionDirectionsEditor");
            var choices = context.Find<System.Windows.Controls.Primitives.UniformGrid>("DirectionChoices");
            string[] labels = { "Промышленная безопасность", "Охрана труда", "Противофонтанная безопасность", "Пожарная безопасность", "Электробезопасность", "Охрана окружающей среды" };
            // Stored entries are split on line breaks, semicolons and commas. A value of
            // "Электробезопасность; Crane checks" ticks one checkbox and leaves "Crane checks" for
            // the text box.
            var selected = (context.Act.InspectionDirections ?? "").Split(new[] { '\r', '\n', ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
            foreach (var label in labels)
            {
                var check = new CheckBox
                {
                    Content = label,
                    Margin = new Thickness(0, 0, 10, 10),
                    FontSize = 14,
                    IsChecked = selected.Contains(label, StringComparer.OrdinalIgnoreCase),
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Padding = new Thickness(4, 2, 0, 2)
                };
                choices.Children.Add(check);
                check.Click += delegate { Save(context); };
            }
            // The editor text is filled before the TextChanged handler is attached, so loading it
            // does not call Save.
            editor.Text = string.Join(Environment.NewLine, selected.Where(value => !labels.Contains(value, StringComparer.OrdinalIgnoreCase)));
            editor.TextChanged += delegate { Save(context); };
        }

        internal static void Save(MetadataContext context)
        {
            var checks = context.Find<System.Windows.Controls.Primitives.UniformGrid>("DirectionChoices").Children.OfType<CheckBox>()
                .Where(check => check.IsChecked == true).Select(check => (string)check.Content);
            // Typed text is split on line breaks and semicolons but not commas. A typed line
            // containing a comma is kept whole here, but it is split into separate entries the
            // next time Bind runs.
            var manual = context.Find<TextBox>("InspectionDirectionsEditor").Text.Split(new[] { '\r', '\n', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim()).Where(s => s.Length > 0);
            // Ticked labels come first, then typed entries. Case-insensitive duplicates keep their
            // first occurrence, so typing the name of a ticked label does not repeat it.
            string value = string.Join(Environment.NewLine, checks.Concat(manual).Distinct(StringComparer.OrdinalIgnoreCase));
            if (context.Act.InspectionDirections != value)
            {
                context.Act.InspectionDirections = value;
                MetadataSave.Changed(context);
            }
        }
    }
}
