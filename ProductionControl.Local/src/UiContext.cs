/*
 * Holds the per-window state that the static UI helpers share. Find returns a named window
 * element, or null when the name is missing or the type differs. UndoManager keeps at most one
 * action, because Record clears the stack before pushing and every effective UiChanges.Mark clears
 * it too.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ProductionControl.Domain;

namespace ProductionControl.Local {
	public class UiContext {
		public Window Window;
		public AppState State;
		public Act Current;
		public List<CatalogEntry> Catalog;
		public DispatcherTimer SaveTimer;
		public bool Loading;
		/// <summary>
		/// Row views are held by weak reference and keyed by row id.
		/// </summary>
		public Dictionary<string,WeakReference> Views=new Dictionary<string,WeakReference>();
		public Stack<UndoAction> UndoActions=new Stack<UndoAction>();
		public bool Dirty; public string NavFingerprint; public string InspectionFingerprint;
		public ActRow CurrentRow;
		public OrgUnit SelectedUnit;
		internal SummaryContext Summary;
		public ObjectHeading ActiveObjectHeading;
		public T Find<T>(string name) where T:class{return Window.FindName(name) as T;}
	}
	public class UndoAction { public Action Restore; public string Message; }
	public static class UndoManager {
		public static void Record(UiContext ui,Action restore,string message) {
			Clear(ui);
			ui.UndoActions.Push(new UndoAction { Restore=restore, Message=message });
			ui.Find<FrameworkElement>("UndoBar").Visibility=Visibility.Visible;
			ui.Find<TextBlock>("UndoMessage").Text=message;
		}
		public static void Undo(UiContext ui) {
			// Mark runs after Restore and normally clears the stack, so the bar usually collapses
			// afterwards.
			if(ui.UndoActions.Count==0)return;ui.UndoActions.Pop().Restore();UiChanges.Mark(ui);
			ui.Find<FrameworkElement>("UndoBar").Visibility=ui.UndoActions.Count==0 ? Visibility.Collapsed : Visibility.Visible;
			if(ui.UndoActions.Count>0)ui.Find<TextBlock>("UndoMessage").Text=ui.UndoActions.Peek().Message;
		}
		internal static void Clear(UiContext ui) {
			ui.UndoActions.Clear();
			// Both the window and the bar are checked for null, so Clear can run before the window
			// is set up.
			if(ui.Window!=null){var bar=ui.Find<FrameworkElement>("UndoBar");if(bar!=null)bar.Visibility=Visibility.Collapsed;}
		}
	}
}
