/*
 * Builds the WPF editor for one act row in code. A bordered surface holds a heading host, then a
 * row line: the number button, action and photo columns docked right, and a central stack with
 * description, norm, catalogue buttons, object and risk pickers and warning texts. An insertion
 * host follows the line. Parts the helpers need are registered by name in a name scope owned by
 * Surface. The constructor binds description and norm two-way to the row, registers the view in
 * ui.Views, and then attaches the suggestion, wiring, heading, risk, object and photo helpers in a
 * fixed order.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace ProductionControl.Local {
    /// <summary>
    /// The editor of one violation row. The named parts live in the Surface's own name scope and
    /// are wired by the row's Attach helpers; the view registers itself in ui.Views.
    /// </summary>
    public class RowView : UserControl {
        /// <summary>
        /// Mutable, unlike Row; the constructor sets it to the context the helpers use.
        /// </summary>
        public UiContext Ui;
        public readonly ActRow Row;
        /// <summary>
        /// Root visual and owner of the name scope, so every Part name must be unique within it.
        /// </summary>
        public readonly Border Surface = new Border {
            Background = Brushes.White, BorderBrush = new SolidColorBrush(Color.FromRgb(190, 204, 221)), BorderThickness = new Thickness(1d),
            CornerRadius = new CornerRadius(6d), Padding = new Thickness(8d), Margin = new Thickness(0d, 0d, 0d, 6d)
        };
        /// <summary>
        /// Enter inserts a newline here, and the binding below pushes each keystroke to
        /// Row.Description.
        /// </summary>
        public readonly TextBox Editor = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, FontSize = 16d, MinHeight = 56d, Padding = new Thickness(4d) };
        public readonly TextBox Norm = new TextBox { TextWrapping = TextWrapping.Wrap, FontSize = 14d };
        /// <summary>
        /// The label is docked left and Norm, as DockPanel's last child, fills the remaining width.
        /// </summary>
        public readonly DockPanel NormHost = new DockPanel { Margin = new Thickness(0d, 5d, 0d, 0d) };
        public readonly WrapPanel Links = new WrapPanel { Margin = new Thickness(0d, 5d, 0d, 0d) };
        public readonly Button Number = new Button {
            FontSize = 16d, MinWidth = 44d, Margin = new Thickness(0d, 0d, 8d, 0d), VerticalAlignment = VerticalAlignment.Top, ToolTip = "Действия со строкой"
        };
        public readonly Button ChooseButton = new Button { Content = "Выбрать из базы", Padding = new Thickness(10d, 4d, 10d, 4d), Margin = new Thickness(0d, 0d, 6d, 0d) };
        public readonly Button PhotoButton = new Button { Content = "＋ Фото", Padding = new Thickness(10d, 4d, 10d, 4d), ToolTip = "Добавить фото из файлов" };
        public readonly ItemsControl Photos = new ItemsControl { Margin = new Thickness(0d, 4d, 0d, 0d) };

        public RowView(UiContext ui, ActRow row) {
            Ui = ui;
            Row = row;
            // Gives Surface its own scope, so names registered by Part belong to this row alone
            // and several rows can use the same names.
            NameScope.SetNameScope(Surface, new NameScope());
            var content = new StackPanel();
            content.Children.Add(Part("HeadingHost", new ContentControl()));

            var line = new DockPanel();
            // Added first with no dock setting, so it takes DockPanel's default left dock.
            line.Children.Add(Number);
            var actions = new StackPanel { Margin = new Thickness(6d, 0d, 0d, 0d) };
            // The right-docked columns are added before main, which as the last child fills the
            // space between Number and them.
            DockPanel.SetDock(actions, Dock.Right);
            actions.Children.Add(Part("InsertRow", new Button { Content = "＋ Строка", Margin = new Thickness(0d, 0d, 0d, 3d), ToolTip = "Вставить строку после этой (Ctrl+Enter)" }));
            actions.Children.Add(Part("InsertObject", new Button { Content = "＋ Объект", Margin = new Thickness(0d, 0d, 0d, 3d), ToolTip = "Вставить объект проверки после этой строки" }));
            actions.Children.Add(Part("MoreRowActions", new Button { Content = "⋯", Margin = new Thickness(0d, 0d, 0d, 3d), ToolTip = "Другие действия со строкой" }));
            actions.Children.Add(Part("Delete", new Button { Content = "Удалить", Foreground = new SolidColorBrush(Color.FromRgb(162, 52, 42)), ToolTip = "Удалить строку" }));
            line.Children.Add(actions);
            // The fixed width keeps photo thumbnails from squeezing the text column.
            var photos = new StackPanel { Width = 220d, Margin = new Thickness(8d, 0d, 0d, 0d) };
            DockPanel.SetDock(photos, Dock.Right);
            photos.Children.Add(PhotoButton);
            photos.Children.Add(Part("PhotoDropHint", new TextBlock { Text = "или перетащите фото сюда", FontSize = 12d, Foreground = Brushes.DimGray, Margin = new Thickness(0d, 4d, 0d, 0d) }));
            photos.Children.Add(Photos);
            line.Children.Add(photos);

            var main = new StackPanel();
            // The placeholder lies over the editor and lets clicks through to it.
            var text = new Grid();
            // The editor is added first and the placeholder after, so the placeholder draws on top
            // in the same grid cell.
            text.Children.Add(Editor);
            text.Children.Add(Part("Placeholder", new TextBlock { Text = "Опишите нарушение…", FontSize = 16d, Foreground = Brushes.Gray, Margin = new Thickness(9d, 5d, 0d, 0d), IsHitTestVisible = false }));
            main.Children.Add(text);
            var normLabel = new TextBlock { Text = "Основание:", FontSize = 14d, Margin = new Thickness(0d, 0d, 6d, 0d), VerticalAlignment = VerticalAlignment.Center };
            DockPanel.SetDock(normLabel, Dock.Left);
            NormHost.Children.Add(normLabel);
            NormHost.Children.Add(Norm);
            main.Children.Add(NormHost);
            Links.Children.Add(ChooseButton);
            Links.Children.Add(Part("SaveToCatalog", new Button { Padding = new Thickness(10d, 4d, 10d, 4d), Margin = new Thickness(0d, 0d, 6d, 0d) }));
            // Starts collapsed, as do the object host, the create host and both warnings below.
            Links.Children.Add(Part("CancelCatalogEdit", new Button { Content = "Отменить правку", Padding = new Thickness(10d, 4d, 10d, 4d), Visibility = Visibility.Collapsed }));
            main.Children.Add(Links);
            var choices = new WrapPanel { Margin = new Thickness(0d, 5d, 0d, 0d) };
            // Part returns the typed element, so children can still be added after it is
            // registered.
            var objectHost = Part("RowObjectHost", new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0d, 0d, 12d, 0d), Visibility = Visibility.Collapsed });
            objectHost.Children.Add(new TextBlock { Text = "Объект:", Margin = new Thickness(0d, 0d, 6d, 0d), VerticalAlignment = VerticalAlignment.Center });
            // Without text search, typing only edits the text: a choice from the list commits, and Enter
            // with text that matches no option opens the create form (RowObjectBinding).
            objectHost.Children.Add(Part("RowObjectEditor", new ComboBox { IsEditable = true, IsTextSearchEnabled = false, MinWidth = 240d, MaxDropDownHeight = 300d }));
            objectHost.Children.Add(Part("CreateRowObject", new Button { Content = "＋", Width = 28d, Margin = new Thickness(4d, 0d, 0d, 0d), ToolTip = "Создать подразделение или объект" }));
            choices.Children.Add(objectHost);
            var riskHost = Part("RiskHost", new StackPanel { Orientation = Orientation.Horizontal });
            riskHost.Children.Add(new TextBlock { Text = "Риск:", Margin = new Thickness(0d, 0d, 6d, 0d), VerticalAlignment = VerticalAlignment.Center });
            // Has no items at construction.
            riskHost.Children.Add(Part("RiskEditor", new ComboBox { MinWidth = 140d }));
            choices.Children.Add(riskHost);
            main.Children.Add(choices);
            main.Children.Add(Part("ObjectCreateHost", new ContentControl { Visibility = Visibility.Collapsed }));
            main.Children.Add(Part("CriticalAlert", new TextBlock { Text = "Критический риск: работы запрещаются до устранения нарушения.", Foreground = Brushes.Firebrick,
                FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0d, 5d, 0d, 0d), Visibility = Visibility.Collapsed }));
            main.Children.Add(Part("LegacyCriticalHint", new TextBlock { Text = "Строка отмечена как критическая: выберите уровень риска.", Foreground = Brushes.DarkGoldenrod,
                TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0d, 5d, 0d, 0d), Visibility = Visibility.Collapsed }));
            line.Children.Add(main);
            content.Children.Add(line);
            content.Children.Add(Part("InsertObjectHost", new ContentControl()));
            Surface.Child = content;
            Content = Surface;

            // Bound before the handlers are attached, so the initial text starts no suggestion search.
            Editor.SetBinding(TextBox.TextProperty, new Binding("Description") { Source = row, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            // The same two-way, per-keystroke binding, here to Row.Norm.
            Norm.SetBinding(TextBox.TextProperty, new Binding("Norm") { Source = row, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            // Held weakly, so the registry does not keep a discarded view alive; a new view for
            // the same row ID replaces the earlier entry.
            ui.Views[row.Id] = new WeakReference(this);
            // The suggestion popup hooks Editor.PreviewKeyDown before RowWiring, so its keys are
            // handled before RowKeyboard sees them.
            new SuggestionHost { Ui = ui, View = this }.Attach();
            // These helpers look up parts through the Surface scope, so they must run after every
            // Part call above.
            RowWiring.Attach(this);
            ObjectHeadingUi.Attach(this);
            RowRisk.Attach(this);
            // Takes ui.Current as the act at construction time.
            new RowObjectBinding { View = this, Act = ui.Current }.Attach();
            RowPhotos.Attach(ui, this);
        }

        /// <summary>
        /// Links the row to a catalogue entry, the same fields RowAddition.Add copies.
        /// </summary>
        public void Apply(CatalogEntry entry) {
            // Description and CatalogText both get the entry text, so the row starts identical to
            // its catalogue source.
            Row.Description = entry.Text;
            Row.CatalogText = entry.Text;
            Row.Norm = entry.Norm;
            Row.CatalogId = entry.Id;
            Row.Category = entry.Category;
            // Critical comes straight from the entry and overwrites any earlier mark.
            Row.Critical = entry.Critical;
            // The row is marked changed and its appearance refreshed only after all fields are
            // set.
            UiChanges.Mark(Ui);
            RowAppearance.Update(this);
        }

        /// <summary>
        /// Registers and returns the element so it can be placed inline; a duplicate name makes
        /// RegisterName throw.
        /// </summary>
        private T Part<T>(string name, T part) where T : FrameworkElement {
            Surface.RegisterName(name, part);
            return part;
        }
    }
}
