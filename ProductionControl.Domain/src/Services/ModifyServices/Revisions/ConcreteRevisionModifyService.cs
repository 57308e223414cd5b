/*
 * Runs the shared revision copy from RevisionModifyServiceBase, then copies
 * ResponsibleCommissioner, the one extra field this service updates.
 */
using System.Linq.Expressions;
using ProductionControl.Domain.Entities.Revisions;
using ProductionControl.Domain.Extensions;

namespace ProductionControl.Domain.Services.ModifyServices.Revisions
{
    public class ConcreteRevisionModifyService : RevisionModifyServiceBase<ConcreteRevision>
    {
        public override void Modify(ConcreteRevision entityTarget, ConcreteRevision entitySourse)
        {
            base.Modify(entityTarget, entitySourse);
            entityTarget.Modify(entitySourse, e => e.ResponsibleCommissioner);
        }
    }
}
