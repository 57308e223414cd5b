/*
 * Represents one signer of an act, with name, position, organization and a date kept as free text,
 * and raises change notifications only when a value actually changes.
 */
using System;
using System.ComponentModel;

namespace ProductionControl.Local
{
    public class ActSignatory : INotifyPropertyChanged
    {
        private string fullName;
        private string position;
        private string organization;
        private string date;

        public string Id { get; set; }

        public string FullName
        {
            get { return fullName; }
            set { if (fullName != value) { fullName = value; Notify("FullName"); } }
        }

        public string Position
        {
            get { return position; }
            set { if (position != value) { position = value; Notify("Position"); } }
        }

        public string Organization
        {
            get { return organization; }
            set { if (organization != value) { organization = value; Notify("Organization"); } }
        }

        public string Date
        {
            get { return date; }
            set { if (date != value) { date = value; Notify("Date"); } }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ActSignatory()
        {
            // Each new signatory gets a fresh GUID in hyphenated "D" form. Code that sets Id after
            // construction overwrites it.
            Id = System.Guid.NewGuid().ToString("D");
        }

        /// <summary>
        /// The handler is copied to a local before the null check, so an unsubscribe racing with
        /// the call cannot leave it null.
        /// </summary>
        private void Notify(string property)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(property));
        }
    }
}
