/*
 * A text formulation attached to one typical violation.
 */
namespace ProductionControl.Domain.Entities.MethodologicalMaterials.TypicalViolations
{
    public class TypicalFormulation : EntityBase<int>
    {
        public string Text { get; set; }

        public virtual TypicalViolation TypicalViolation { get; set; }
    }
}
