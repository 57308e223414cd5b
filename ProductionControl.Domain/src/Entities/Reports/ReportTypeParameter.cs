/*
 * Definition of a report parameter per report type, owning the stored values of every report that
 * uses it.
 */
using System.Collections.Generic;
using System.Linq;

namespace ProductionControl.Domain.Entities.Reports
{
    public class ReportTypeParameter : EntityBase<int>
    {
        public ReportType Type { get; set; }

        public string Name { get; set; }

        public virtual ICollection<ReportValue> Values { get; set; }

        /// <summary>
        /// Returns the first value whose Report.Id matches. Values must be non-null, which SetValue
        /// ensures before calling.
        /// </summary>
        public ReportValue GetValueByReportId(int reportId)
        {
            return Values.FirstOrDefault(e => e.Report.Id == reportId);
        }
    }
}
