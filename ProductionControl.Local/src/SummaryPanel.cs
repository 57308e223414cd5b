/*
 * Loads the summary panel from SummaryPanel.xaml in the application folder at run time, binds it
 * to the current act and places it in SummaryHost. Bind gives the panel a 350 ms one-shot timer;
 * SummaryRefresh.Schedule restarts that timer, so a burst of edits leads to one Update. Release
 * stops the timer and detaches the panel.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;

namespace ProductionControl.Local {
	internal static class SummaryPanel {
		internal static void Bind(UiContext ui) {
			// Releasing first stops the previous panel's timer and clears its DataContext before
			// the new panel replaces it.
			Release(ui);
			object loaded;
			using (var stream = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"SummaryPanel.xaml"))) {
				loaded=XamlReader.Load(stream);
			}
			var view=(FrameworkElement)loaded;
			var context=new SummaryContext { Ui=ui, Root=view };
			context.Timer=new DispatcherTimer { Interval=TimeSpan.FromMilliseconds(350) };
			context.Timer.Tick+= (_,__) => { context.Timer.Stop(); SummaryRefresh.Update(ui); };
			// Summary must be set before SummaryRefresh.Update runs, because Update returns early
			// while it is null.
			ui.Summary=context;
			view.DataContext=ui.Current;
			context.Find<ItemsControl>("ConclusionList").ItemsSource=ui.Current.ConclusionItems;
			context.Find<ItemsControl>("ProposalList").ItemsSource=ui.Current.ProposalItems;
			SummaryEvents.Wire(context);
			ui.Find<ContentControl>("SummaryHost").Content=view;
			SummaryRefresh.Update(ui);
		}

		internal static void Release(UiContext ui) {
			if (ui.Summary==null) return;
			ui.Summary.Timer.Stop();
			ui.Summary.Root.DataContext=null;
			ui.Find<ContentControl>("SummaryHost").Content=null;
			ui.Summary=null;
		}
	}
}
