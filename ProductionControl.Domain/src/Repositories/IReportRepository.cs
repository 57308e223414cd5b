/*
 * Adds to the int-keyed report repository a query for the reports of the given revision Guids.
 */
using System;
using System.Linq;
using ProductionControl.Domain.Entities.Reports;

namespace ProductionControl.Domain.Repositories
{
    public interface IReportRepository : IRepository<Report, int>
    {
        IQueryable<Report> GetReports(Guid[] revisionIds);
    }
}
