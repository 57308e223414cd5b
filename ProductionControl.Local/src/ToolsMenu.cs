/*
 * Builds a fresh context menu on each call and opens it under MoreTools. Its items save the act,
 * export a blank Word form, export or reimport this act's violations through Excel, and delete the
 * act.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProductionControl.Local {
	public static class ToolsMenu {
		public static void Open(UiContext ui) {
			var menu=new ContextMenu();
			var saveCurrent=new MenuItem { Header="Сохранить этот акт" };
			// Saving.Save gets true here, whereas TemplateAction.Save passes false.
			saveCurrent.Click+= (_,__)=>Saving.Save(ui,true);
			menu.Items.Add(saveCurrent);
			var blank=new MenuItem { Header="Пустая форма Word" };
			blank.Click+= (_,__)=>BlankFormAction.Export(ui);
			menu.Items.Add(blank);
			var exportExcel=new MenuItem {
				Header="Нарушения этого акта → Excel",
				ToolTip="Выгружает только таблицу нарушений открытого акта для правки в Excel. Вся база сюда не входит."
			};
			exportExcel.Click+= (_,__)=>ExcelActions.Export(ui);
			menu.Items.Add(exportExcel);

			var importExcel=new MenuItem {
				Header="Обновить этот акт из Excel",
				ToolTip="Вернуть исправленную таблицу, ранее выгруженную из этого акта."
			};
			importExcel.Click+= (_,__)=>ExcelActions.Import(ui);
			menu.Items.Add(importExcel);
			menu.Items.Add(new Separator());

			// InputGestureText only displays the shortcut; it does not bind a key.
			var delete=new MenuItem { Header="Удалить акт…", InputGestureText="Ctrl+Shift+Del" };
			// The act to delete is read when the item is clicked, not when the menu opened.
			delete.Click+= (_,__) => ActDeletion.Delete(ui,ui.Current);
			menu.Items.Add(delete);
			menu.PlacementTarget=ui.Find<Button>("MoreTools");menu.IsOpen=true;
		}
	}
}
