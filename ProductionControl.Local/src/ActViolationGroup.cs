/*
 * Holds one group of repeated findings as built by ActStatistics.Build: its key, label, joined
 * directions, row count, row numbers in source order and distinct object names.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ProductionControl.Local
{
    public class ActViolationGroup
    {
        public string Key { get; set; }
        public string Label { get; set; }
        public string Direction { get; set; }
        public int Count { get; set; }
        public List<int> RowNumbers { get; set; }
        public List<string> ObjectNames { get; set; }
    }
}
