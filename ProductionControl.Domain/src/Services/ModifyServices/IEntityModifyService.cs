/*
 * Generic service contract that takes a target and a source entity of the same class type.
 */
namespace ProductionControl.Domain.Services.ModifyServices
{
    public interface IEntityModifyService<TEntity>
        where TEntity : class, new() {

        void Modify(TEntity entityTarget, TEntity entitySourse);
    }
}
