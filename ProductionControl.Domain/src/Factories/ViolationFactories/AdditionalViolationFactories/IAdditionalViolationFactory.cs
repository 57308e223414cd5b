/*
 * Declares creation of an additional Violation from a RevisionObjectType and a ConcreteRevision,
 * whereas IViolationFactory starts from a TypicalViolation.
 */
using ProductionControl.Domain.Entities.MethodologicalMaterials.RevisionObjectTypeCatalog;
using ProductionControl.Domain.Entities.Revisions;
using ProductionControl.Domain.Entities.Revisions.Cases;

namespace ProductionControl.Domain.Factories.ViolationFactories.AdditionalViolationFactories
{
    public interface IAdditionalViolationFactory
    {
        Violation CreateAdditionalViolation(RevisionObjectType revisionObjectType, ConcreteRevision revision);
    }
}
