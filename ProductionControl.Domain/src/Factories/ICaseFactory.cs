/*
 * Declares creation of a Case from a CaseStatus, a TypicalViolation and the ConcreteRevision the
 * case is created for.
 */
using ProductionControl.Domain.Entities.MethodologicalMaterials.TypicalViolations;
using ProductionControl.Domain.Entities.Revisions;
using ProductionControl.Domain.Entities.Revisions.Cases;

namespace ProductionControl.Domain.Factories
{
    public interface ICaseFactory
    {
        Case Create(CaseStatus status, TypicalViolation typicalViolation, ConcreteRevision concreteRevision);
    }
}
