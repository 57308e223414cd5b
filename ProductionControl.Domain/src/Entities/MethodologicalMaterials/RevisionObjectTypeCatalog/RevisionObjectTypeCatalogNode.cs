/*
 * Abstract base for catalog nodes: sections that hold children and revision object types as
 * leaves. Each subclass supplies two recursive operations: flattening itself and its descendants
 * into one sequence, and testing whether any revision object type under it has an Id in a given
 * set. Parent links run upward to sections.
 */
using System.Collections.Generic;
using ProductionControl.Domain.Entities.MethodologicalMaterials.TypicalViolations;

namespace ProductionControl.Domain.Entities.MethodologicalMaterials.RevisionObjectTypeCatalog
{
    public abstract class RevisionObjectTypeCatalogNode : EntityBase<int>
    {
        public abstract IEnumerable<EntityBase<int>> ToListThisAndAllChild();

        public abstract bool ContainsRevisionObjectTypes(HashSet<int> revisionObjectTypeIds);

        public string Name { get; set; }

        public string Number { get; set; }

        public virtual RevisionObjectTypeCatalogSection Parent { get; set; }

        /// <summary>
        /// Follows Parent links upward until a node with no parent is reached. A node without a
        /// parent returns itself.
        /// </summary>
        public RevisionObjectTypeCatalogNode GetRootCatalogNode()
        {
            return Parent != null ? Parent.GetRootCatalogNode() : this;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
