/*
 * Inner node of the catalog that holds child nodes. It flattens its subtree depth first, visiting
 * itself before its children, with the children sorted by their dotted Number through
 * NumberComparer. It matches an Id filter when any child matches, recursing down to the revision
 * object type leaves.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ProductionControl.Domain.Entities.MethodologicalMaterials.RevisionObjectTypeCatalog
{
    public class RevisionObjectTypeCatalogSection : RevisionObjectTypeCatalogNode
    {
        public virtual ICollection<RevisionObjectTypeCatalogNode> Children { get; set; }

        public override IEnumerable<EntityBase<int>> ToListThisAndAllChild()
        {
            // Pre-order walk. Children numbered "1.10" and "1.2" are visited as "1.2" then "1.10",
            // and each child's own subtree comes before the next child. Union also drops any
            // repeated reference.
            return new Collection<EntityBase<int>> { this }.Union(
                Children
                    .OrderBy(e => e.Number, new NumberComparer())
                    .SelectMany(e => e.ToListThisAndAllChild())
                );
        }

        /// <summary>
        /// A section with no children returns false. Children must be non-null.
        /// </summary>
        public override bool ContainsRevisionObjectTypes(HashSet<int> revisionObjectTypeIds)
        {
            return Children.Any(e => e.ContainsRevisionObjectTypes(revisionObjectTypeIds));
        }
    }
}
