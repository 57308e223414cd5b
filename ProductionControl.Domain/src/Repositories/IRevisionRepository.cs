/*
 * Repository for revisions with Guid identities, adding filtered queries returned as IQueryable so
 * callers can compose them further; one query yields revision groups and another concrete
 * revisions.
 */
using ProductionControl.Domain.Entities.Revisions;
using System;
using System.Linq;

namespace ProductionControl.Domain.Repositories
{
    public interface IRevisionRepository : IRepository<Entities.Revisions.Revision, Guid>
    {
        IQueryable<Entities.Revisions.Revision> GetRootRevisions();
        IQueryable<Entities.Revisions.Revision> GetOnlyCompletedRevisions(RevisionType revisionType);
        IQueryable<Entities.Revisions.Revision> GetRevisionWithReports();
        /// <summary>
        /// params lets callers list zero or more group ids to exclude, or pass an array.
        /// </summary>
        IQueryable<RevisionGroup> GetAllGroupsExcept(params Guid[] revisionGroupIds);
        IQueryable<ConcreteRevision> GetOnlyCompletedConcreteRevisionsWithCriticalViolations();
    }
}
