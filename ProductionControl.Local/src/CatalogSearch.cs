/*
 * Supports catalog search and edit-back for act rows. A snapshot cached per UiContext holds
 * normalized search text for the effective catalog, meaning shared entries plus own templates. It
 * is rebuilt only when the shared list reference or the own-template contents change.
 * CatalogSearch filters that snapshot by category branch and query words. CatalogMenuSelection
 * builds a menu item with a debounced search box over one direction and applies the chosen entry
 * to the row. CatalogRowEditing writes a row's edited wording back as a one-entry catalog change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ProductionControl.Local {
 internal static class CatalogRowEditing {
  /// <summary>
  /// The shared catalog is searched before own templates, so on a duplicate id the shared entry
  /// wins; ids compare case-insensitively and a blank id gives null.
  /// </summary>
  internal static CatalogEntry Find(UiContext ui, string id) {
   if (string.IsNullOrWhiteSpace(id)) return null;
   return ui.Catalog.FirstOrDefault(e=>string.Equals(e.Id,id,StringComparison.OrdinalIgnoreCase))
    ?? ui.State.OwnTemplates.FirstOrDefault(e=>string.Equals(e.Id,id,StringComparison.OrdinalIgnoreCase));
  }
  internal static bool Save(UiContext ui, ActRow row) {
   if(ui.Current==null||row==null||!ui.Current.Rows.Contains(row))return false;
   var status=ui.Find<TextBlock>("BottomStatus");
   if(string.IsNullOrWhiteSpace(row.Description)){status.Text="Сначала напишите формулировку нарушения.";return false;}
   if(string.IsNullOrWhiteSpace(row.CatalogId)){status.Text="Новая формулировка ещё не связана с записью базы.";return false;}
   try{
    // The shared catalog is reloaded rather than taken from ui.Catalog, so the original entry is
    // found in stored data merged with own templates.
    var shared=Catalog.Load();
    var effective=CatalogEffective.All(shared,ui.State.OwnTemplates);
    var before=effective.FirstOrDefault(e=>string.Equals(e.Id,row.CatalogId,StringComparison.OrdinalIgnoreCase));
    if(before==null){status.Text="Исходная запись не найдена в базе.";return false;}
    var edited=new CatalogEntry{Id=before.Id,Category=before.Category,Text=row.Description.Trim(),Norm=(row.Norm??"").Trim(),Tags=before.Tags,IsUser=before.IsUser,Critical=before.Critical,Disabled=before.Disabled};
    // Even with no change, ui.Catalog takes the reloaded list, and as a new reference it makes
    // CatalogSearchCache rebuild on next use.
    if(CatalogDifference.Same(before,edited)){ ui.Catalog=shared; status.Text="Изменений в записи базы нет.";return true;}
    var plan=new CatalogImportPlan{Revision=CatalogRevision.Of(effective),Edited=1};
    plan.Changes.Add(edited);
    UiChanges.Mark(ui);
    // The act is saved first; if that fails the method returns before CatalogCommit.Apply, so no
    // catalog change is committed.
    if(!Saving.Save(ui,false))return false;
    CatalogCommit.Apply(plan,ui.State.OwnTemplates);
    // The edited entry replaces any shared entry with the same id and is appended to a new list,
    // which again invalidates the search cache by reference.
    ui.Catalog=shared.Where(e=>!string.Equals(e.Id,before.Id,StringComparison.OrdinalIgnoreCase)).Concat(new[]{edited}).ToList();
    status.Text="Изменения сохранены в базе.";
    return true;
   }catch(Exception error){ ErrorLog.Write(error,"Сохранение исправленной записи каталога");status.Text="Не удалось сохранить изменения в базе: "+error.Message;return false;}
  }
 }
 internal sealed class CatalogSearchItem { internal CatalogEntry Entry; internal string Text,Search; }
 internal sealed class CatalogSearchSnapshot { internal List<CatalogEntry> Shared; internal string OwnSignature; internal List<CatalogSearchItem> Items; internal TreeNode Tree; }
 internal static class CatalogSearchCache {
  internal static readonly System.Runtime.CompilerServices.ConditionalWeakTable<UiContext,CatalogSearchSnapshot> Cache=new System.Runtime.CompilerServices.ConditionalWeakTable<UiContext,CatalogSearchSnapshot>();
  internal static CatalogSearchSnapshot Get(UiContext ui){
   var own=ui.State.OwnTemplates??new List<CatalogEntry>();
   // Each field is written as length, colon, value so boundaries stay unambiguous: Id "ab" with
   // Category "c" gives "2:ab1:c", Id "a" with Category "bc" gives "1:a2:bc". Null fields count as
   // empty.
   var ownSignature=string.Join("",own.Select(e=>{var fields=new[]{e.Id,e.Category,e.Text,e.Tags,e.Norm,e.Disabled.ToString(),e.IsUser.ToString()};return string.Join("",fields.Select(v=>(v??"").Length+":"+(v??"")));}));
   CatalogSearchSnapshot cached;
   // The shared list is compared by reference, so only assigning a new list to ui.Catalog triggers
   // a rebuild, while own templates are compared by content through the signature.
   if(Cache.TryGetValue(ui,out cached)&&object.ReferenceEquals(cached.Shared,ui.Catalog)&&cached.OwnSignature==ownSignature)return cached;
   cached=new CatalogSearchSnapshot{Shared=ui.Catalog,OwnSignature=ownSignature,Items=CatalogEffective.All(ui.Catalog,own).Where(e=>!e.Disabled&&!string.IsNullOrWhiteSpace(e.Text)).Select(e=>new CatalogSearchItem{Entry=e,Text=CatalogMatch.Normalize(e.Text),Search=CatalogMatch.Normalize(string.Join(" ",e.Text,e.Tags,e.Norm,e.Category))}).ToList()};
   // ConditionalWeakTable.Add throws on an existing key, hence the Remove first.
   Cache.Remove(ui);Cache.Add(ui,cached);return cached;
  }
 }
 internal static class CatalogSearch {
  /// <summary>
  /// An empty branch keeps every item; otherwise the category must equal the branch or start with
  /// branch plus " / ", so "A" keeps "A" and "A / B" but not "AB". Every query word must occur in
  /// Search. Items whose text starts with the whole query rank first, then user entries; the sort
  /// is stable, so ties keep snapshot order. A limit of zero or less returns all matches.
  /// </summary>
  internal static List<CatalogEntry> Find(UiContext ui,string query,string branch,int limit){
   var normalized=CatalogMatch.Normalize(query).Trim();var words=normalized.Split((char[])null,StringSplitOptions.RemoveEmptyEntries);
   var indexed=CatalogSearchCache.Get(ui).Items.Where(item=>string.IsNullOrEmpty(branch)||string.Equals(item.Entry.Category,branch,StringComparison.OrdinalIgnoreCase)||(item.Entry.Category??"").StartsWith(branch+" / ",StringComparison.OrdinalIgnoreCase));
   if(words.Length>0)indexed=indexed.Where(item=>words.All(word=>item.Search.Contains(word)));
   var ordered=indexed.OrderByDescending(item=>normalized.Length>0&&item.Text.StartsWith(normalized,StringComparison.Ordinal)).ThenByDescending(item=>item.Entry.IsUser).Select(item=>item.Entry);
   return(limit>0?ordered.Take(limit):ordered).ToList();
  }
 }
 internal static class CatalogMenuTemplate {
  internal static DataTemplate Create(){ return (DataTemplate)System.Windows.Markup.XamlReader.Parse("<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'><StackPanel Margin='6,7' MaxWidth='510'><TextBlock Text='{Binding Text}' ToolTip='{Binding Text}' TextWrapping='Wrap' MaxHeight='66' TextTrimming='CharacterEllipsis'/><TextBlock Text='{Binding Norm}' ToolTip='{Binding Norm}' TextWrapping='Wrap' MaxHeight='38' FontSize='13' Foreground='#3A5267' Margin='0,4,0,0'/></StackPanel></DataTemplate>");}
 }
 internal static class CatalogPreviewTiming {
  internal static readonly List<string> Marks=new List<string>();
 }
 internal sealed class CatalogMenuSelectionState { internal UiContext Ui; internal RowView View; internal ContextMenu Menu; internal ListBox Results; internal string Direction; internal TextBox Query; internal TextBlock Count; internal DispatcherTimer Timer; internal int Total; }
 internal static class CatalogMenuSelection {
  /// <summary>
  /// A null entry or a row no longer in the current act is ignored; the menu closes before the
  /// entry is applied.
  /// </summary>
  internal static void Apply(CatalogMenuSelectionState state,CatalogEntry entry){if(entry==null||state.Ui.Current==null||!state.Ui.Current.Rows.Contains(state.View.Row))return;state.Menu.IsOpen=false;state.View.Apply(entry);}
  internal static MenuItem Create(UiContext ui,RowView view,ContextMenu menu,TreeNode direction){
   // Width is the work area minus 140, clamped to 160–550, so a 600-wide work area gives 460;
   // height is capped at 500 or 70% of the work-area height.
   var work=WindowMonitor.WorkArea(ui.Window);var resultWidth=Math.Max(160,Math.Min(550,work.Width-140));
   var list=new ListBox{Width=resultWidth,MaxHeight=Math.Min(500,work.Height*0.7),FontSize=16,BorderThickness=new Thickness(0),Background=Brushes.White,ItemTemplate=CatalogMenuTemplate.Create(),IsTextSearchEnabled=false};
   list.ItemContainerStyle=new Style(typeof(ListBoxItem));list.ItemContainerStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty,HorizontalAlignment.Stretch));ScrollViewer.SetHorizontalScrollBarVisibility(list,ScrollBarVisibility.Disabled);ScrollViewer.SetCanContentScroll(list,true);VirtualizingPanel.SetIsVirtualizing(list,true);VirtualizingPanel.SetVirtualizationMode(list,VirtualizationMode.Recycling);
   list.ItemsSource=direction.Entries.OrderBy(e=>e.Text,StringComparer.CurrentCultureIgnoreCase).ToList();list.SelectedIndex=0;
   var query=new TextBox{FontSize=16,Margin=new Thickness(6,2,6,6),Padding=new Thickness(6),ToolTip="Поиск только в открытом направлении",IsUndoEnabled=true};
   var count=new TextBlock{Text="Нарушений: "+direction.Entries.Count,FontSize=12,Foreground=Brushes.DimGray,Margin=new Thickness(6,0,6,5)};
   var state=new CatalogMenuSelectionState{Ui=ui,View=view,Menu=menu,Results=list,Direction=direction.Path,Query=query,Count=count,Total=direction.Entries.Count,Timer=new DispatcherTimer{Interval=TimeSpan.FromMilliseconds(180)}};
   var panel=new StackPanel{Width=resultWidth};
   panel.Children.Add(new TextBlock{Text="Поиск в выбранном направлении",FontSize=12,Foreground=Brushes.DimGray,Margin=new Thickness(6,2,6,0)});
   panel.Children.Add(query);panel.Children.Add(count);panel.Children.Add(list);
   var item=new MenuItem{Header=panel,StaysOpenOnClick=true,Focusable=false,Tag=state};
   var lifetime=menu.Tag as CatalogMenuLifetime;if(lifetime!=null){lifetime.Elements.Add(list);lifetime.Elements.Add(query);}
   // Focus is deferred to ContextIdle priority and skipped if the menu has closed or the box is
   // hidden by then.
   query.Loaded+=delegate{query.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,new Action(delegate{if(menu.IsOpen&&query.IsVisible)query.Focus();}));};
   // Each keystroke restarts the 180 ms timer, so the search runs once typing pauses.
   query.TextChanged+=delegate{state.Timer.Stop();state.Timer.Start();};
   state.Timer.Tick+=delegate{state.Timer.Stop();Refresh(state);};
   menu.Closed+=delegate{state.Timer.Stop();};query.Unloaded+=delegate{state.Timer.Stop();};
   query.PreviewKeyDown+=delegate(object sender,KeyEventArgs args){
    // Enter and Down refresh at once instead of waiting for the timer, so they act on results for
    // the current text; Down then moves focus to the first list item.
    if(args.Key==Key.Return){state.Timer.Stop();Refresh(state);Apply(state,list.SelectedItem as CatalogEntry);args.Handled=true;return;}
    if(args.Key==Key.Down){state.Timer.Stop();Refresh(state);if(list.Items.Count>0){list.SelectedIndex=0;list.Focus();}args.Handled=true;return;}
    if(args.Key==Key.Escape){menu.IsOpen=false;args.Handled=true;}
   };
 // Registered with handledEventsToo so the release still arrives after the ListBoxItem handles it;
 // the clicked element is mapped to its ListBoxItem and that entry is applied.
 list.AddHandler(UIElement.PreviewMouseLeftButtonUpEvent,new MouseButtonEventHandler(delegate(object sender,MouseButtonEventArgs args){var target=ItemsControl.ContainerFromElement(list,args.OriginalSource as DependencyObject) as ListBoxItem; if(target!=null){Apply(state,target.DataContext as CatalogEntry);args.Handled=true;}}),true);
   list.PreviewKeyDown+=delegate(object sender,KeyEventArgs args){if(args.Key==Key.Escape){menu.IsOpen=false;args.Handled=true;return;}if(args.Key==Key.Return){Apply(state,list.SelectedItem as CatalogEntry);args.Handled=true;}};
   return item;
  }
  internal static void Refresh(CatalogMenuSelectionState state){
   // The direction is searched without a limit. An empty query is re-sorted alphabetically because
   // Find would only order it by IsUser. The counter shows the total, or found-of-total when a
   // query is typed.
   var query=state.Query.Text;if(!state.Menu.IsOpen||!state.Query.IsVisible)return;var results=CatalogSearch.Find(state.Ui,query,state.Direction,0);if(string.IsNullOrWhiteSpace(query))results=results.OrderBy(e=>e.Text,StringComparer.CurrentCultureIgnoreCase).ToList();
   state.Results.ItemsSource=results;state.Results.SelectedIndex=results.Count>0?0:-1;if(results.Count>0)state.Results.ScrollIntoView(results[0]);state.Count.Text=string.IsNullOrWhiteSpace(query)?"Нарушений: "+results.Count:"Найдено: "+results.Count+" из "+state.Total;
  }
 }
}
