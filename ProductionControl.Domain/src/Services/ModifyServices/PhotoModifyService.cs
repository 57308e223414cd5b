/*
 * Updates an existing photo by copying only its Comment; all other properties of the target stay
 * as they were.
 */
using ProductionControl.Domain.Entities.Revisions.Cases;
using ProductionControl.Domain.Extensions;

namespace ProductionControl.Domain.Services.ModifyServices
{
    public class PhotoModifyService : IEntityModifyService<Photo>
    {
        public void Modify(Photo entityTarget, Photo entitySourse)
        {
            entityTarget.Modify(entitySourse, e => e.Comment);
        }
    }
}
