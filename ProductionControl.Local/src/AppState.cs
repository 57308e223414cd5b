/*
 * Root of the application's stored data: acts, organizational units, preference flags and
 * versions, own templates, commission presets, per-year act number counters and acts marked for
 * deletion.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ProductionControl.Local
{
    public class AppState
    {
        public ObservableCollection<Act> Acts { get; set; }
        public ObservableCollection<OrgUnit> Units { get; set; }
        public int StructureVersion { get; set; }
        public int PreferencesVersion { get; set; }
        public bool SmartInput { get; set; }
        public bool EnterCreatesPoint { get; set; }
        public List<CatalogEntry> OwnTemplates { get; set; }
        public List<CommissionPreset> CommissionPresets { get; set; }
        /// <summary>
        /// ActNumbering.Remember replaces this list with a new one sorted by year, so references to
        /// it should not be kept across numbering calls.
        /// </summary>
        public List<ActNumberCounter> ActNumberCounters { get; set; }
        /// <summary>Помеченные на удаление акты.</summary>
        public List<Act> DeletedActs { get; set; }
    }
}
