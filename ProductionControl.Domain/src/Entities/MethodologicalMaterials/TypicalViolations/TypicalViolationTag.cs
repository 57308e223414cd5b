/*
 * A named tag that groups typical violations.
 */
using System.Collections.Generic;

namespace ProductionControl.Domain.Entities.MethodologicalMaterials.TypicalViolations
{
    public class TypicalViolationTag : EntityBase<int>
    {
        public string Name { get; set; }

        public virtual ICollection<TypicalViolation> TypicalViolations { get; set; }
    }
}
