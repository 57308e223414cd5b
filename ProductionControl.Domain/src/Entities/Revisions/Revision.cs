/*
 * Abstract base for revisions that form a tree through RevisionGroup parents. It holds dates,
 * type, status, organization unit, catalog object types, conclusions, recommendations and reports.
 * Its helpers propagate additions and removals up the parent chain and find the root. Subclasses
 * supply cloning, the commissioners and the full list of violations.
 */
using System;
using System.Collections.Generic;
using ProductionControl.Domain.Entities.MethodologicalMaterials.RevisionObjectTypeCatalog;
using ProductionControl.Domain.Entities.OrganizationStructures;
using ProductionControl.Domain.Entities.Reports;
using ProductionControl.Domain.Entities.Revisions.Cases;
using ProductionControl.Domain.Extensions;

namespace ProductionControl.Domain.Entities.Revisions
{
    public abstract class Revision : EntityBase<Guid>, ICloneable
    {
        protected Revision()
        {
            // Both dates start at the same UTC instant, so a new revision has a zero-length period
            // until they are changed.
            BeginDate = EndDate = DateTime.UtcNow;
        }

        public string Name { get; set; }

        public DateTime BeginDate { get; set; }

        public DateTime EndDate { get; set; }

        public RevisionType Type { get; set; }

        public RevisionStatus Status { get; set; }

        public DateTime? CompletedAt { get; set; }

        public virtual RevisionGroup Parent { get; set; }

        public virtual OrganizationStructure OrganizationStructure { get; set; }

        public virtual ICollection<RevisionObjectType> RevisionObjectTypes { get; set; }

        public virtual ICollection<RevisionConclusion> Conclusions { get; set; }

        public virtual ICollection<RevisionRecommendation> Recommendations { get; set; }

        public virtual ICollection<Report> Reports { get; set; }

        public abstract object Clone();

        /// <summary>
        /// The selector is applied at this level and then at each ancestor in turn. A revision
        /// under two nested groups adds the entity to three collections, one per level, and each
        /// selected collection must be non-null.
        /// </summary>
        public void AddToItselfAndForAllAncestors<TEntity>(TEntity entity,
            Func<Revision, ICollection<TEntity>> getTargetCollectionFunc)
        {
            getTargetCollectionFunc(this).Add(entity);
            if (Parent != null)
            {
                Parent.AddToItselfAndForAllAncestors(entity, getTargetCollectionFunc);
            }
        }

        /// <summary>
        /// Mirrors the add walk, removing the entity from the selected collection at this level and
        /// every ancestor.
        /// </summary>
        public void RemoveFromItselfAndFromAllAncestors<TEntity>(TEntity entity,
            Func<Revision, ICollection<TEntity>> getTargetCollectionFunc)
        {
            getTargetCollectionFunc(this).Remove(entity);
            if (Parent != null)
            {
                Parent.RemoveFromItselfAndFromAllAncestors(entity, getTargetCollectionFunc);
            }
        }

        /// <summary>
        /// Follows Parent upward and returns the topmost revision, or this one when it has no
        /// parent.
        /// </summary>
        public Revision GetRootRevision()
        {
            return Parent != null ? Parent.GetRootRevision() : this;
        }

        public abstract IEnumerable<Worker> GetCommissioners();

        public abstract IEnumerable<Violation> GetAllViolations();
    }
}
