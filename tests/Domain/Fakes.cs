/*
 * Shared test plumbing: global usings for the domain namespaces and xUnit, an entity factory, an
 * in-memory repository that records removals, and Make helpers that build revisions, groups and
 * typical violations with their lists already created.
 */
global using System;
global using System.Collections.Generic;
global using System.Linq;
global using ProductionControl.Domain.Entities;
global using ProductionControl.Domain.Entities.MethodologicalMaterials.RevisionObjectTypeCatalog;
global using ProductionControl.Domain.Entities.MethodologicalMaterials.TypicalViolations;
global using ProductionControl.Domain.Entities.OrganizationStructures;
global using ProductionControl.Domain.Entities.Reports;
global using ProductionControl.Domain.Entities.Revisions;
global using ProductionControl.Domain.Entities.Revisions.Cases;
global using ProductionControl.Domain.Extensions;
global using ProductionControl.Domain.Factories;
global using ProductionControl.Domain.Repositories;
global using Xunit;

namespace ProductionControl.Tests.Domain;

// What a caller hands in: a factory that news up entities, an in-memory repository that records removals.
class EntityFactory : IEntityFactory
{
    /// <summary>
    /// Runs init after the parameterless constructor, so init sees a fresh instance.
    /// </summary>
    public T Create<T>(Action<T> init = null) where T : class, new()
    {
        var e = new T();
        init?.Invoke(e);
        return e;
    }
}

class Repo<T, TId> : IRepository<T, TId> where T : EntityBase<TId>
{
    public readonly List<T> Items = new List<T>();
    public readonly List<T> Removed = new List<T>();

    public IQueryable<T> GetAll() => Items.AsQueryable();
    /// <summary>
    /// Object Equals compares boxed IDs, so the lookup works for both Guid and int keys.
    /// </summary>
    public T GetById(TId id) => Items.FirstOrDefault(e => Equals(e.Id, id));
    /// <summary>
    /// Saving the same instance twice leaves one entry.
    /// </summary>
    public void Save(T e) { if (!Items.Contains(e)) Items.Add(e); }
    /// <summary>
    /// Removed records every call, even for an item that was never in Items.
    /// </summary>
    public void Remove(T e) { Items.Remove(e); Removed.Add(e); }
}

static class Make
{
    public static ConcreteRevision Rev(RevisionGroup parent = null)
    {
        // Cases and Conclusions start empty so tests can add to them; a given parent must already
        // have a Children list.
        var r = new ConcreteRevision { Id = Guid.NewGuid(), Parent = parent, Cases = new List<Case>(), Conclusions = new List<RevisionConclusion>() };
        parent?.Children.Add(r);
        return r;
    }

    public static RevisionGroup Group(RevisionGroup parent = null)
    {
        var g = new RevisionGroup { Parent = parent, Children = new List<Revision>() };
        parent?.Children.Add(g);
        return g;
    }

    /// <summary>
    /// Cases starts empty, so factory tests can check what joined it.
    /// </summary>
    public static TypicalViolation Typical() => new TypicalViolation { Text = "Нет ограждения", Cases = new List<Case>() };
}
