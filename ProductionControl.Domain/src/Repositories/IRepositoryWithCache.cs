/*
 * Adds to the generic repository a lookup by a separate cache key type, plus clearing that cache;
 * identities must be value types.
 */
namespace ProductionControl.Domain.Repositories
{
    public interface IRepositoryWithCache<TEntity, TIdentity, TKey> : IRepository<TEntity, TIdentity> where TEntity : class where TIdentity : struct
    {
        TEntity GetFromCache(TKey key);
        void ClearCache();
    }
}
