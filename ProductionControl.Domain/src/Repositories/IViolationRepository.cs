/*
 * Repository for violations with Guid identities, whose queries filter by organization structure,
 * revision object type, revision, typical violation and timestamp bounds. Most queries come in
 * pairs: one scoped to a current revision by its Guid, the other to earlier revisions of an
 * organization structure up to a maximum timestamp.
 */
using System;
using System.Linq;
using ProductionControl.Domain.Entities.Revisions.Cases;

namespace ProductionControl.Domain.Repositories
{
    public interface IViolationRepository : IRepository<Violation, Guid>
    {
        IQueryable<Violation> GetNotEliminatedViolations(int organizationStructureId, DateTime maxViolationTimestamp);
        IQueryable<Violation> GetViolationsFromPreviousRevisions(int organizationStructureId, DateTime maxViolationTimestamp, int typicalViolationId);
        /// <summary>
        /// Unlike the other queries, this one takes both lower and upper timestamp bounds, an array
        /// of revision object type ids and a flag.
        /// </summary>
        IQueryable<Violation> GetViolations(DateTime minViolationTimestamp, DateTime maxViolationTimestamp, int organizationStructureId, int[] revisionObjectTypeIds, bool isViolationWithoutViolationElimination);

        IQueryable<Violation> GetViolationsAreBasedOnTypicalViolationsFromCurrentRevision(Guid revisionId, int revisionObjectTypeId);
        IQueryable<Violation> GetViolationsAreBasedOnTypicalViolationsFromPreviousRevisions(int organizationStructureId, DateTime maxViolationTimestamp, int revisionObjectTypeId);

        IQueryable<Violation> GetAdditionalViolationsFromCurrentRevision(Guid revisionId, int revisionObjectTypeId);
        IQueryable<Violation> GetAdditionalViolationsFromPreviousRevisions(int organizationStructureId, DateTime maxViolationTimestamp, int revisionObjectTypeId);
    }
}
