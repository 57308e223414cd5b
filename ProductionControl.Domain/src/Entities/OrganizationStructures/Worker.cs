/*
 * Worker tied to an organization structure. It builds a display name and a position string that
 * adds the unit's name when the worker belongs to one, and it clones through the shared
 * shallow-clone extension.
 */
using System;
using ProductionControl.Domain.Extensions;

namespace ProductionControl.Domain.Entities.OrganizationStructures
{
    public class Worker : EntityBase<int>, ICloneable
    {
        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string LastName { get; set; }

        public string Position { get; set; }

        public virtual OrganizationStructure OrganizationStructure { get; set; }

        public string FullName
        {
            get
            {
                // Ordered as last, first, middle name. A null part formats as an empty string,
                // which leaves a double space.
                return string.Format("{0} {1} {2}", LastName, FirstName, MiddleName);
            }
        }

        public string FullPosition
        {
            get
            {
                // With no unit, this is just Position. Otherwise the unit name is appended after
                // one space.
                return OrganizationStructure == null ? Position : string.Format("{0} {1}", Position, OrganizationStructure.Name);
            }
        }

        public object Clone()
        {
            return this.ShallowCloneEntityWithNewCollectionsCreation<Worker>();
        }
    }
}
