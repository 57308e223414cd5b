/*
 * Bindable data model for one inspection act, with header details, signers, inspection objects,
 * rows, conclusions and proposals. Some properties raise PropertyChanged, and only when the stored
 * value actually changes. The rest are plain auto-properties whose changes raise no event, so
 * bound views do not see updates to them until they rebind. The collection properties have no
 * initializer and stay null until they are assigned. ActLogicMigration.Normalize fills missing
 * collections from the older flat text fields.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ProductionControl.Local
{
    public class Act : INotifyPropertyChanged
    {
        /// <summary>
        /// Plain auto-property: assigning it raises no PropertyChanged.
        /// </summary>
        public string Id { get; set; }
        private string title;
        public string Title
        {
            get { return title; }
            // The inequality check means that assigning the same string again raises no
            // notification. This pattern repeats for every notifying property below.
            set { if (title != value) { title = value; Notify("Title"); } }
        }
        private string organization;
        public string Organization
        {
            get { return organization; }
            set { if (organization != value) { organization = value; Notify("Organization"); } }
        }
        private string division;
        public string Division
        {
            get { return division; }
            set { if (division != value) { division = value; Notify("Division"); } }
        }
        /// <summary>
        /// Plain auto-property: a binding on UnitId is not told about changes.
        /// </summary>
        public string UnitId { get; set; }
        private string site;
        public string Site
        {
            get { return site; }
            set { if (site != value) { site = value; Notify("Site"); } }
        }
        private string number;
        public string Number
        {
            get { return number; }
            set { if (number != value) { number = value; Notify("Number"); } }
        }
        private string date;
        public string Date
        {
            get { return date; }
            set { if (date != value) { date = value; Notify("Date"); } }
        }
        /// <summary>
        /// BeginDate through ApprovedPosition are plain auto-properties, so edits to them raise no
        /// notification.
        /// </summary>
        public string BeginDate { get; set; }
        public string EndDate { get; set; }
        public string Basis { get; set; }
        public string ApprovedBy { get; set; }
        public string ApprovedPosition { get; set; }
        private bool showApproval;
        public bool ShowApproval
        {
            get { return showApproval; }
            set { if (showApproval != value) { showApproval = value; Notify("ShowApproval"); } }
        }
        private bool showAgreement;
        public bool ShowAgreement
        {
            get { return showAgreement; }
            set { if (showAgreement != value) { showAgreement = value; Notify("ShowAgreement"); } }
        }
        public string AgreedBy { get; set; }
        public string AgreedPosition { get; set; }
        public string Commissioners { get; set; }
        /// <summary>
        /// The collection reference itself raises no notification when replaced. Item changes are
        /// reported only by the ObservableCollection that is currently assigned.
        /// </summary>
        public ObservableCollection<Commission> Commissions { get; set; }

        public string Recipients { get; set; }
        public string Copies { get; set; }
        public string Conclusions { get; set; }
        public string Recommendations { get; set; }
        public string LastSaved { get; set; }

        public ObservableCollection<ActRow> Rows { get; set; }
        public string SummaryFingerprint { get; set; }
        /// <summary>
        /// Nullable backing field: null reads as enabled, so an act that never had this value
        /// stored behaves as risk-enabled.
        /// </summary>
        private bool? riskEnabled;
        public bool RiskEnabled
        {
            get { return !riskEnabled.HasValue || riskEnabled.Value; }
            // The old value is the effective one, not the raw field. Setting true on a null field
            // stores true but raises nothing, because the getter already returned true. Setting
            // false on a null field raises RiskEnabled.
            set { bool oldValue = RiskEnabled; riskEnabled = value; if (oldValue != value) Notify("RiskEnabled"); }
        }
        private string inspectionType;
        public string InspectionType { get { return inspectionType; } set { if (inspectionType != value) { inspectionType = value; Notify("InspectionType"); } } }
        private string inspectionDirections;
        public string InspectionDirections { get { return inspectionDirections; } set { if (inspectionDirections != value) { inspectionDirections = value; Notify("InspectionDirections"); } } }
        private string purpose;
        public string Purpose { get { return purpose; } set { if (purpose != value) { purpose = value; Notify("Purpose"); } } }
        private string inspectionResponsible;
        public string InspectionResponsible { get { return inspectionResponsible; } set { if (inspectionResponsible != value) { inspectionResponsible = value; Notify("InspectionResponsible"); } } }
        /// <summary>
        /// These collections may be null until ActLogicMigration.Normalize runs. Code that reads
        /// them before migration must allow for null.
        /// </summary>
        public ObservableCollection<InspectionObject> InspectionObjects { get; set; }
        public ObservableCollection<ActSignatory> AgreementSigners { get; set; }
        public ObservableCollection<ActSignatory> ApprovalSigners { get; set; }
        public ObservableCollection<ActSignatory> AcknowledgementSigners { get; set; }
        public ObservableCollection<ActTextItem> ConclusionItems { get; set; }
        public ObservableCollection<ActTextItem> ProposalItems { get; set; }
        private string conclusionIntroduction;
        public string ConclusionIntroduction { get { return conclusionIntroduction; } set { if (conclusionIntroduction != value) { conclusionIntroduction = value; Notify("ConclusionIntroduction"); } } }
        private string proposalIntroduction;
        public string ProposalIntroduction { get { return proposalIntroduction; } set { if (proposalIntroduction != value) { proposalIntroduction = value; Notify("ProposalIntroduction"); } } }
        public string InspectionPlanning { get; set; }
        public string InspectionCoverage { get; set; }
        public bool InspectionKindMigrated { get; set; }
        public string InspectionKindText { get; set; }
        public ObservableCollection<ActSignatory> ResponsiblePeople { get; set; }
        public string LegacyResponsible { get; set; }
        public System.Collections.Generic.List<string> NumberedRowIds { get; set; }
        public ObservableCollection<ObjectHeading> ObjectHeadings { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copying the handler to a local first means a subscriber removed between the null check
        /// and the call cannot cause a null invocation.
        /// </summary>
        private void Notify(string property) { var h = PropertyChanged; if (h != null) h(this, new PropertyChangedEventArgs(property)); }
    }
}
