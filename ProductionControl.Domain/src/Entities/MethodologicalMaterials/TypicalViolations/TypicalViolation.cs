/*
 * Catalog entry describing a standard violation: its text, whether it is critical, and links to
 * its revision object type, formulations, document items, tags and the cases recorded against it.
 * It can pick out the violations recorded in one revision, and it renders its text with a fixed
 * prefix when it is critical.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProductionControl.Domain.Entities.MethodologicalMaterials.Documents;
using ProductionControl.Domain.Entities.MethodologicalMaterials.RevisionObjectTypeCatalog;
using ProductionControl.Domain.Entities.Revisions.Cases;

namespace ProductionControl.Domain.Entities.MethodologicalMaterials.TypicalViolations
{
    public class TypicalViolation : EntityBase<int>
    {
        public string Text { get; set; }

        public bool IsCritical { get; set; }

        /// <summary>
        /// A Guid identity kept apart from the int Id.
        /// </summary>
        public Guid UniqueIdentity { get; set; }

        public virtual RevisionObjectType RevisionObjectType { get; set; }

        public virtual ICollection<TypicalFormulation> TypicalFormulations { get; set; }

        public virtual ICollection<DocumentItem> DocumentItems { get; set; }

        public virtual ICollection<TypicalViolationTag> Tags { get; set; }

        public virtual ICollection<Case> Cases { get; set; }

        /// <summary>
        /// Keeps only cases that are Violation instances and whose Revision.Id equals revisionId.
        /// Each such case must have a non-null Revision, and Cases must be non-null.
        /// </summary>
        public IEnumerable<Violation> GetAllViolations(Guid revisionId)
        {
            return Cases.OfType<Violation>().Where(e => e.Revision.Id == revisionId);
        }

        public override string ToString()
        {
            // Critical violations get a fixed Russian notice placed in front of the text, while
            // others return Text unchanged.
            return IsCritical ? string.Format("Требуется приостановка работы: {0}", Text) : Text;
        }
    }
}
