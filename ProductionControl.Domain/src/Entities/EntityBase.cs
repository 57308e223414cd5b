/*
 * Gives every entity an identifier of a chosen type and a way to tell whether that identifier has
 * been assigned. Int-keyed and Guid-keyed entities elsewhere in this document both derive from it.
 */
namespace ProductionControl.Domain.Entities
{
    public abstract class EntityBase<TIdentity>
    {
        public TIdentity Id { get; set; }

        /// <summary>
        /// True while Id still equals the default for its type: 0 for int, Guid.Empty for Guid,
        /// null for a reference type. So an entity given a non-default Id by hand no longer counts
        /// as new.
        /// </summary>
        public bool IsNew
        {
            get { return Equals(Id, default(TIdentity)); }
        }
    }
}
