/*
 * Stores report parameters as strings keyed by parameter name and report type, and reads them back
 * as typed values. SetValue finds or creates the parameter definition and then finds or creates
 * the value row, linking it to both the parameter and this report. Getters search this report's
 * own Values and fall back to a default on a missing or unconvertible entry. Collections are
 * joined into one string with a separator and split again when read.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ProductionControl.Domain.Entities.Revisions;
using ProductionControl.Domain.Factories;
using ProductionControl.Domain.Repositories;

namespace ProductionControl.Domain.Entities.Reports
{
    public class Report : EntityBase<int>
    {
        /// <summary>
        /// Joins collection elements into a single stored string, so no element may contain it.
        /// </summary>
        private const string Separator = "<s/>";

        public ReportType Type { get; set; }

        public DateTime CreationDateTime { get; set; }

        public DateTime? LastUpdateDateTime { get; set; }

        public virtual ICollection<Revision> Revisions { get; set; }

        public virtual ICollection<ReportValue> Values { get; set; }

        public void SetValue<TValue>(string parameterName, TValue value,
            IRepository<ReportTypeParameter, int> parameterRepository, IEntityFactory entityFactory)
        {
            if (Values == null)
            {
                Values = new Collection<ReportValue>();
            }
            // The parameter is matched on both Name and this report's Type, so the same name under
            // another type gets its own definition. The report's Type must therefore be set before
            // calling.
            var param = parameterRepository.GetAll().FirstOrDefault(p => p.Name == parameterName && p.Type == Type) ??
                        entityFactory.Create<ReportTypeParameter>(e =>
                        {
                            e.Name = parameterName;
                            e.Type = Type;
                        });
            if (param.Values == null)
            {
                param.Values = new Collection<ReportValue>();
            }

            // Convert.ToString uses the current culture, so dates and decimals are stored in that
            // culture's format.
            var valueString = Convert.ToString(value);
            // Looks for an existing value of this report by Id on the parameter. A match is
            // overwritten in place rather than duplicated.
            var reportValue = param.GetValueByReportId(Id);
            if (reportValue != null)
            {
                reportValue.Value = valueString;
            }
            else
            {
                reportValue = entityFactory.Create<ReportValue>(v =>
                {
                    v.Parameter = param;
                    v.Value = valueString;
                    v.Report = this;
                });
                // The new value is added to both the parameter's and the report's collections so
                // either side can reach it.
                param.Values.Add(reportValue);
                Values.Add(reportValue);
            }
        }

        public void SetCollectionValue<TElement>(string parameterName, IEnumerable<TElement> collectionValue,
            IRepository<ReportTypeParameter, int> parameterRepository, IEntityFactory entityFactory)
        {
            // For example, ids 3 and 7 are stored as "3<s/>7".
            var value = string.Join(Separator, collectionValue.Select(e => Convert.ToString(e)));
            SetValue(parameterName, value, parameterRepository, entityFactory);
        }

        public TValue GetValueOrDefault<TValue>(string parameterName, TValue defaultValue = default(TValue))
        {
            if (Values == null)
            {
                return defaultValue;
            }

            // The Report.Id check against this Id means every stored value needs a non-null
            // Report.
            var reportValue = Values.FirstOrDefault(v => v.Parameter != null && (
                v.Parameter.Name == parameterName && v.Report.Id == Id));

            try
            {
                // A stored value that Convert.ChangeType cannot turn into TValue, such as "abc"
                // read as int, yields defaultValue rather than an exception.
                return reportValue == null ? defaultValue : (TValue) Convert.ChangeType(reportValue.Value, typeof (TValue));
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Returns null when there are no values, no matching entry, or text that DateTime.Parse
        /// rejects under the current culture.
        /// </summary>
        public DateTime? GetActCreationDateOrDefault(string parameterName)
        {
            if (Values == null)
            {
                return null;
            }

            var reportValue = Values.FirstOrDefault(v => v.Parameter != null && v.Parameter.Name == parameterName && v.Report.Id == Id);
            if (reportValue == null)
            {
                return null;
            }
            try
            {
                return DateTime.Parse(reportValue.Value);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public IEnumerable<TElement> GetCollectionValueOrEmpty<TElement>(string parameterName)
        {
            var value = GetValueOrDefault<string>(parameterName);
            // Empty segments are dropped, and whitespace-only text gives an empty sequence.
            // Elements are converted lazily, so a bad element throws only when the sequence is
            // enumerated.
            return !string.IsNullOrWhiteSpace(value)
                ? value.Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => (TElement)Convert.ChangeType(s, typeof(TElement)))
                : new TElement[] { };
        }
    }
}
