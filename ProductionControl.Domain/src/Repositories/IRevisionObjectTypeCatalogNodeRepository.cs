/*
 * Repository for catalog nodes with int identities, adding one query for root catalog nodes,
 * returned as an IQueryable that callers can refine further.
 */
using System.Linq;
using ProductionControl.Domain.Entities.MethodologicalMaterials.RevisionObjectTypeCatalog;

namespace ProductionControl.Domain.Repositories
{
    public interface IRevisionObjectTypeCatalogNodeRepository : IRepository<RevisionObjectTypeCatalogNode, int>
    {
        IQueryable<RevisionObjectTypeCatalogNode> GetRootCatalogNodes();
    }
}
