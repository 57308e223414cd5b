/*
 * Declares creation of a Violation from a TypicalViolation from the methodological materials for a
 * given ConcreteRevision.
 */
using ProductionControl.Domain.Entities.MethodologicalMaterials.TypicalViolations;
using ProductionControl.Domain.Entities.Revisions;
using ProductionControl.Domain.Entities.Revisions.Cases;

namespace ProductionControl.Domain.Factories.ViolationFactories
{
    public interface IViolationFactory
    {
        Violation CreateViolation(TypicalViolation typicalViolation, ConcreteRevision revision);
    }
}
