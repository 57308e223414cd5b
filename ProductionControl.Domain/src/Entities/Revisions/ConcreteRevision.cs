/*
 * A single revision with one responsible commissioner and a collection of cases, which are
 * violations and "no violations" marks. Completing it stamps the UTC time and then sets the
 * status, and the status change is passed up to the parent group. A no-violations mark is an
 * Ok-status case made by the case factory. It is linked into both this revision's Cases and the
 * typical violation's Cases, and resetting it removes it from both and from the repository.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ProductionControl.Domain.Entities.Revisions.Cases;
using ProductionControl.Domain.Entities.MethodologicalMaterials.RevisionObjectTypeCatalog;
using ProductionControl.Domain.Entities.MethodologicalMaterials.TypicalViolations;
using ProductionControl.Domain.Entities.OrganizationStructures;
using ProductionControl.Domain.Factories;
using ProductionControl.Domain.Repositories;
using ProductionControl.Domain.Extensions;

namespace ProductionControl.Domain.Entities.Revisions
{
	public class ConcreteRevision : Revision
	{
		public virtual Worker ResponsibleCommissioner { get; set; }

		/// <summary>
		/// Нарушения и отметки
		/// </summary>
		public virtual ICollection<Case> Cases { get; set; }

		public override object Clone()
		{
			return this.ShallowCloneEntityWithNewCollectionsCreation();
		}

		/// <summary>
		/// CompletedAt must be set before SetStatus, because SetStatus hands CompletedAt to the
		/// parent group.
		/// </summary>
		public void Complete()
		{
			CompletedAt = DateTime.UtcNow;
			SetStatus(RevisionStatus.Completed);
		}

		/// <summary>
		/// Takes the root catalog node of every revision object type and drops duplicates. It
		/// orders the roots by Number with NumberComparer and expands each into itself followed by
		/// all its descendants.
		/// </summary>
		public IEnumerable<EntityBase<int>> ToListVerivicationProgram()
		{
				return RevisionObjectTypes.Select(e => e.GetRootCatalogNode()).Distinct().OrderBy(e => e.Number, new NumberComparer()).SelectMany(e => e.ToListThisAndAllChild());
		}

		public override IEnumerable<Worker> GetCommissioners()
		{
			// Always yields exactly one element, which is null when no responsible commissioner is
			// set.
			return new Collection<Worker> { ResponsibleCommissioner };
		}

		public override IEnumerable<Violation> GetAllViolations()
		{
			if (Cases == null)
				return Enumerable.Empty<Violation>();
			return Cases.OfType<Violation>();
		}

		/// <summary>
		/// The new Ok case is added to both sides so the revision and the typical violation see the
		/// same mark.
		/// </summary>
		public void SetNoViolationsMark(TypicalViolation typicalViolation, ICaseFactory caseFactory)
		{
			var theCase = caseFactory.Create(CaseStatus.Ok, typicalViolation, this);
			Cases.Add(theCase);
			typicalViolation.Cases.Add(theCase);
		}

		public void ResetNoViolationsMark(TypicalViolation typicalViolation,
			IRepository<Case, Guid> caseRepository)
		{
			// Single throws if this revision has no Ok case for the typical violation, or more
			// than one.
			var theCase = typicalViolation.Cases.Single(e => e.Status == CaseStatus.Ok && e.Revision.Id == Id);

			typicalViolation.Cases.Remove(theCase);
			// This extension removes the case from this revision's Cases and then from the
			// repository.
			caseRepository.Remove(Cases, theCase);
		}

		public bool HasNoViolationsMark(TypicalViolation typicalViolation)
		{
			return typicalViolation.Cases != null && 
				typicalViolation.Cases.Any(e => e.Status == CaseStatus.Ok && e.Revision.Id == Id);
		}

		/// <summary>
		/// Returns early when the status is unchanged, so the parent is not recalculated. When the
		/// new status is not Completed, the parent receives a null date instead of CompletedAt.
		/// </summary>
		public void SetStatus(RevisionStatus status)
		{
			if (Status == status)
				return;
			Status = status;
			if (Parent != null)
				Parent.SetValidStatus(status != RevisionStatus.Completed ? null : CompletedAt);
		}
	}
}
