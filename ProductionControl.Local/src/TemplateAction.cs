/*
 * Links a violation row to a catalog entry in a chosen direction and keeps the row's SaveToCatalog
 * button in step with that link. Save reuses a matching enabled entry or adds a new own template,
 * links the row to it and saves the act; if saving fails, both the link and any new template are
 * rolled back. Click finishes an edit, opens the direction menu, or starts an edit. TemplateButton
 * reapplies the button's text, tooltip and the row's read-only state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Linq;
using ProductionControl.Domain;

namespace ProductionControl.Local {
	public static class TemplateAction {
		public static bool Save(UiContext ui,ActRow row,string direction) {
			// Rows that are not in the current act return false without a status message.
			if(ui.Current==null || row==null || !ui.Current.Rows.Contains(row))return false;
			if(string.IsNullOrWhiteSpace(row.Description)){ui.Find<TextBlock>("BottomStatus").Text="Сначала напишите формулировку нарушения.";return false;}
			// The direction must match a listed one, ignoring case, and the listed spelling then
			// replaces the caller's.
			var matching=CatalogDirections.All(ui).FirstOrDefault(d=>string.Equals(d,direction,StringComparison.OrdinalIgnoreCase));
			if(matching==null){ui.Find<TextBlock>("BottomStatus").Text="Выберите направление из списка.";return false;}
			direction=matching;
			string text=row.Description.Trim(),norm=(row.Norm??"").Trim();
			var visible=CatalogEffective.All(ui.Catalog,ui.State.OwnTemplates);
			// An entry matches when it is enabled, its category is the direction or starts with
			// "direction / ", and its trimmed text and norm equal the row's, all ignoring case; a
			// null norm counts as empty.
			var destination=visible.FirstOrDefault(e=>!e.Disabled && (string.Equals(e.Category,direction,StringComparison.OrdinalIgnoreCase)||(e.Category??"").StartsWith(direction+" / ",StringComparison.OrdinalIgnoreCase)) && string.Equals((e.Text??"").Trim(),text,StringComparison.OrdinalIgnoreCase) && string.Equals((e.Norm??"").Trim(),norm,StringComparison.OrdinalIgnoreCase));
			bool createdEntry=destination==null;
			// A new entry is an own template with a fresh GUID id, and it copies the row's
			// Critical flag.
			if(createdEntry)destination=new CatalogEntry{Id=Guid.NewGuid().ToString(),Text=text,Norm=norm,Category=direction,IsUser=true,Critical=row.Critical};
			// The previous link values are kept so a failed save can restore them.
			string oldCategory=row.Category,oldId=row.CatalogId,oldCatalogText=row.CatalogText;
			if(createdEntry)ui.State.OwnTemplates.Add(destination);
			row.Category=destination.Category;row.CatalogId=destination.Id;row.CatalogText=destination.Text;
			UiChanges.Mark(ui);
			if(!Saving.Save(ui,false)){
				if(createdEntry)ui.State.OwnTemplates.Remove(destination);
				// After rollback, Dirty is set again and the button is refreshed to match the
				// restored link.
				row.Category=oldCategory;row.CatalogId=oldId;row.CatalogText=oldCatalogText;ui.Dirty=true;TemplateButton.Refresh(ui,row);
				return false;
			}
			ui.Find<TextBlock>("BottomStatus").Text=(createdEntry?"Нарушение сохранено в направлении «":"Такое нарушение уже есть в направлении «")+direction+"».";
			TemplateButton.Refresh(ui,row);
			return true;
		}

		public static void Click(RowView view) {
			RowEditSnapshot ignored;
			// In edit mode the button commits the edit. Otherwise, an unlinked row gets the
			// direction menu and a linked row enters edit mode.
			if(RowEditMode.States.TryGetValue(view.Row,out ignored)){RowEditMode.Save(view);return;}
			if(CatalogRowEditing.Find(view.Ui,view.Row.CatalogId)==null)Open(view);else RowEditMode.Start(view);
		}

		public static void Open(RowView view) {
			if(view.Ui.Current==null || !view.Ui.Current.Rows.Contains(view.Row))return;
			var button=(Button)view.Surface.FindName("SaveToCatalog");
			var existing=button.ContextMenu;
			// A click while the menu is open, or within 350 ms after it closed, only closes it.
			// Closed stamps Tag with the close time, so the click that dismissed the menu does not
			// reopen it.
			if(existing!=null && (existing.IsOpen || existing.Tag is DateTime && DateTime.UtcNow-(DateTime)existing.Tag<TimeSpan.FromMilliseconds(350))){existing.IsOpen=false;return;}
			if(string.IsNullOrWhiteSpace(view.Row.Description)){
				view.Ui.Find<TextBlock>("BottomStatus").Text="Сначала напишите формулировку нарушения.";
				view.Editor.Focus();return;
			}
			SuggestionClosing.CloseAll(view.Ui,false);
			// The menu height is capped at 85% of the work area height that WindowMonitor reports
			// for the window.
			var menu=new ContextMenu {
				PlacementTarget=button,Placement=PlacementMode.Bottom,StaysOpen=false,FontSize=15,
				MaxHeight=WindowMonitor.WorkArea(view.Ui.Window).Height*.85
			};
			menu.Items.Add(new MenuItem { Header="Сохранить в направление", IsEnabled=false });
			foreach(string direction in CatalogDirections.All(view.Ui)){
				var item=new MenuItem { Header=direction };
				// Each item captures its own direction, because C# gives every foreach iteration a
				// fresh variable.
				item.Click+= (_,__) => Save(view.Ui,view.Row,direction);
				menu.Items.Add(item);
			}
			menu.Closed+= (_,__) => { menu.Tag=DateTime.UtcNow; };
			button.ContextMenu=menu;SuggestionClosing.Register(view.Ui,menu);menu.IsOpen=true;
		}
	}

	internal static class TemplateButton {
		internal static void Refresh(UiContext ui,ActRow row) {
			WeakReference viewRef;
			// Views holds weak references keyed by row id; a missing or collected view is skipped
			// silently.
			if(ui.Views.TryGetValue(row.Id,out viewRef)){var target=viewRef.Target as RowView;if(target!=null)Update(target);}
		}

		internal static void Update(RowView view) {
			var button=(Button)view.Surface.FindName("SaveToCatalog");
			bool hasSource=CatalogRowEditing.Find(view.Ui,view.Row.CatalogId)!=null;
			RowEditSnapshot state;
			bool editing=RowEditMode.States.TryGetValue(view.Row,out state);
			// Linked rows are read-only except in edit mode.
			view.Editor.IsReadOnly=hasSource&&!editing;view.Norm.IsReadOnly=hasSource&&!editing;
			button.Content=editing?"Сохранить изменения":hasSource?"Редактировать нарушение":"Сохранить в базу ⌄";
			button.ToolTip=editing?"Сохранить исправленный текст и основание в исходной записи базы":hasSource?"Редактировать эту запись без подсказок умного ввода":"Сохранить нарушение и основание в выбранное направление";
			// While editing, the button needs non-empty text. Otherwise a linked row can always
			// start editing, and an unlinked row needs text before it can be saved.
			button.IsEnabled=editing ? !string.IsNullOrWhiteSpace(view.Row.Description) : hasSource||!string.IsNullOrWhiteSpace(view.Row.Description);
			((Button)view.Surface.FindName("CancelCatalogEdit")).Visibility=editing?Visibility.Visible:Visibility.Collapsed;
			view.ChooseButton.IsEnabled=!editing;
		}
	}
}
