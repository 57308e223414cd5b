/*
 * Builds and wires the photo strip of one act row. Attach binds the row's Photos collection to a
 * wrapping list of cards, hooks the add button and turns the row surface into a drop target. Cards
 * come from one DataTemplate: the image starts a drag or opens a quick preview, and the corner
 * button removes the photo through RowPhotoRemoval with an undo step. Dropped files and dialog
 * picks both end in RowPhotos.Add, while photos dragged from another card go to
 * PhotoTransfer.Move. Every change refreshes the row's appearance and marks the UI as changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;

namespace ProductionControl.Local {
    public static class RowPhotoCards {
        /// <summary>
        /// The template is built once per row, and its handlers close over ui and view, so every
        /// card it produces acts on this row only.
        /// </summary>
        public static DataTemplate Create(UiContext ui, RowView view) {
            var card = new FrameworkElementFactory(typeof(Border));
            card.SetValue(Border.BorderBrushProperty, new SolidColorBrush(Color.FromRgb(190, 204, 221)));
            card.SetValue(Border.BorderThicknessProperty, new Thickness(1d));
            card.SetValue(Border.CornerRadiusProperty, new CornerRadius(5d));
            card.SetValue(FrameworkElement.WidthProperty, 102d);
            card.SetValue(FrameworkElement.MarginProperty, new Thickness(0d, 0d, 4d, 3d));
            card.SetValue(Border.PaddingProperty, new Thickness(3d));

            var stack = new FrameworkElementFactory(typeof(StackPanel));
            var grid = new FrameworkElementFactory(typeof(Grid));

            // The placeholder is added to the grid first, so the image added later is drawn over
            // it. Its visibility is derived from the image's Source through
            // MissingPhotoVisibility, and the ElementName lookup finds PhotoImage because both
            // live in this template's name scope.
            var placeholder = new FrameworkElementFactory(typeof(TextBlock));
            placeholder.Name = "PhotoPlaceholder";
            placeholder.SetBinding(UIElement.VisibilityProperty, new Binding("Source") { ElementName = "PhotoImage", Converter = new MissingPhotoVisibility() });
            placeholder.SetValue(TextBlock.TextProperty, "Фото\nнедоступно");
            placeholder.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
            placeholder.SetValue(FrameworkElement.WidthProperty, 94d);
            placeholder.SetValue(FrameworkElement.HeightProperty, 62d);
            placeholder.SetValue(TextBlock.FontSizeProperty, 12d);
            placeholder.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);
            placeholder.SetValue(TextBlock.PaddingProperty, new Thickness(0d, 23d, 0d, 0d));
            grid.AppendChild(placeholder);

            var image = new FrameworkElementFactory(typeof(Image));
            image.Name = "PhotoImage";
            image.SetValue(FrameworkElement.WidthProperty, 94d);
            image.SetValue(FrameworkElement.HeightProperty, 62d);
            image.SetValue(Image.StretchProperty, Stretch.Uniform);
            image.SetValue(FrameworkElement.ToolTipProperty, "Перетащите в другой пункт или перед другим фото. Нажатие — быстрый просмотр.");
            // Begin runs in the tunnelling preview phase, so it sees the press before anything
            // inside the card handles it; Move also receives this row's ui and view.
            image.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(PhotoDrag.Begin));
            image.AddHandler(UIElement.MouseMoveEvent, new MouseEventHandler((sender, args) => PhotoDrag.Move(ui, view, sender, args)));
            // Each card's DataContext is one PhotoEntry of the bound collection, and the image
            // source is derived from its RelativePath by InlinePhotoSource.
            image.SetBinding(Image.SourceProperty, new Binding("RelativePath") { Converter = new InlinePhotoSource() });
            image.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler((sender, args) => {
                // A release that ends a drag must not also open the preview. The Dragged flag is
                // cleared here so the next plain click previews again, and the event is left
                // unhandled.
                if (PhotoDrag.Dragged) {
                    PhotoDrag.Dragged = false;
                    return;
                }
                // A card whose DataContext is not a PhotoEntry opens nothing.
                var photo = (sender as FrameworkElement).DataContext as PhotoEntry;
                if (photo != null) {
                    PhotoPreview.Show(ui, view.Row, photo);
                    args.Handled = true;
                }
            }));
            grid.AppendChild(image);

            // The button is added last, so it is drawn above the image, pinned to the top-right
            // corner of the 94×62 area.
            var remove = new FrameworkElementFactory(typeof(Button));
            remove.SetValue(ContentControl.ContentProperty, "×");
            remove.SetValue(FrameworkElement.WidthProperty, 18d);
            remove.SetValue(FrameworkElement.HeightProperty, 18d);
            remove.SetValue(Control.PaddingProperty, new Thickness(0d));
            remove.SetValue(FrameworkElement.MarginProperty, new Thickness(0d));
            remove.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            remove.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Top);
            remove.SetValue(FrameworkElement.ToolTipProperty, "Убрать фото из этого пункта");
            remove.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((sender, args) => {
                var photo = (sender as FrameworkElement).DataContext as PhotoEntry;
                // Remove does its own null and membership checks, so the entry is passed on as is.
                RowPhotoRemoval.Remove(ui, view, photo);
                args.Handled = true;
            }));
            grid.AppendChild(remove);

            stack.AppendChild(grid);
            card.AppendChild(stack);
            return new DataTemplate { VisualTree = card };
        }
    }

    /// <summary>
    /// Turns a row surface into a drop zone for files from outside the program and for photo cards
    /// dragged within it.
    /// </summary>
    public static class RowPhotoDrop {
        public static void Attach(UiContext ui, RowView view) {
            Border surface = view.Surface;
            UIElement content = surface.Child;
            Brush brush = surface.BorderBrush;
            Thickness thickness = surface.BorderThickness;
            // The existing child is detached first because a WPF element can have only one visual
            // parent. It is then placed under a Grid together with the hint overlay, and the saved
            // brush and thickness restore the border after highlighting.
            surface.Child = null;
            var host = new Grid();
            if (content != null) {
                host.Children.Add(content);
            }
            // The overlay is drawn over the row content. IsHitTestVisible false keeps it from
            // taking the drag and mouse events meant for the content below.
            var hint = new TextBlock {
                Text = "Отпустите фото — они добавятся к этому пункту",
                FontSize = 17d,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(0, 121, 123)),
                Background = new SolidColorBrush(Color.FromArgb(225, 223, 244, 239)),
                TextAlignment = TextAlignment.Center,
                VerticalAlignment = VerticalAlignment.Stretch,
                Padding = new Thickness(8d),
                Visibility = Visibility.Collapsed,
                IsHitTestVisible = false
            };
            host.Children.Add(hint);
            surface.Child = host;
            surface.AllowDrop = true;

            // Preview events on the surface fire before any child sees them, so text boxes inside
            // the row cannot claim the drag. An internal photo move takes priority over a file
            // drop when both formats are present, and it selects the Move effect and the move
            // hint. Any other data hides the hint, restores the border and leaves the event
            // unhandled.
            surface.PreviewDragOver += (sender, args) => {
                bool photoMove = args.Data.GetDataPresent(PhotoDrag.Format);
                bool accepted = photoMove || args.Data.GetDataPresent(DataFormats.FileDrop);
                hint.Text = photoMove ? "Отпустите фото — переместить в этот пункт" : "Отпустите фото — добавить к этому пункту";
                hint.Visibility = accepted ? Visibility.Visible : Visibility.Collapsed;
                surface.BorderBrush = accepted ? new SolidColorBrush(Color.FromRgb(0, 121, 123)) : brush;
                surface.BorderThickness = accepted ? new Thickness(2d) : thickness;
                if (accepted) {
                    args.Effects = photoMove ? DragDropEffects.Move : DragDropEffects.Copy;
                    // Scroll is called on every DragOver, so holding the pointer near an edge
                    // keeps scrolling in 24-pixel steps.
                    Scroll(view, args);
                    args.Handled = true;
                }
            };
            surface.PreviewDragLeave += (sender, args) => {
                hint.Visibility = Visibility.Collapsed;
                surface.BorderBrush = brush;
                surface.BorderThickness = thickness;
            };
            // The highlight is reset before any branch, so it is cleared even when the data is
            // rejected or Add throws.
            surface.PreviewDrop += (sender, args) => {
                hint.Visibility = Visibility.Collapsed;
                surface.BorderBrush = brush;
                surface.BorderThickness = thickness;
                if (args.Data.GetDataPresent(PhotoDrag.Format)) {
                    // The element that received the drop is passed along with the dragged item. A
                    // payload of another type arrives as null through the as cast.
                    PhotoTransfer.Move(ui, view, args.Data.GetData(PhotoDrag.Format) as PhotoDragItem, args.OriginalSource as DependencyObject);
                    args.Handled = true;
                    return;
                }
                if (args.Data.GetDataPresent(DataFormats.FileDrop)) {
                    // Add rethrows after its own rollback, so failures are logged and reported
                    // here rather than escaping the drag-and-drop handler.
                    try {
                        RowPhotos.Add(ui, view, (string[])args.Data.GetData(DataFormats.FileDrop));
                    } catch (Exception ex) {
                        ErrorLog.Write(ex, "RowPhotoDrop");
                        MessageBox.Show(ui.Window, ex.Message, "Не удалось добавить фото");
                    }
                    args.Handled = true;
                }
            };
        }

        /// <summary>
        /// Walks up the visual tree from the surface to the nearest ScrollViewer and nudges it
        /// while the pointer is inside a 55-pixel band at either edge. Example: with a 600-pixel
        /// viewport, y = 560 is past 545 and scrolls down by 24, y = 30 scrolls up by 24, and y =
        /// 300 does nothing. With no ScrollViewer ancestor it returns without scrolling.
        /// </summary>
        public static void Scroll(RowView view, DragEventArgs args) {
            DependencyObject current = view.Surface;
            while (current != null && !(current is ScrollViewer)) {
                current = VisualTreeHelper.GetParent(current);
            }
            var scroller = current as ScrollViewer;
            if (scroller == null) {
                return;
            }
            double y = args.GetPosition(scroller).Y;
            if (y < 55d) {
                scroller.ScrollToVerticalOffset(scroller.VerticalOffset - 24d);
                return;
            }
            if (y > scroller.ViewportHeight - 55d) {
                scroller.ScrollToVerticalOffset(scroller.VerticalOffset + 24d);
            }
        }
    }

    public static class RowPhotoRemoval {
        /// <summary>
        /// Only the collection entry is removed and no file is touched here, so the undo step can
        /// restore the photo just by reinserting the same entry.
        /// </summary>
        public static void Remove(UiContext ui, RowView view, PhotoEntry photo) {
            // Null inputs, and entries not in this row's collection, are ignored silently and
            // record no undo step.
            if (view == null || view.Row == null || view.Row.Photos == null || photo == null) {
                return;
            }
            ObservableCollection<PhotoEntry> photos = view.Row.Photos;
            int index = photos.IndexOf(photo);
            if (index < 0) {
                return;
            }
            photos.RemoveAt(index);
            RowAppearance.Update(view);
            UiChanges.Mark(ui);
            // The undo closure keeps this collection instance and the old index. It skips
            // reinsertion if the entry is already back, and it clamps the index to the current
            // count. Example: removing index 3 of five photos leaves four; if two more are removed
            // later, two remain and undo inserts at 2, the end.
            UndoManager.Record(ui, () => {
                if (!photos.Contains(photo)) {
                    photos.Insert(Math.Min(index, photos.Count), photo);
                }
                RowAppearance.Update(view);
                UiChanges.Mark(ui);
            }, "Удалено фото из пункта акта");
        }
    }

    public static class RowPhotos {
        /// <summary>
        /// This sets view.Ui and guarantees a non-null Photos collection for the list to bind to,
        /// so it must run before the view handles any photo action.
        /// </summary>
        public static void Attach(UiContext ui, RowView view) {
            view.Ui = ui;
            if (view.Row.Photos == null) {
                view.Row.Photos = new ObservableCollection<PhotoEntry>();
            }
            view.Photos.ItemsSource = view.Row.Photos;
            // A WrapPanel lets the 102-pixel cards flow onto several lines instead of one long
            // row.
            view.Photos.ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
            view.Photos.ItemTemplate = RowPhotoCards.Create(ui, view);
            view.PhotoButton.Click += (sender, args) => {
                try {
                    // Null paths make Add open the file dialog.
                    Add(ui, view, null);
                } catch (Exception ex) {
                    ErrorLog.Write(ex, "RowPhotos");
                    MessageBox.Show(ui.Window, ex.Message, "Не удалось добавить фото");
                }
            };
            RowPhotoDrop.Attach(ui, view);
        }

        /// <summary>
        /// Adds image files to the row: either the given paths or, when paths is null, the files
        /// picked in a multi-select dialog filtered to common image types. Cancelling the dialog or
        /// passing an empty array changes nothing. PhotoStorage.Add turns the paths into entries
        /// for the current act's Id, and the entries are appended in the order returned.
        /// </summary>
        public static void Add(UiContext ui, RowView view, string[] paths = null) {
            if (ui == null || view == null || view.Row == null) {
                return;
            }
            if (paths == null) {
                var dialog = new OpenFileDialog {
                    Filter = "Изображения|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.tif;*.tiff",
                    Multiselect = true
                };
                if (dialog.ShowDialog(ui.Window) != true) {
                    return;
                }
                paths = dialog.FileNames;
            }
            if (paths.Length == 0) {
                return;
            }
            if (view.Row.Photos == null) {
                view.Row.Photos = new ObservableCollection<PhotoEntry>();
            }
            List<PhotoEntry> stored = PhotoStorage.Add(paths, ui.Current.Id);
            var added = new List<PhotoEntry>();
            // If appending or refreshing throws, the change is undone as a whole. Entries already
            // appended are removed, the asset file of every stored entry, appended or not, is
            // deleted if it exists, and the exception is rethrown. An exception from
            // PhotoStorage.Add itself happens before this block, so there is nothing to roll back
            // here.
            try {
                foreach (PhotoEntry photo in stored) {
                    view.Row.Photos.Add(photo);
                    added.Add(photo);
                }
                // Rebinding keeps the list on the row's current collection, which may have been
                // created just above.
                view.Photos.ItemsSource = view.Row.Photos;
                RowAppearance.Update(view);
                UiChanges.Mark(ui);
            } catch {
                foreach (PhotoEntry photo in added) {
                    view.Row.Photos.Remove(photo);
                }
                foreach (PhotoEntry photo in stored) {
                    if (File.Exists(Paths.Asset(photo.RelativePath))) {
                        File.Delete(Paths.Asset(photo.RelativePath));
                    }
                }
                throw;
            }
        }
    }
}
