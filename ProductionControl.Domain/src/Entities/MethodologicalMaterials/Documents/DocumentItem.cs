/*
 * Represents one numbered item of a document, linked to typical violations. It also derives the
 * relative path of the item's page from the owning document's code and its own number.
 */
using System.Collections.Generic;
using System.IO;
using ProductionControl.Domain.Entities.MethodologicalMaterials.TypicalViolations;

namespace ProductionControl.Domain.Entities.MethodologicalMaterials.Documents
{
    public class DocumentItem : EntityBase<int>
    {
        public string Number { get; set; }

        public virtual Document Document { get; set; }

        public virtual ICollection<TypicalViolation> TypicalViolations { get; set; }

        /// <summary>
        /// Needs Document to be set. Path.Combine uses the platform separator, so Code "D1" and
        /// Number "3" give "D1\3\index.html" on Windows.
        /// </summary>
        public string RelativePath { get { return Path.Combine(Document.Code, Number, "index.html"); } }
    }
}
