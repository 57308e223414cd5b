/*
 * Creates a violation that is tied to an object type directly rather than to a typical violation.
 * The violation gets a new Guid, UTC timestamp and Violation status and is added to the revision's
 * Cases. This method assigns no Description, so a blank one makes
 * ConcreteRevisionGarbageCollectionService remove it.
 */
using System;
using ProductionControl.Domain.Entities.MethodologicalMaterials.RevisionObjectTypeCatalog;
using ProductionControl.Domain.Entities.Revisions;
using ProductionControl.Domain.Entities.Revisions.Cases;

namespace ProductionControl.Domain.Factories.ViolationFactories.AdditionalViolationFactories
{
	public class AdditionalViolationFactory : ViolationFactoryBase, IAdditionalViolationFactory
	{
		public AdditionalViolationFactory(IEntityFactory factory)
			: base(factory)
		{ }

		public Violation CreateAdditionalViolation(
			RevisionObjectType revisionObjectType, ConcreteRevision revision)
		{
			var violation = Factory.Create<Violation>(null);
			violation.Id = Guid.NewGuid();
			violation.Timestamp = DateTime.UtcNow;
			violation.Status = CaseStatus.Violation;
			violation.RevisionObjectType = revisionObjectType;
			violation.Revision = revision;
			revision.Cases.Add(violation);
			return violation;
		}
	}
}
