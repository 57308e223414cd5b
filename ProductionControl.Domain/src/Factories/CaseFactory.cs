/*
 * Builds a Case through the entity factory with a new Guid, the given status, a UTC timestamp, the
 * typical violation and the revision. It adds the case to no collection, so the caller does that,
 * as SetNoViolationsMark does.
 */
using System;
using ProductionControl.Domain.Entities.MethodologicalMaterials.TypicalViolations;
using ProductionControl.Domain.Entities.Revisions;
using ProductionControl.Domain.Entities.Revisions.Cases;

namespace ProductionControl.Domain.Factories
{
	public class CaseFactory : ICaseFactory
	{
		private readonly IEntityFactory _entityFactory;

		public CaseFactory(IEntityFactory entityFactory)
		{
			_entityFactory = entityFactory;
		}

		public Case Create(CaseStatus status, TypicalViolation typicalViolation, ConcreteRevision concreteRevision)
		{
			var @case = _entityFactory.Create<Case>(null);
			@case.Id = Guid.NewGuid();
			@case.Status = status;
			@case.Timestamp = DateTime.UtcNow;
			@case.TypicalViolation = typicalViolation;
			@case.Revision = concreteRevision;
			return @case;
		}
	}
}
