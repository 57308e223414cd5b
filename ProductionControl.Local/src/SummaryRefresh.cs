/*
 * Rebuilds the summary panel's counts, lists and visibilities from ActStatistics for the current
 * act. Schedule restarts the panel's timer, so the full Update runs once, 350 ms after the latest
 * change.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ProductionControl.Domain;

namespace ProductionControl.Local {
	internal static class SummaryRefresh {
		internal static void Schedule(UiContext ui) {
			if (ui.Summary==null) return;
			// Stop followed by Start resets the interval, so each call moves the next refresh
			// later.
			ui.Summary.Timer.Stop(); ui.Summary.Timer.Start();
		}

		internal static void Update(UiContext ui) {
			// Does nothing when no panel is bound or no act is open.
			if (ui.Summary==null || ui.Current==null) return;
			var context=ui.Summary;
			SummaryLayout.Update(ui);
			var statistics=ActStatistics.Build(ui.Current);
			// Only groups with more than one occurrence count as repeats; for example, counts 3, 1
			// and 2 give two repeats.
			var repeats=statistics.Groups.Where(g=>g.Count>1).ToList();
			context.Find<TextBlock>("SummaryCount").Text="Выявлено нарушений: "+statistics.TotalCount+"   ·   Повторяющихся видов: "+repeats.Count;
			// A group counted 3 times at rows 2, 5 and 9 gives the Detail "Выявлено 3 раз · пункты
			// 2, 5, 9".
			context.Find<ItemsControl>("RepeatedList").ItemsSource=repeats.Select(group=>new {
				Label=group.Label, Detail="Выявлено "+group.Count+" раз · пункты "+string.Join(", ",group.RowNumbers)
			}).ToList();
			context.Find<TextBlock>("NoRepeats").Visibility=repeats.Count==0 ? Visibility.Visible : Visibility.Collapsed;
			// NoRepeats appears only when there are no repeats, and its text differs between an
			// empty act and an act that has violations but no repeats.
			context.Find<TextBlock>("NoRepeats").Text=statistics.TotalCount==0 ? "Добавьте нарушения — здесь появится сводка." : "Повторяющихся нарушений пока нет. Выводы и предложения можно подготовить кнопкой выше или написать самостоятельно.";
			context.Find<TextBlock>("HighCount").Text="Высокий риск · "+statistics.HighRows.Count;
			context.Find<TextBlock>("CriticalCount").Text="Критический риск · "+statistics.CriticalRows.Count;
			context.Find<ItemsControl>("HighList").ItemsSource=statistics.HighRows.Select(row=>row.Number+". "+row.Description).ToList();
			context.Find<ItemsControl>("CriticalList").ItemsSource=statistics.CriticalRows.Select(row=>row.Number+". "+row.Description).ToList();
			context.Find<Border>("CriticalWarning").Visibility=statistics.CriticalRows.Count>0 ? Visibility.Visible : Visibility.Collapsed;
			// The risk summary and the risk-disabled note are mutually exclusive, depending on
			// RiskEnabled.
			context.Find<StackPanel>("RiskSummary").Visibility=ui.Current.RiskEnabled ? Visibility.Visible : Visibility.Collapsed;
			context.Find<TextBlock>("RiskDisabledText").Visibility=ui.Current.RiskEnabled ? Visibility.Collapsed : Visibility.Visible;
			context.Find<TextBlock>("ConclusionCount").Text="Выводов: "+ui.Current.ConclusionItems.Count;
			context.Find<TextBlock>("ProposalCount").Text="Предложений: "+ui.Current.ProposalItems.Count;
			// The button stays enabled with no violations as long as any conclusion or proposal
			// item has a non-empty OriginKey.
			context.Find<Button>("GenerateDrafts").IsEnabled=statistics.TotalCount>0 || ui.Current.ConclusionItems.Concat(ui.Current.ProposalItems).Any(item=>!string.IsNullOrEmpty(item.OriginKey));
			SummaryDraftStatus.Update(context,statistics);
		}
	}
}
