/*
 * Creates a violation from a typical violation, copying its object type, text as description and
 * criticality. It registers the violation in both the revision's Cases and the typical violation's
 * Cases, like SetNoViolationsMark does for Ok marks.
 */
using System;
using ProductionControl.Domain.Entities.MethodologicalMaterials.TypicalViolations;
using ProductionControl.Domain.Entities.Revisions;
using ProductionControl.Domain.Entities.Revisions.Cases;

namespace ProductionControl.Domain.Factories.ViolationFactories
{
	public class ViolationFactory : ViolationFactoryBase, IViolationFactory
	{
		public ViolationFactory(IEntityFactory factory) : base(factory)
		{ }

		public Violation CreateViolation(TypicalViolation typicalViolation, ConcreteRevision revision)
		{
			var violation = Factory.Create<Violation>(null);
			violation.Id = Guid.NewGuid();
			violation.RevisionObjectType = typicalViolation.RevisionObjectType;
			violation.TypicalViolation = typicalViolation;
			violation.Status = CaseStatus.Violation;
			violation.Revision = revision;
			violation.Description = typicalViolation.Text;
			violation.Timestamp = DateTime.UtcNow;
			violation.IsCritical = typicalViolation.IsCritical;
			revision.Cases.Add(violation);
			violation.TypicalViolation.Cases.Add(violation);
			return violation;
		}
	}
}
