/*
 * Leaf node of the revision object type catalog. It carries its typical violations and a link to a
 * violations-group node. When the catalog is flattened it contributes itself and then its
 * violations, and it counts as matching a filter when its own Id is in the given set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ProductionControl.Domain.Entities.MethodologicalMaterials.TypicalViolations;

namespace ProductionControl.Domain.Entities.MethodologicalMaterials.RevisionObjectTypeCatalog
{
    public class RevisionObjectType : RevisionObjectTypeCatalogNode
    {
        public virtual RevisionObjectTypeCatalogNode ViolationsGroup { get; set; }

        public virtual ICollection<TypicalViolation> TypicalViolations { get; set; }

        /// <summary>
        /// Yields this node first, then its TypicalViolations. Union drops repeated references, and
        /// TypicalViolations must be non-null.
        /// </summary>
        public override IEnumerable<EntityBase<int>> ToListThisAndAllChild()
        {
            return new Collection<EntityBase<int>> { this }.Union(TypicalViolations);
        }

        /// <summary>
        /// Checks only this node's own Id, since a leaf has no children to search.
        /// </summary>
        public override bool ContainsRevisionObjectTypes(HashSet<int> revisionObjectTypeIds)
        {
            return revisionObjectTypeIds.Contains(this.Id);
        }
    }
}
