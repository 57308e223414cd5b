/*
 * Builds the WPF controls for object headings in an act's row list, plus the photo handling around
 * rows. ObjectHeadingUi wires each row's buttons, draws heading cards into hosts placed before
 * rows (and into a tail host), and swaps a host's content for an inline editor. That editor's
 * Commit resolves or creates an inspection object, then inserts or updates the heading. Render
 * stores a key in host.Tag so repeated Refresh calls skip unchanged hosts, which is why code that
 * replaces a host's content also clears Tag. The photo classes load downscaled thumbnails, drag
 * photo entries between rows with undo, read EXIF orientation and show a full-size overlay.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace ProductionControl.Local
{
    /// <summary>
    /// Static helpers that share state only through UiContext and the current act; each host they
    /// touch is a ContentControl whose Tag holds Render's cache key.
    /// </summary>
    public static class ObjectHeadingUi
    {
        /// <summary>
        /// Hooks one row view's buttons and renders the headings that sit directly above this row
        /// once the view is loaded.
        /// </summary>
        public static void Attach(RowView view)
        {
            ((Button)view.Surface.FindName("InsertRow")).Click += delegate { RowAddition.AddAfter(view.Ui, view.Row); };
            ((Button)view.Surface.FindName("InsertObject")).Click += delegate
            {
                // The new heading is anchored before the row that follows this one. On the last
                // row, next is null, the same value Refresh uses for the tail host.
                var rows = view.Ui.Current.Rows; int index = rows.IndexOf(view.Row);
                string next = index + 1 < rows.Count ? rows[index + 1].Id : null;
                Edit(view.Ui, (ContentControl)view.Surface.FindName("InsertObjectHost"), null, next);
            };
            ((Button)view.Surface.FindName("MoreRowActions")).Click += delegate { RowMenu.Open(view); };
            // Passing the row's own id asks Render for the headings anchored before this row.
            view.Loaded += delegate { Render(view.Ui, (ContentControl)view.Surface.FindName("HeadingHost"), view.Row.Id); };
        }
        /// <summary>
        /// Resolves the picker text to an inspection object id, then inserts or retargets a
        /// heading, closes the editor and pushes the change to logic, the change marker and the
        /// sheet header.
        /// </summary>
        public static void Commit(UiContext ui, ContentControl host, ObjectHeading heading, string beforeRowId, ComboBox picker, TextBlock status)
        {
            // Typed text wins over the selection: a selected item counts only while the box text
            // still equals its label exactly.
            string text = (picker.Text ?? "").Trim();
            if (text.Length == 0) { status.Text = "Выберите объект или введите его название."; return; }
            RowObjectOption choice = picker.SelectedItem as RowObjectOption; string objectId = null;
            if (choice != null && text == choice.Label)
            {
                objectId = choice.Id;
                // Structure options carry no object id. InspectionScope.Include turns the unit
                // into an object of the act and supplies its id. If the unit is no longer in
                // State, objectId stays null and the text is treated as a name.
                if (choice.SourceUnitId != null)
                {
                    var source = ui.State.Units.FirstOrDefault(u => u.Id == choice.SourceUnitId);
                    if (source != null) objectId = InspectionScope.Include(ui.State, ui.Current, source).Id;
                }
            }
            if (objectId == null)
            {
                // Name lookup ignores case under the current culture, so typing "склад" reuses an
                // existing "Склад" instead of adding a second object.
                var existing = ui.Current.InspectionObjects.FirstOrDefault(o => string.Equals(o.Name, text, StringComparison.CurrentCultureIgnoreCase));
                if (existing == null) { existing = new InspectionObject { Name = text }; ui.Current.InspectionObjects.Add(existing); }
                objectId = existing.Id;
            }
            // The heading being edited is excluded, so re-saving it with its own object does not
            // count as a duplicate.
            ObjectHeading duplicate = ui.Current.ObjectHeadings.FirstOrDefault(h => h.ObjectId == objectId && !ReferenceEquals(h, heading));
            // On insert, an object that already has a heading is not added again; the editor
            // closes and Jump takes the user to the existing group.
            if (heading == null && duplicate != null) { host.Tag = null; host.Content = null; Refresh(ui); Jump(ui, duplicate); return; }
            if (heading == null) heading = ObjectHeadings.Insert(ui.Current, beforeRowId, objectId);
            else { heading.ObjectId = objectId; ObjectHeadings.Sync(ui.Current); ObjectHeadings.Consolidate(ui.Current); heading = ui.Current.ObjectHeadings.First(h => h.ObjectId == objectId); }
            // Tag is cleared with Content so the next Render cannot match an old key and leave the
            // host empty.
            ui.ActiveObjectHeading = heading; host.Tag = null; host.Content = null; LogicSync.Apply(ui.Current); UiChanges.Mark(ui); SheetHeader.Update(ui);
        }
        /// <summary>
        /// Removes only the heading; rows keep their data, as the undo message says. Headings not
        /// in the list are ignored.
        /// </summary>
        public static void Delete(UiContext ui, ObjectHeading heading)
        {
            // The position is captured before removal so the undo closure can restore it. The
            // index is clamped in case the list has since shrunk.
            Act act = ui.Current; int index = act.ObjectHeadings.IndexOf(heading); if (index < 0) return;
            ObjectHeadings.Remove(act, heading); UiChanges.Mark(ui);
            UndoManager.Record(ui, () => { act.ObjectHeadings.Insert(Math.Min(index, act.ObjectHeadings.Count), heading); ObjectHeadings.Sync(act); },
                "Подзаголовок объекта удалён. Нарушения сохранены");
        }
        /// <summary>
        /// Replaces the host's content with an editable picker. heading null means insert before
        /// beforeRowId; otherwise the given heading is edited.
        /// </summary>
        public static void Edit(UiContext ui, ContentControl host, ObjectHeading heading, string beforeRowId)
        {
            SuggestionClosing.CloseAll(ui, false);
            StackPanel editor = new StackPanel { Margin = new Thickness(0, 6, 0, 8) };
            editor.Children.Add(new TextBlock { Text = heading == null ? "Вставить объект проверки здесь" : "Изменить объект проверки", FontSize = 15, FontWeight = FontWeights.SemiBold });
            var options = new List<RowObjectOption>();
            // The label joins name and division with " · " and skips blank parts, e.g. name "Цех
            // 1" with an empty division gives just "Цех 1".
            foreach (InspectionObject obj in ui.Current.InspectionObjects)
                options.Add(new RowObjectOption { Id = obj.Id, Label = string.Join(" · ", new[] { obj.Name, obj.Division }.Where(s => !string.IsNullOrWhiteSpace(s))) });
            // Structure units are offered only when no object in the act already came from them
            // (SourceUnitId), so each unit appears once: either as its object or as a unit.
            foreach (StructureOption o in StructurePaths.List(ui.State).Where(o => o.Id != null && !ui.Current.InspectionObjects.Any(obj => obj.SourceUnitId == o.Id)))
                options.Add(new RowObjectOption { SourceUnitId = o.Id, Label = o.Label });
            ComboBox picker = new ComboBox { ItemsSource = options, DisplayMemberPath = "Label", IsEditable = true, IsTextSearchEnabled = true,
                MaxDropDownHeight = 300, FontSize = 15, Margin = new Thickness(0, 5, 0, 6) };
            // Preselects the heading's current object; if it is missing from the options, nothing
            // is selected and the box starts empty.
            if (heading != null) picker.SelectedItem = options.FirstOrDefault(o => o.Id == heading.ObjectId);
            AutomationProperties.SetName(picker, "Объект проверки: выбрать или ввести название"); editor.Children.Add(picker);
            TextBlock status = new TextBlock { Foreground = Brushes.Firebrick, TextWrapping = TextWrapping.Wrap };
            editor.Children.Add(status);
            StackPanel buttonLine = new StackPanel { Orientation = Orientation.Horizontal };
            Button save = new Button { Content = heading == null ? "Вставить объект" : "Сохранить", Padding = new Thickness(12, 5, 12, 5) };
            Button cancel = new Button { Content = "Отменить", Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(12, 5, 12, 5) };
            save.Click += (s, e) => Commit(ui, host, heading, beforeRowId, picker, status);
            cancel.Click += (s, e) => { host.Tag = null; host.Content = null; Refresh(ui); };
            // Enter commits only while the drop-down is closed, so Enter inside an open list still
            // picks an item. Escape reuses the cancel handler so cleanup stays in one place.
            picker.PreviewKeyDown += (s, e) => { if (e.Key == Key.Escape) { cancel.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); e.Handled = true; } else if (e.Key == Key.Return && !picker.IsDropDownOpen) { Commit(ui, host, heading, beforeRowId, picker, status); e.Handled = true; } };
            buttonLine.Children.Add(save); buttonLine.Children.Add(cancel); editor.Children.Add(buttonLine);
            // With Tag cleared, the next Render of this host rebuilds the heading cards and
            // replaces the editor.
            host.Tag = null; host.Content = editor;
            // Focus is queued at Input priority so it runs after the new editor has been placed in
            // the host.
            picker.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => picker.Focus()));
        }
        /// <summary>
        /// Brings an existing object group into view: the group's last row gets focus, or, if it
        /// has no rows, the anchor row is scrolled to. The heading then becomes active.
        /// </summary>
        public static void Jump(UiContext ui, ObjectHeading heading)
        {
            // Sync runs before rows are searched by ObjectId.
            ObjectHeadings.Sync(ui.Current);
            ActRow last = ui.Current.Rows.LastOrDefault(r => r.ObjectId == heading.ObjectId);
            if (last != null) RowFocus.Focus(ui, last); else { var anchor = ui.Current.Rows.FirstOrDefault(r => r.Id == heading.BeforeRowId); if (anchor != null) ui.Find<ListBox>("RowsList").ScrollIntoView(anchor); }
            ui.ActiveObjectHeading = heading; ui.Find<TextBlock>("BottomStatus").Text = "Объект уже есть в акте. «Добавить строку» добавит нарушение в эту группу.";
        }
        public static void Refresh(UiContext ui)
        {
            // Views are held weakly; the snapshot guards the loop, and dead views or rows no
            // longer in the act are skipped.
            foreach (var w in ui.Views.Values.ToList()) { var view = w.Target as RowView; if (view != null && ui.Current.Rows.Contains(view.Row)) Render(ui, (ContentControl)view.Surface.FindName("HeadingHost"), view.Row.Id); }
            Render(ui, ui.Find<ContentControl>("TailObjectHeadings"), null);
        }
        /// <summary>
        /// Draws one card per heading anchored at beforeRowId; null selects the tail group.
        /// </summary>
        public static void Render(UiContext ui, ContentControl host, string beforeRowId)
        {
            if (host == null || ui.Current == null) return; Act act = ui.Current;
            var headings = ObjectHeadings.At(act, beforeRowId);
            // The key covers the act id and, for each heading, its id, object id and caption, e.g.
            // "a1|h1:o1:Склад". An unchanged key returns early, keeping the existing cards and
            // their handlers.
            string key = act.Id + "|" + string.Join("|", headings.Select(h => h.Id + ":" + h.ObjectId + ":" + ObjectHeadings.Caption(act, h)));
            if ((string)host.Tag == key) return; host.Tag = key;
            StackPanel section = new StackPanel();
            foreach (ObjectHeading heading in headings)
            {
                DockPanel panel = new DockPanel { LastChildFill = true };
                StackPanel actions = new StackPanel { Orientation = Orientation.Horizontal };
                DockPanel.SetDock(actions, Dock.Right);
                Button change = new Button { Content = "Изменить объект", FontSize = 13, Padding = new Thickness(9, 5, 9, 5), Margin = new Thickness(6, 0, 0, 0) };
                // The lambdas capture this loop's heading, so each card's buttons edit or delete
                // their own heading.
                change.Click += (s, e) => Edit(ui, host, heading, beforeRowId);
                actions.Children.Add(change);
                Button remove = new Button { Content = "\uE74D", FontFamily = new FontFamily("Segoe MDL2 Assets"), FontSize = 26,
                    Width = 42, Height = 36, Foreground = new SolidColorBrush(Color.FromRgb(162, 52, 42)), Margin = new Thickness(6, 0, 0, 0),
                    ToolTip = "Удалить только подзаголовок. Нарушения останутся." };
                // A trash-can outline stroked with the button's Foreground colour, with rounded
                // caps and joins.
                remove.Content = new System.Windows.Shapes.Path { Data = Geometry.Parse("M 2,6 L 22,6 M 5,6 L 6,23 L 18,23 L 19,6 M 8,6 L 8,2 L 16,2 L 16,6 M 9,10 L 9,19 M 15,10 L 15,19"),
                    Width = 22, Height = 24, Stretch = Stretch.Fill, Stroke = remove.Foreground, StrokeThickness = 2,
                    StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round, StrokeLineJoin = PenLineJoin.Round };
                AutomationProperties.SetName(remove, "Удалить объект проверки, сохранив строки");
                remove.Click += (s, e) => Delete(ui, heading); actions.Children.Add(remove); panel.Children.Add(actions);
                TextBlock text = new TextBlock { Text = ObjectHeadings.Caption(act, heading), TextWrapping = TextWrapping.Wrap, FontSize = 17, FontWeight = FontWeights.SemiBold,
                    VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(3, 0, 6, 0), Cursor = Cursors.Hand, ToolTip = "Выбрать другой объект проверки" };
                // Clicking the caption opens the same editor as the change button.
                text.MouseLeftButtonUp += (s, e) => Edit(ui, host, heading, beforeRowId); panel.Children.Add(text);
                section.Children.Add(new Border { Background = new SolidColorBrush(Color.FromRgb(232, 243, 239)), BorderBrush = new SolidColorBrush(Color.FromRgb(0, 125, 121)),
                    BorderThickness = new Thickness(3, 0, 0, 0), Padding = new Thickness(10, 7, 8, 7), Margin = new Thickness(0, 0, 0, 8), Child = panel });
            }
            // With no headings the host gets null content and takes no space.
            host.Content = headings.Count == 0 ? null : section;
        }
    }
    /// <summary>
    /// One-way binding converter from a relative asset path to a thumbnail.
    /// </summary>
    public class PhotoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // OnLoad caching reads the whole stream before the using block closes the file.
                // Setting only DecodePixelWidth (420) keeps the aspect ratio while limiting
                // memory.
                BitmapImage image=new BitmapImage(); using(FileStream stream=File.OpenRead(Paths.Asset((string)value))){
                // The frozen bitmap can be shared across threads. Any failure, including a null
                // path, yields null, so the binding shows no image.
                image.BeginInit(); image.CacheOption=BitmapCacheOption.OnLoad; image.DecodePixelWidth=420; image.StreamSource=stream; image.EndInit();} image.Freeze(); return image;
            }
            catch { return null; }
        }
        /// <summary>
        /// Converting back is not supported and throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
    }
    /// <summary>
    /// Drag state is static and shared by every photo thumbnail: Begin records the press point and
    /// element, and Move starts a drag only when that same element moves far enough with the button
    /// held.
    /// </summary>
    static class PhotoDrag
    {
        /// <summary>
        /// Dragged stays true after a drag until the next Begin, so other handlers can tell a
        /// finished drag from a plain click.
        /// </summary>
        internal const string Format="Aktarium.Photo"; static Point start; static object source; internal static bool Dragged;
        internal static void Begin(object sender, MouseButtonEventArgs args){Dragged=false;start=args.GetPosition(sender as IInputElement);source=sender;}
        internal static void Move(UiContext ui,RowView view,object sender,MouseEventArgs args)
        {
            FrameworkElement element=sender as FrameworkElement;
            // Once the button is released the recorded source is dropped, so later movement
            // without a new press never drags.
            if(args.LeftButton!=MouseButtonState.Pressed){source=null;return;}
            if(element==null||source!=sender)return;
            Point now=args.GetPosition(element);
            // The drag starts only once the pointer leaves the system drag rectangle on either
            // axis.
            if(Math.Abs(now.X-start.X)<SystemParameters.MinimumHorizontalDragDistance&&
                Math.Abs(now.Y-start.Y)<SystemParameters.MinimumVerticalDragDistance)return;
            PhotoEntry photo=element.DataContext as PhotoEntry; if(photo==null)return;
            // source is cleared before the blocking DoDragDrop call. The payload records act and
            // row so the drop side can reject drags from another act or stale rows.
            source=null;Dragged=true;DataObject item=new DataObject(Format,new PhotoDragItem{Act=ui.Current,Row=view.Row,Photo=photo});
            DragDrop.DoDragDrop(element,item,DragDropEffects.Move);args.Handled=true;
        }
    }
    /// <summary>
    /// Drag payload under the Format key: the act, the row the photo came from and the photo entry.
    /// </summary>
    sealed class PhotoDragItem { internal Act Act; internal ActRow Row; internal PhotoEntry Photo; }
    /// <summary>
    /// Reads and applies the EXIF Orientation tag (0x112), values 1 to 8.
    /// </summary>
    public static class PhotoOrientation
    {
        internal static void Apply(System.Drawing.Image image)
        {
            int orientation=Read(image);
            // The array index equals the orientation value; index 0 is padding. For example, 6
            // maps to Rotate90FlipNone and 3 to Rotate180FlipNone.
            System.Drawing.RotateFlipType[] rotations={System.Drawing.RotateFlipType.RotateNoneFlipNone,System.Drawing.RotateFlipType.RotateNoneFlipNone,
                System.Drawing.RotateFlipType.RotateNoneFlipX,System.Drawing.RotateFlipType.Rotate180FlipNone,System.Drawing.RotateFlipType.Rotate180FlipX,
                System.Drawing.RotateFlipType.Rotate90FlipX,System.Drawing.RotateFlipType.Rotate90FlipNone,System.Drawing.RotateFlipType.Rotate270FlipX,
                System.Drawing.RotateFlipType.Rotate270FlipNone};
            // Value 1 maps to no change; Read never returns a value outside 1 to 8.
            if(orientation>0&&orientation<rotations.Length)image.RotateFlip(rotations[orientation]);
        }
        public static int Read(string path)
        {
            // The image is disposed after reading, so the file is not held open.
            using(System.Drawing.Image image=System.Drawing.Image.FromFile(path)) return Read(image);
        }
        internal static int Read(System.Drawing.Image image)
        {
            // A missing tag, a value shorter than two bytes or a number outside 1 to 8 all fall
            // back to 1, meaning upright.
            if(!image.PropertyIdList.Contains(0x112))return 1;
            byte[] value=image.GetPropertyItem(0x112).Value;
            if(value==null||value.Length<2)return 1;
            // BitConverter reads the first two bytes in the machine's byte order.
            int orientation=BitConverter.ToUInt16(value,0);
            return orientation>=1&&orientation<=8?orientation:1;
        }
    }
    static class PhotoPreview
    {
        /// <summary>
        /// Clears and collapses the preview host; doing nothing when the host is absent.
        /// </summary>
        internal static void Close(UiContext ui)
        {
            ContentControl host=ui.Find<ContentControl>("PhotoPreviewHost"); if(host==null)return;host.Content=null;host.Visibility=Visibility.Collapsed;
        }
        /// <summary>
        /// Shows a photo full-size in a dimmed overlay inside PhotoPreviewHost. Load or layout
        /// errors are logged and reported in the status bar instead of being thrown.
        /// </summary>
        internal static void Show(UiContext ui,ActRow row,PhotoEntry photo)
        {
            if(photo==null)return;
            try
            {
                ContentControl host=ui.Find<ContentControl>("PhotoPreviewHost");
                BitmapImage image=new BitmapImage();image.BeginInit();image.CacheOption=BitmapCacheOption.OnLoad;
                // OnLoad plus Freeze read the file fully at once, so the file is not held open
                // while the preview is shown.
                image.UriSource=new Uri(Paths.Asset(photo.RelativePath));image.EndInit();image.Freeze();
                DockPanel card=new DockPanel{Margin=new Thickness(18),LastChildFill=true};
                DockPanel bar=new DockPanel{Margin=new Thickness(0,0,0,10)};DockPanel.SetDock(bar,Dock.Top);
                Button close=new Button{Content="× Закрыть",FontSize=17,Padding=new Thickness(12,5,12,5),ToolTip="Закрыть просмотр (Esc)"};
                DockPanel.SetDock(close,Dock.Right);close.Click+=delegate{Close(ui);};bar.Children.Add(close);
                bar.Children.Add(new TextBlock{Text=row.Description,FontSize=17,FontWeight=FontWeights.SemiBold,
                    TextWrapping=TextWrapping.Wrap,VerticalAlignment=VerticalAlignment.Center,Margin=new Thickness(0,0,15,0)});
                card.Children.Add(bar);
                Image view=new Image{Source=image,Stretch=Stretch.Uniform,Margin=new Thickness(8),
                    ToolTip="Нажмите на затемнение или Esc для возврата к акту"};
                card.Children.Add(view);
                Border surface=new Border{Background=Brushes.White,CornerRadius=new CornerRadius(12),
                    Margin=new Thickness(24),Child=card};
                Grid overlay=new Grid{Background=new SolidColorBrush(Color.FromArgb(190,10,24,26)),Focusable=true};
                overlay.Children.Add(surface);
                // Only clicks on the dim background itself close the preview; clicks on the card
                // or image have another OriginalSource.
                overlay.MouseDown+=delegate(object s,MouseButtonEventArgs e){if(e.OriginalSource==overlay)Close(ui);};
                overlay.PreviewKeyDown+=delegate(object s,KeyEventArgs e)
                {if(e.Key==Key.Escape){Close(ui);e.Handled=true;}};
                // Escape works through the overlay's PreviewKeyDown, which needs focus inside it,
                // so the close button is focused once input is processed.
                host.Content=overlay;host.Visibility=Visibility.Visible;
                host.Dispatcher.BeginInvoke(DispatcherPriority.Input,new Action(delegate{close.Focus();}));
            }
            catch(Exception exception)
            {
                ErrorLog.Write(exception,"Быстрый просмотр фото");
                ui.Find<TextBlock>("BottomStatus").Text="Не удалось открыть фото: "+exception.Message;
            }
        }
    }
    static class PhotoStorageFolder
    {
        /// <summary>
        /// Opens the photos asset folder in the shell, creating it first if it is missing. Failures
        /// only show in the status bar.
        /// </summary>
        internal static void Open(UiContext ui)
        {
            try
            {
                string folder=Paths.Asset("photos");Directory.CreateDirectory(folder);
                Process.Start(new ProcessStartInfo(folder){UseShellExecute=true});
            }
            catch(Exception exception)
            {
                ui.Find<TextBlock>("BottomStatus").Text="Не удалось открыть фотохранилище: "+exception.Message;
            }
        }
    }
    static class PhotoTransfer
    {
        /// <summary>
        /// Moves a dragged photo to the row under the drop point, before the photo it was dropped
        /// on, and records an undo step.
        /// </summary>
        internal static void Move(UiContext ui,RowView view,PhotoDragItem source,DependencyObject target)
        {
            // Drags from another act, rows no longer in the act or a photo already gone from its
            // row are ignored.
            if(source==null||!ReferenceEquals(source.Act,ui.Current)||!ui.Current.Rows.Contains(source.Row)
                ||!ui.Current.Rows.Contains(view.Row)||!source.Row.Photos.Contains(source.Photo))return;
            PhotoEntry before=null;
            // Walks up the visual tree from the drop target, stopping at the row surface, to find
            // the photo element under the pointer. If none is found, the photo is appended.
            while(target!=null&&!ReferenceEquals(target,view.Surface))
            {
                FrameworkElement element=target as FrameworkElement;
                if(element!=null&&element.DataContext is PhotoEntry){before=element.DataContext as PhotoEntry;break;}
                target=VisualTreeHelper.GetParent(target);
            }
            if(ReferenceEquals(before,source.Photo))return;
            // Removal comes before the index lookup so moves within one row land correctly: with
            // [A,B,C], dropping A on C gives [B,C], C at 1, then [B,A,C].
            int oldIndex=source.Row.Photos.IndexOf(source.Photo);source.Row.Photos.Remove(source.Photo);
            int index=before==null?view.Row.Photos.Count:view.Row.Photos.IndexOf(before);
            view.Row.Photos.Insert(index<0?view.Row.Photos.Count:index,source.Photo);
            Refresh(ui,source.Row,view.Row);
            UndoManager.Record(ui,delegate
            {
                view.Row.Photos.Remove(source.Photo);
                // Undo puts the photo back at its old index, clamped to the row's current size,
                // unless the source row already holds it again.
                if(!source.Row.Photos.Contains(source.Photo))source.Row.Photos.Insert(Math.Min(oldIndex,source.Row.Photos.Count),source.Photo);
                Refresh(ui,source.Row,view.Row);
            },"Фотография перемещена");
        }
        static void Refresh(UiContext ui,ActRow source,ActRow destination)
        {
            // Updates the live views of both rows, when they still exist, then marks the act as
            // changed.
            foreach(ActRow row in new[]{source,destination}){WeakReference reference;if(ui.Views.TryGetValue(row.Id,out reference)&&reference.Target is RowView)RowAppearance.Update((RowView)reference.Target);}
            UiChanges.Mark(ui);
        }
    }
}
