/*
 * Holds the update shared by every revision kind; subclasses override Modify, call the base first
 * and then add their own fields. The constraint limits TEntity to Revision subclasses with a
 * parameterless constructor.
 */
using System.Linq.Expressions;
using ProductionControl.Domain.Entities.Revisions;
using ProductionControl.Domain.Extensions;

namespace ProductionControl.Domain.Services.ModifyServices.Revisions
{
    public abstract class RevisionModifyServiceBase<TEntity> : IEntityModifyService<TEntity> where TEntity : Revision, new()
    {
        /// <summary>
        /// Scalar and reference fields are copied first, with only Name trimmed; the revision
        /// object types are then synchronized by int key rather than replaced, with no item-level
        /// modify service.
        /// </summary>
        public virtual void Modify(TEntity entityTarget, TEntity entitySourse)
        {
            entityTarget.ModifyAndTrim(entitySourse, e => e.Name);
            entityTarget.Modify(entitySourse, e => e.Type);
            entityTarget.Modify(entitySourse, e => e.Status);
            entityTarget.Modify(entitySourse, e => e.BeginDate);
            entityTarget.Modify(entitySourse, e => e.EndDate);
            entityTarget.Modify(entitySourse, e => e.CompletedAt);
            entityTarget.Modify(entitySourse, e => e.Parent);
            entityTarget.Modify(entitySourse, e => e.OrganizationStructure);
            // A null object-type list on the target is replaced with an empty collection before
            // syncing.
            if (entityTarget.RevisionObjectTypes == null)
                entityTarget.RevisionObjectTypes = new System.Collections.ObjectModel.Collection<Entities.MethodologicalMaterials.RevisionObjectTypeCatalog.RevisionObjectType>();
            entityTarget.RevisionObjectTypes.Modify<Entities.MethodologicalMaterials.RevisionObjectTypeCatalog.RevisionObjectType, int>(entitySourse.RevisionObjectTypes);
        }
    }
}
