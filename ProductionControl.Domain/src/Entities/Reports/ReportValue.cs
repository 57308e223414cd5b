/*
 * One stored string value for a given report and parameter.
 */
namespace ProductionControl.Domain.Entities.Reports
{
    public class ReportValue : EntityBase<int>
    {
        public string Value { get; set; }

        public virtual Report Report { get; set; }

        public virtual ReportTypeParameter Parameter { get; set; }
    }
}
