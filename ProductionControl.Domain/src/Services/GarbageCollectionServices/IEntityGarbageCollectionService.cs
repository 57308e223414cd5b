/*
 * Generic per-entity service contract with one void method; TEntity must be a class with a
 * parameterless constructor.
 */
namespace ProductionControl.Domain.Services.GarbageCollectionServices
{
    public interface IEntityGarbageCollectionService<TEntity>
        where TEntity : class, new() {
        void CollectFor(TEntity entity);
    }
}
