/*
 * Repository for workers with int identities; its queries return IQueryable, several ordered by
 * names or scoped to an organization structure id, and one yields a bool for a worker id.
 */
using ProductionControl.Domain.Entities.OrganizationStructures;
using System.Linq;

namespace ProductionControl.Domain.Repositories
{
    public interface IWorkerRepository : IRepository<Worker, int>
    {
        IQueryable<Worker> GetAllOrderedByAllNames();

        IQueryable<Worker> GetAllByOrganizationStructureAndOrderedByAllNames(int organizationStructureId);
        IQueryable<Worker> GetAllByOrganizationStructureOrNull(int organizationStructureId);
        IQueryable<Worker> GetAllByOrganizationStructureAndAllAncestorsOrNull(int organizationStructureId);

        IQueryable<Worker> GetOnlyWithOrganizationStructureAndOrderedByAllNames();
        bool IsCommissioner(int workerId);

    }
}
