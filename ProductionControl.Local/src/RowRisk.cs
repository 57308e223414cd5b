/*
 * Binds a row's risk-level combo box to the row's RiskLevel and keeps the risk-related parts of
 * the row in step with it. Attach fills the editor with five fixed options, binds it two-way
 * through a normalizing converter and calls Update after each selection. RowRiskLifetime also
 * calls Update when the view loads and whenever the current act's RiskEnabled changes.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace ProductionControl.Local {
    internal static class RowRisk {
        internal static void Attach(RowView view) {
            RowRiskLifetime.Attach(view);
            var editor = (ComboBox)view.Surface.FindName("RiskEditor");
            editor.DisplayMemberPath = "Label";
            editor.SelectedValuePath = "Value";
            // The empty Value means no level. SelectedValuePath makes the combo exchange these
            // Value strings with RiskLevel, and both conversion directions pass through
            // RiskLevels.Normalize.
            editor.ItemsSource = new[] {
                new RowRiskOption { Value = "", Label = "Не указан" },
                new RowRiskOption { Value = "Low", Label = "Низкий" },
                new RowRiskOption { Value = "Medium", Label = "Средний" },
                new RowRiskOption { Value = "High", Label = "Высокий" },
                new RowRiskOption { Value = "Critical", Label = "Критический" }
            };
            editor.SetBinding(Selector.SelectedValueProperty, new Binding("RiskLevel") {
                Source = view.Row,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Converter = new RowRiskConverter()
            });
            editor.SelectionChanged += (sender, args) => {
                // The source is pushed explicitly before Update so that Update reads the new
                // RiskLevel. The change is marked only once the view is loaded, so the selection
                // made while the binding first applies does not count as an edit.
                editor.GetBindingExpression(Selector.SelectedValueProperty).UpdateSource();
                Update(view);
                if (view.IsLoaded) {
                    UiChanges.Mark(view.Ui);
                }
            };
        }

        internal static void Update(RowView view) {
            string level = RiskLevels.Normalize(view.Row.RiskLevel);
            // With no current act the risk block stays visible. The legacy hint appears only for a
            // row that has the Critical flag but no normalized level.
            bool enabled = view.Ui.Current == null || view.Ui.Current.RiskEnabled;
            ((FrameworkElement)view.Surface.FindName("RiskHost")).Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
            ((FrameworkElement)view.Surface.FindName("CriticalAlert")).Visibility = enabled && level == "Critical" ? Visibility.Visible : Visibility.Collapsed;
            ((FrameworkElement)view.Surface.FindName("LegacyCriticalHint")).Visibility = enabled && view.Row.Critical && string.IsNullOrEmpty(level) ? Visibility.Visible : Visibility.Collapsed;
            var editor = (ComboBox)view.Surface.FindName("RiskEditor");
            string background;
            switch (level) {
                case "Low":
                    background = "#E3F1CE";
                    break;
                case "Medium":
                    background = "#FFF4BE";
                    break;
                case "High":
                    background = "#FFE0B0";
                    break;
                case "Critical":
                    background = "#FAD9D6";
                    break;
                default:
                    background = "#FFFFFF";
                    break;
            }
            var color = (Color)ColorConverter.ConvertFromString(background);
            var current = editor.Background as SolidColorBrush;
            // A new brush is created only when the color differs, so repeated updates at the same
            // level leave the brush untouched.
            if (current == null || current.Color != color) {
                editor.Background = new SolidColorBrush(color);
            }
        }
    }

    internal sealed class RowRiskConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return RiskLevels.Normalize(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return RiskLevels.Normalize(value as string);
        }
    }

    internal static class RowRiskLifetime {
        /// <summary>
        /// Subscribes to the current act only while the view is loaded, because the act's handler
        /// list keeps the view reachable. The attached flag prevents a second subscription on
        /// repeated Loaded events. With no current act, no handlers are added.
        /// </summary>
        internal static void Attach(RowView view) {
            Act act = view.Ui.Current;
            if (act == null) {
                return;
            }
            bool attached = false;
            PropertyChangedEventHandler changed = (sender, args) => {
                if (args.PropertyName == "RiskEnabled") {
                    RowRisk.Update(view);
                }
            };
            view.Loaded += (sender, args) => {
                if (!attached) {
                    act.PropertyChanged += changed;
                    attached = true;
                }
                RowRisk.Update(view);
            };
            view.Unloaded += (sender, args) => {
                if (attached) {
                    act.PropertyChanged -= changed;
                    attached = false;
                }
            };
        }
    }

    internal sealed class RowRiskOption {
        public string Value { get; set; }
        public string Label { get; set; }
    }
}
