/*
 * Holds one finding row of an act and sends change notifications so bound views refresh when a
 * field is edited. Category, description, norm, recommendation, deadline, responsible and the
 * critical flag raise PropertyChanged on every assignment, even when the value is the same. Risk
 * level, object id, repeat group and catalog text raise it only when the value actually differs.
 * Id, CatalogId and Photos are plain auto-properties that raise nothing, so listeners do not see
 * Photos being replaced.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ProductionControl.Local
{
    public class ActRow : INotifyPropertyChanged
    {
        private string description;
        private string norm;
        private string category;
        private string recommendation;
        private string deadline;
        private string responsible;
        private bool critical;
        private string riskLevel;
        private string objectId;
        private string repeatGroup;
        private string catalogText;

        public string Id { get; set; }
        public string CatalogId { get; set; }

        public string Category
        {
            get { return category; }
            set { category = value; Notify("Category"); }
        }

        public string Description
        {
            get { return description; }
            set { description = value; Notify("Description"); }
        }

        public string Norm
        {
            get { return norm; }
            set { norm = value; Notify("Norm"); }
        }

        public string Recommendation
        {
            get { return recommendation; }
            set { recommendation = value; Notify("Recommendation"); }
        }

        public string Deadline
        {
            get { return deadline; }
            set { deadline = value; Notify("Deadline"); }
        }

        public string Responsible
        {
            get { return responsible; }
            set { responsible = value; Notify("Responsible"); }
        }

        public bool Critical
        {
            get { return critical; }
            set { critical = value; Notify("Critical"); }
        }

        /// <summary>
        /// Null until assigned. Changes inside the collection reach a listener only through the
        /// collection's own CollectionChanged, not through this row's PropertyChanged.
        /// </summary>
        public ObservableCollection<PhotoEntry> Photos { get; set; }

        /// <summary>Security risk level.</summary>
        public string RiskLevel
        {
            get { return riskLevel; }
            // C# string comparison here is by value, so assigning an equal string raises no
            // notification.
            set { if (riskLevel != value) { riskLevel = value; Notify("RiskLevel"); } }
        }

        /// <summary>Identifier of the selected object.</summary>
        public string ObjectId
        {
            get { return objectId; }
            set { if (objectId != value) { objectId = value; Notify("ObjectId"); } }
        }

        /// <summary>Signature of the repeat decision.</summary>
        public string RepeatGroup
        {
            get { return repeatGroup; }
            set { if (repeatGroup != value) { repeatGroup = value; Notify("RepeatGroup"); } }
        }

        public string CatalogText
        {
            get { return catalogText; }
            set { if (catalogText != value) { catalogText = value; Notify("CatalogText"); } }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the handler to a local, so a subscriber removed on another thread between the
        /// null check and the call cannot cause a NullReferenceException.
        /// </summary>
        private void Notify(string name)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(name));
        }
    }
}
