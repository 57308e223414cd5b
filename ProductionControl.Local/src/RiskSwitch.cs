/*
 * Applies the risk checkbox to the current act, refreshes risk suggestions, marks the act changed
 * and updates the summary. It does nothing while loading or with no act.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProductionControl.Local
{
    internal static class RiskSwitch
    {
        internal static void Apply(UiContext ui)
        {
            if (ui.Current == null || ui.Loading) return;
            // The fingerprint is captured before the switch. When risk is turned off and the
            // summary matched those statistics, it is re-stamped with the new ones.
            string statisticsBefore = ActStatistics.Build(ui.Current).Fingerprint;
            ui.Current.RiskEnabled = ui.Find<CheckBox>("RiskToggle").IsChecked == true;
            ActSuggestionApply.RefreshRisk(ui.Current);
            if (!ui.Current.RiskEnabled && ui.Current.SummaryFingerprint == statisticsBefore)
                ui.Current.SummaryFingerprint = ActStatistics.Build(ui.Current).Fingerprint;
            UiChanges.Mark(ui);
            SummaryRefresh.Update(ui);
        }
    }
}
