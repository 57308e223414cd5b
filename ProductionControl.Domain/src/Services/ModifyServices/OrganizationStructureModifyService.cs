/*
 * Copies an organization structure's editable fields from source to target: the name with
 * whitespace trimmed, then type, manager and parent structure as direct assignments. No other
 * properties are copied.
 */
using ProductionControl.Domain.Entities.OrganizationStructures;
using ProductionControl.Domain.Extensions;

namespace ProductionControl.Domain.Services.ModifyServices
{
    public class OrganizationStructureModifyService : IEntityModifyService<OrganizationStructure>
    {
        public void Modify(OrganizationStructure entityTarget, OrganizationStructure entitySourse)
        {
            entityTarget.ModifyAndTrim(entitySourse, e => e.Name);
            entityTarget.Modify(entitySourse, e => e.Type);
            entityTarget.Modify(entitySourse, e => e.Manager);
            entityTarget.Modify(entitySourse, e => e.ParentOrganizationStructure);
        }
    }
}
