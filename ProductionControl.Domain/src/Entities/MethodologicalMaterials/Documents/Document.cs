/*
 * Holds a document by its code, short and full names and effective date, together with the
 * numbered items it contains.
 */
using System;
using System.Collections.Generic;

namespace ProductionControl.Domain.Entities.MethodologicalMaterials.Documents
{
    public class Document : EntityBase<int>
    {
        public string Code { get; set; }

        public string ShortName { get; set; }

        public string FullName { get; set; }

        public DateTime EffectiveDate { get; set; }

        /// <summary>
        /// The items whose RelativePath is built from this document's Code.
        /// </summary>
        public virtual ICollection<DocumentItem> Items { get; set; }
    }
}
