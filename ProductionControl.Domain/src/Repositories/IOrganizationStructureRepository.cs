/*
 * Adds to the int-keyed repository queries for root structures, for structures filtered to or away
 * from given ids, and a check for attached revisions; the queries return IQueryable, so callers
 * can compose them further.
 */
using System.Linq;
using ProductionControl.Domain.Entities.OrganizationStructures;

namespace ProductionControl.Domain.Repositories
{
    public interface IOrganizationStructureRepository : IRepository<OrganizationStructure, int>
    {
        IQueryable<OrganizationStructure> GetRootOrganizationStructures();
        IQueryable<OrganizationStructure> GetAllExcept(params int[] organizationStructureIds);
        IQueryable<OrganizationStructure> GetOnly(params int[] organizationStructureIds);
        bool HasRevision(int organizationStructureId);
    }
}
