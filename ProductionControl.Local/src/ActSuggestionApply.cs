/*
 * Merges generated conclusions and proposals into an act. Both entry points normalize the act
 * first, build suggestions from its current rows, merge them through SuggestionMerge, then run
 * LogicSync. Each returns the sum of the counts SuggestionMerge reports for the two lists.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ProductionControl.Local
{
    public static class ActSuggestionApply
    {
        public static int Apply(Act act)
        {
            if (act == null) throw new ArgumentNullException("act");
            ActLogicMigration.Normalize(act);
            var set = ActSuggestions.Build(act);
            // Both lists are merged from the same suggestion set, so conclusions and proposals
            // reflect one statistics snapshot.
            var changed = SuggestionMerge.Apply(act.ConclusionItems, set.Conclusions, null) + SuggestionMerge.Apply(act.ProposalItems, set.Proposals, null);
            LogicSync.Apply(act);
            return changed;
        }

        /// <summary>Заново вычисляет только уже присутствующие в акте пункты о риске.</summary>
        public static int RefreshRisk(Act act)
        {
            if (act == null) throw new ArgumentNullException("act");
            ActLogicMigration.Normalize(act);
            var set = ActSuggestions.Build(act);
            // Keys are collected from the items already in the act, skipping null items.
            var conclusionKeys = act.ConclusionItems.Where(item => item != null).Select(item => item.OriginKey).ToList();
            var proposalKeys = act.ProposalItems.Where(item => item != null).Select(item => item.OriginKey).ToList();
            // Only suggestions whose key starts with "risk:" and already exists in the act are
            // kept, so a risk item the user removed is not added back. For example, if the act's
            // proposals hold "risk:critical", only that proposal is refreshed.
            var conclusions = set.Conclusions.Where(item => item.OriginKey.StartsWith("risk:", StringComparison.Ordinal) && conclusionKeys.Contains(item.OriginKey)).ToList();
            var proposals = set.Proposals.Where(item => item.OriginKey.StartsWith("risk:", StringComparison.Ordinal) && proposalKeys.Contains(item.OriginKey)).ToList();
            var changed = SuggestionMerge.Apply(act.ConclusionItems, conclusions, "risk:") + SuggestionMerge.Apply(act.ProposalItems, proposals, "risk:");
            LogicSync.Apply(act);
            return changed;
        }
    }
}
