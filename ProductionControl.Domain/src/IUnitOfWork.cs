/*
 * Declares a disposable unit of work: commit, rollback, change detection, and marking an entity
 * unchanged.
 */
using System;

namespace ProductionControl.Domain
{
    public interface IUnitOfWork : IDisposable
    {
        void Commit();
        void Rollback();
        bool HasChanges();
        void SetEntityUnchangedState(object entity);
    }
}
