/*
 * Connects the main window's toolbar buttons, search box and checkboxes to their actions after the
 * shortcuts are wired. Each call adds another set of handlers.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProductionControl.Local {
	public static class Toolbar {
		public static void Wire(UiContext ui) {
			AppShortcuts.Wire(ui);
			// A new object heading is anchored to the last row only when that row has no content.
			// If the last row has content, or there are no rows, null is passed.
			ui.Find<Button>("AddObjectHeading").Click += (_,__)=>{var last=ui.Current.Rows.LastOrDefault();if(last!=null&&WordRowContent.HasContent(last,ui.Current.RiskEnabled))last=null;ObjectHeadingUi.Edit(ui,ui.Find<ContentControl>("ObjectInsertionHost"),null,last==null?null:last.Id);};
			ui.Find<Button>("NewAct").Click += (_,__)=>Documents.New(ui,null);
			ui.Find<Button>("ExportWord").Click += (_,__)=>WordAction.Export(ui);
			ui.Find<Button>("OpenActsFolder").Click += (_,__)=>ExportFolder.Open(ui);
			// Expanding the metadata section collapses Conclusions and binds the metadata panel
			// again every time.
			ui.Find<Expander>("MetadataExpander").Expanded += (_,__)=>{ui.Find<Expander>("Conclusions").IsExpanded=false;MetadataPanel.Bind(ui);};
			ui.Find<Button>("AddOwn").Click += (_,__)=>RowAddition.Add(ui,null);
			ui.Find<Button>("MoreTools").Click += (_,__)=>ToolsMenu.Open(ui);
			ui.Find<Button>("AppSettings").Click += (_,__)=>SettingsMenu.Open(ui);
			ui.Find<Button>("UndoButton").Click += (_,__)=>UndoManager.Undo(ui);
			ui.Find<Button>("FindPoint").Click += (_,__)=>PointSearch.Find(ui);
			// Pressing Return in the search box runs the same search as FindPoint and marks the
			// key as handled.
			ui.Find<TextBox>("ActSearch").KeyDown += (sender,args)=>{if(args.Key==Key.Return){PointSearch.Find(ui);args.Handled=true;}};
			ui.Find<CheckBox>("SmartToggle").Click += (_,__) => InputPreferences.Toggle(ui);
			// The approval and agreement toggles copy the checkbox state into the act, treating an
			// indeterminate state as false, then record the change.
			ui.Find<CheckBox>("ApprovalToggle").Click += (_,__) => { ui.Current.ShowApproval = ui.Find<CheckBox>("ApprovalToggle").IsChecked==true; UiChanges.Mark(ui); };
			ui.Find<CheckBox>("AgreementToggle").Click += (_,__) => { ui.Current.ShowAgreement = ui.Find<CheckBox>("AgreementToggle").IsChecked==true; UiChanges.Mark(ui); };
			ui.Find<CheckBox>("RiskToggle").Click += (_,__) => RiskSwitch.Apply(ui);
		}
	}
}
