/*
 * Declares generic creation of parameterless classes, with an optional initialization callback
 * defaulting to null.
 */
using System;

namespace ProductionControl.Domain.Factories
{
    public interface IEntityFactory
    {
        TEntity Create<TEntity>(Action<TEntity> initializeEntityAction = null)
            where TEntity : class, new();
    }
}
