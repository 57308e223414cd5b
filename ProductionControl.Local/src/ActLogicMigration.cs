/*
 * Upgrades acts loaded in an older shape: every collection that is still null is built from the
 * legacy flat fields. Collections that already exist are left alone, so running Normalize again
 * changes nothing already present.
 */
using System.Collections.ObjectModel;
namespace ProductionControl.Local
{
    public static class ActLogicMigration
    {
        public static void Normalize(AppState state)
        {
            if (state == null || state.Acts == null) return;
            foreach (Act act in state.Acts) Normalize(act);
        }

        public static void Normalize(Act act)
        {
            if (act == null) return;
            // When there are no inspection objects, one object is created from Site and Division,
            // but only if either is non-blank. Otherwise the list stays empty.
            InspectionDetailsMigration.Apply(act); if (act.InspectionObjects == null) { act.InspectionObjects = new ObservableCollection<InspectionObject>(); if (!string.IsNullOrWhiteSpace(act.Site) || !string.IsNullOrWhiteSpace(act.Division)) act.InspectionObjects.Add(new InspectionObject { Name = act.Site, Division = act.Division }); }
            // Agreement and approval signers come from the single legacy name and position pairs.
            // Acknowledgement signers have no legacy source and start empty.
            if (act.AgreementSigners == null) act.AgreementSigners = LogicLegacyItems.Signers(act.AgreedBy, act.AgreedPosition);
            if (act.ApprovalSigners == null) act.ApprovalSigners = LogicLegacyItems.Signers(act.ApprovedBy, act.ApprovedPosition);
            if (act.AcknowledgementSigners == null) act.AcknowledgementSigners = new ObservableCollection<ActSignatory>();
            if (act.ConclusionItems == null) act.ConclusionItems = LogicLegacyItems.Texts(act.Conclusions);
            if (act.ProposalItems == null) act.ProposalItems = LogicLegacyItems.Texts(act.Recommendations);
            // These run last because they rely on InspectionObjects and the signer lists set
            // above.
            ObjectPeople.Apply(act); ObjectHeadings.Migrate(act);
        }
    }
    public sealed class ActNumberCounter { public int Year { get; set; } public int LastNumber { get; set; } public bool ManualSequence { get; set; } }
}
