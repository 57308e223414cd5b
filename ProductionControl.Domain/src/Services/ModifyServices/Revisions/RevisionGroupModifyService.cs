/*
 * Extends the shared revision copy with the group's commission: the chairman reference is copied,
 * and Commissioners is synchronized with the source's workers by the int-keyed collection Modify
 * extension, with no per-worker modify service.
 */
using System.Linq.Expressions;
using ProductionControl.Domain.Entities.Revisions;
using ProductionControl.Domain.Extensions;

namespace ProductionControl.Domain.Services.ModifyServices.Revisions
{
    public class RevisionGroupModifyService : RevisionModifyServiceBase<RevisionGroup>
    {
        public override void Modify(RevisionGroup entityTarget, RevisionGroup entitySourse)
        {
            base.Modify(entityTarget, entitySourse);
            entityTarget.Modify(entitySourse, e => e.CommissionChairman);
            // A missing commissioner list becomes an empty collection, so the sync always has a
            // target collection.
            if (entityTarget.Commissioners == null)
                entityTarget.Commissioners = new System.Collections.ObjectModel.Collection<Entities.OrganizationStructures.Worker>();
            entityTarget.Commissioners.Modify<Entities.OrganizationStructures.Worker, int>(entitySourse.Commissioners);
        }
    }
}
