/*
 * Node of the organization tree, with a type, a parent, children, a manager and workers. It
 * collects Ids down the subtree and up the ancestor chain, checks that branch and sector nodes
 * have a parent, and tests whether an Id lies in its subtree. Cloning goes through a shared
 * shallow-clone extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProductionControl.Domain.Extensions;

namespace ProductionControl.Domain.Entities.OrganizationStructures
{
    public class OrganizationStructure : EntityBase<int>, ICloneable
    {
        public string Name { get; set; }

        public OrganizationStructureType Type { get; set; }

        public virtual OrganizationStructure ParentOrganizationStructure { get; set; }

        public virtual ICollection<OrganizationStructure> ChildOrganizationStructures { get; set; }

        public virtual Worker Manager { get; set; }

        public virtual ICollection<Worker> Workers { get; set; }

        public object Clone()
        {
            return this.ShallowCloneEntityWithNewCollectionsCreation<OrganizationStructure>();
        }

        /// <summary>
        /// Only Branch and Sector types require a parent. Every other type passes even without one.
        /// </summary>
        public bool IsValidParentOrganizationStructure()
        {
            return (Type != OrganizationStructureType.Branch && Type != OrganizationStructureType.Sector) ||
                       ParentOrganizationStructure != null;
        }

        /// <summary>
        /// Recurses through all descendants, places the node's own Id after theirs, and removes
        /// duplicates. A node with no children returns just its own Id, and
        /// ChildOrganizationStructures must be non-null at every level.
        /// </summary>
        public int[] GetIdAndAllChildOrganizationStructureIds()
        {
            return ChildOrganizationStructures.SelectMany(e => e.GetIdAndAllChildOrganizationStructureIds()).Union(new [] {Id}).ToArray();
        }

        /// <summary>
        /// Returns Ids ordered from the root down to this node. For a chain with Ids 1, 5 and 9, it
        /// returns [1, 5, 9].
        /// </summary>
        public int[] GetIdAndAllAncestorsIds()
        {
            if (ParentOrganizationStructure == null)
            {
                return new[] {Id};
            }
            return ParentOrganizationStructure.GetIdAndAllAncestorsIds().Union(new[] { Id }).ToArray();
        }

        /// <summary>
        /// Also returns true when organizationStructureId is this node's own Id, because that Id is
        /// part of the searched list.
        /// </summary>
        public bool HasChildren(int organizationStructureId)
        {
            return GetIdAndAllChildOrganizationStructureIds().Contains(organizationStructureId);
        }
    }
}
