/*
 * Updates a target Violation from a source in three steps: the shared Case fields and attachments
 * through the injected Case modify service, then the violation-specific fields, then the
 * ViolationElimination, which is created, cleared or copied to match the source.
 */
using System.Linq.Expressions;
using ProductionControl.Domain.Entities.Revisions.Cases;
using ProductionControl.Domain.Extensions;

namespace ProductionControl.Domain.Services.ModifyServices.Cases
{
    public class ViolationModifyService : IEntityModifyService<Violation>
    {
        private readonly IEntityModifyService<Case> _caseModifyService;

        public ViolationModifyService(IEntityModifyService<Case> caseModifyService)
        {
            _caseModifyService = caseModifyService;
        }

        public void Modify(Violation entityTarget, Violation entitySourse)
        {
            // Violation is passed where a Case is expected, so the base fields and attachment
            // collections are handled by the Case service.
            _caseModifyService.Modify(entityTarget, entitySourse);

             entityTarget.Modify(entitySourse, e => e.IsCritical);
             entityTarget.Modify(entitySourse, e => e.RevisionObjectIdentification);
             entityTarget.Modify(entitySourse, e => e.EliminationRecommendations);
             entityTarget.Modify(entitySourse, e => e.EliminationDeadline);

            // When only the source has an elimination, the target is given a new one first,
            // because the copy further down needs a non-null target elimination.
            if (entityTarget.ViolationElimination == null &&
                entitySourse.ViolationElimination != null)
            {
                entityTarget.SetNewViolationElimination(null);
            }
 
            // A source without an elimination clears the target's elimination and stops, so the
            // elimination copy below never gets a null source.
            if (entitySourse.ViolationElimination == null) 
            { 
                entityTarget.ViolationElimination = null; 
                return;
            }
            // The elimination is updated with the same Case service, then its Revision reference
            // is copied.
            _caseModifyService.Modify(entityTarget.ViolationElimination, entitySourse.ViolationElimination);
            entityTarget.ViolationElimination.Modify(entitySourse.ViolationElimination, e => e.Revision);
        }
    }
}
