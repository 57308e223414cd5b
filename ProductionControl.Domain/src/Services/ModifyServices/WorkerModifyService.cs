/*
 * Copies a worker's first, middle and last name and position with surrounding whitespace trimmed,
 * then the organization structure reference as is. Only these five properties change; identity and
 * all other fields keep the target's values.
 */
using ProductionControl.Domain.Entities.OrganizationStructures;
using ProductionControl.Domain.Extensions;

namespace ProductionControl.Domain.Services.ModifyServices
{
    public class WorkerModifyService : IEntityModifyService<Worker>
    {
        public void Modify(Worker entityTarget, Worker entitySourse)
        {
            entityTarget.ModifyAndTrim(entitySourse, e => e.FirstName);
            entityTarget.ModifyAndTrim(entitySourse, e => e.MiddleName);
            entityTarget.ModifyAndTrim(entitySourse, e => e.LastName);
            entityTarget.ModifyAndTrim(entitySourse, e => e.Position);
            entityTarget.Modify(entitySourse, e => e.OrganizationStructure);
        }
    }
}
