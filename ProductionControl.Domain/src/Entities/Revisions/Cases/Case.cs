/*
 * Base record of an event within a revision: description, status, timestamp, photos, confirming
 * documents and an optional typical violation. Violation derives from it, and a violation's
 * elimination is stored as a plain Case.
 */
using System;
using System.Collections.Generic;

namespace ProductionControl.Domain.Entities.Revisions.Cases
{
    public class Case : EntityBase<Guid>
    {
        public string Description { get; set; }

        public CaseStatus Status { get; set; }

        public DateTime Timestamp { get; set; }

        public virtual ConcreteRevision Revision { get; set; }

        public virtual ICollection<Photo> Photos { get; set; }

        public virtual MethodologicalMaterials.TypicalViolations.TypicalViolation TypicalViolation { get; set; }

        public virtual ICollection<ConfirmingDocument> DocumentsConfirmingCase { get; set; }
    }
}
