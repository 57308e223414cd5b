/*
 * Generic persistence contract: entities are queried as a composable IQueryable, fetched by
 * identity, saved or removed.
 */
using System.Linq;

namespace ProductionControl.Domain.Repositories
{
    public interface IRepository<TEntity, TIdentity> where TEntity : class
    {
        IQueryable<TEntity> GetAll();
        TEntity GetById(TIdentity id);

        void Save(TEntity entity);
        void Remove(TEntity entity);
    }
}
