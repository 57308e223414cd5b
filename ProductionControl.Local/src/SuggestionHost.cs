/*
 * Shows catalog suggestions in a popup under a row's text editor and applies the chosen entry to
 * the row. Typing restarts a 180 ms timer whose tick runs Refresh, which opens the popup only when
 * CatalogMatch finds entries. SuggestionClosing keeps weak references to open popups and menus per
 * UiContext so they can all be closed together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace ProductionControl.Local {
 public static class SuggestionClosing {
  private sealed class OpenSurface { internal UiContext Ui; internal WeakReference Target; }
  private static readonly List<OpenSurface> Surfaces = new List<OpenSurface>();
  /// <summary>
  /// Dead weak references are pruned on each registration, and holding targets weakly means
  /// registration does not keep a popup or menu alive.
  /// </summary>
  internal static void Register(UiContext ui,object target){Surfaces.RemoveAll(surface=>!surface.Target.IsAlive);Surfaces.Add(new OpenSurface{Ui=ui,Target=new WeakReference(target)});}
  public static void CloseAll(UiContext ui,bool release=false){
   // Walks backwards so RemoveAt skips nothing. Collected targets are dropped for any context;
   // live ones are closed only for the given context and unregistered only when release is true.
   for(int i=Surfaces.Count-1;i>=0;i--){
    var surface=Surfaces[i];var open=surface.Target.Target;
    if(open==null)Surfaces.RemoveAt(i);
    else if(ReferenceEquals(surface.Ui,ui)){
     if(open is SuggestionHost host){host.Popup.IsOpen=false;host.Timer.Stop();}
     if(open is ContextMenu menu)menu.IsOpen=false;
     if(release)Surfaces.RemoveAt(i);
    }
   }
  }
 }
 internal sealed class SuggestionHost {
  internal UiContext Ui; internal RowView View; internal Popup Popup; internal ListBox List; internal DispatcherTimer Timer; internal bool Applying;
  internal void HandleKey(KeyEventArgs args){
   if(!Popup.IsOpen)return;
   if(args.Key==Key.Escape){Popup.IsOpen=false;args.Handled=true;return;}
   // Down from no selection goes to 0 and stops at the last item, while Up from no selection jumps
   // to the last item and stops at 0; with 5 items, -1 Down gives 0 and -1 Up gives 4.
   if(args.Key==Key.Down||args.Key==Key.Up){int count=List.Items.Count;if(count==0)return;int next=args.Key==Key.Down?Math.Min(count-1,List.SelectedIndex+1):Math.Max(0,(List.SelectedIndex<0?count-1:List.SelectedIndex-1));List.SelectedIndex=next;List.ScrollIntoView(List.SelectedItem);args.Handled=true;return;}
   // Enter is taken only when an entry is selected; otherwise it reaches the editor.
   if(args.Key==Key.Return&&List.SelectedItem is CatalogEntry){Choose((CatalogEntry)List.SelectedItem);args.Handled=true;}
  }
  internal void Choose(CatalogEntry entry){
   if(entry==null||!Ui.State.SmartInput||Ui.Current==null||!Ui.Current.Rows.Contains(View.Row)){Popup.IsOpen=false;return;}
   // Applying suppresses the TextChanged handler while the entry rewrites the editor text, so the
   // popup does not reopen; finally closes it even if Apply throws.
   Applying=true;try{View.Apply(entry);}finally{Applying=false;Popup.IsOpen=false;Timer.Stop();}
   View.Editor.Focus();View.Editor.CaretIndex=View.Editor.Text.Length;
  }
  internal void Attach(){
   var work=WindowMonitor.WorkArea(Ui.Window);
   List=new ListBox{
    MinWidth=Math.Min(580,Math.Max(160,work.Width-40)),
    MaxWidth=Math.Min(760,Math.Max(160,work.Width-40)),
    MaxHeight=Math.Min(410,work.Height*0.55),
    Background=Brushes.White,Foreground=new SolidColorBrush(Color.FromRgb(23,43,66)),FontSize=16,BorderThickness=new Thickness(0),
    SelectionMode=SelectionMode.Single
   };
   List.ItemTemplate=SuggestionTemplate.Create();
   var border=new Border{Child=List,Background=Brushes.White,BorderThickness=new Thickness(2),BorderBrush=new SolidColorBrush(Color.FromRgb(0,126,137)),Padding=new Thickness(8),CornerRadius=new CornerRadius(8),Effect=new DropShadowEffect{BlurRadius=14,Opacity=.2}};
   Popup=new Popup{Child=border,PlacementTarget=View.Editor,Placement=PlacementMode.Bottom,StaysOpen=false,AllowsTransparency=true,Focusable=false};
   SuggestionClosing.Register(Ui, this);
   Timer=new DispatcherTimer{Interval=TimeSpan.FromMilliseconds(180)};
   Timer.Tick+=delegate{Timer.Stop();Refresh();};
   // Typing while applying, in edit mode or with smart input off closes the popup; otherwise the
   // 180 ms debounce restarts.
   View.Editor.TextChanged+=delegate{RowEditSnapshot edit;if(Applying||!Ui.State.SmartInput||RowEditMode.States.TryGetValue(View.Row,out edit)){Popup.IsOpen=false;Timer.Stop();return;}Timer.Stop();Timer.Start();};
   View.Editor.PreviewKeyDown+=delegate(object sender,KeyEventArgs args){HandleKey(args);};
   List.PreviewMouseLeftButtonDown+=delegate(object sender,MouseButtonEventArgs args){var item=ItemsControl.ContainerFromElement(List,args.OriginalSource as DependencyObject) as ListBoxItem; if(item!=null){Choose(item.DataContext as CatalogEntry);args.Handled=true;}};
   View.Editor.LostKeyboardFocus+=delegate{Popup.IsOpen=false;Timer.Stop();};
   View.Unloaded+=delegate{Popup.IsOpen=false;Timer.Stop();};
  }
  /// <summary>
  /// Stays closed in edit mode, when a linked row still shows its catalog text, or when the editor
  /// is blank, unfocused or outside the current act. Width is the editor width clamped to 580–760
  /// and to the work area minus 40: a 400 editor gives 580, a 900 editor 760. Nothing is
  /// preselected.
  /// </summary>
  internal void Refresh(){RowEditSnapshot edit;if(RowEditMode.States.TryGetValue(View.Row,out edit)||(!string.IsNullOrEmpty(View.Row.CatalogId)&&View.Row.CatalogText==View.Editor.Text)||!View.IsLoaded||Ui.Current==null||!Ui.Current.Rows.Contains(View.Row)||!Ui.State.SmartInput||string.IsNullOrWhiteSpace(View.Editor.Text)||!View.Editor.IsKeyboardFocusWithin){Popup.IsOpen=false;return;}var matches=CatalogMatch.Find(Ui,View.Editor.Text);List.ItemsSource=matches;List.SelectedIndex=-1;Popup.Width=Math.Min(WindowMonitor.WorkArea(Ui.Window).Width-40,Math.Min(760,Math.Max(580,View.Editor.ActualWidth)));Popup.IsOpen=matches.Count>0;}
 }
}
