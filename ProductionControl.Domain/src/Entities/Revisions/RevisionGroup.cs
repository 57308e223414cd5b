/*
 * A revision that aggregates child revisions and has a chairman and commissioners. Its violations
 * are the union of its children's violations. Its status is derived from its children and
 * recalculated up through every ancestor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProductionControl.Domain.Entities.OrganizationStructures;
using ProductionControl.Domain.Entities.Revisions.Cases;
using ProductionControl.Domain.Extensions;

namespace ProductionControl.Domain.Entities.Revisions
{
	public class RevisionGroup : Revision
	{
		public virtual Worker CommissionChairman { get; set; }
		public virtual ICollection<Revision> Children { get; set; }
		public virtual ICollection<Worker> Commissioners { get; set; }

		public override object Clone()
		{
			return this.ShallowCloneEntityWithNewCollectionsCreation();
		}

		public override IEnumerable<Worker> GetCommissioners()
		{
			return Commissioners;
		}

		public override IEnumerable<Violation> GetAllViolations()
		{
			return Children.SelectMany(e => e.GetAllViolations());
		}

		/// <summary>
		/// Returns the items of this group's chosen collection that appear in no direct child's
		/// collection of the same kind. For example, group {A, B} with a child holding {B} yields
		/// A. A null group collection yields an empty sequence, and the filter runs lazily when
		/// enumerated.
		/// </summary>
		public IEnumerable<TEntity> GetOnlyOwn<TEntity>(Func<Revision, ICollection<TEntity>> getTargetCollectionFunc)
		{
			var collection = getTargetCollectionFunc(this);
			return collection == null ?
				Enumerable.Empty<TEntity>() : 
				collection.Where(c => !Children.Any(e =>
				{
					var childCollection = getTargetCollectionFunc(e);
					return childCollection != null && childCollection.Contains(c);
				}));
		}

		/// <summary>
		/// All children Completed, including when there are no children, gives Completed. All
		/// Planned gives Planned. Any child InProgress or Completed gives InProgress. For example,
		/// children {Completed, Planned} give InProgress with CompletedAt cleared. The same date is
		/// passed on to the parent afterwards.
		/// </summary>
		public void SetValidStatus(DateTime? completedAt)
		{
			if(Children.All(e => e.Status == RevisionStatus.Completed))
			{
				// A group already completed keeps its date.
				if(Status != RevisionStatus.Completed)
					CompletedAt = completedAt;
				Status = RevisionStatus.Completed;
			}
			else if(Status != RevisionStatus.Planned && Children.All(e => e.Status == RevisionStatus.Planned))
			{
				Status = RevisionStatus.Planned;
				CompletedAt = null;
			}
			else if(Status != RevisionStatus.InProgress && Children.Any(e => 
				e.Status == RevisionStatus.InProgress ||
				e.Status == RevisionStatus.Completed))
			{
				Status = RevisionStatus.InProgress;
				CompletedAt = null;
			}
			if(Parent != null)
				Parent.SetValidStatus(completedAt);
		}
	}
}
