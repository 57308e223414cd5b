/*
 * Copies a confirming document's Name, UniqueHashCode and Extension from source to target without
 * trimming; it fits the IEntityModifyService<ConfirmingDocument> slot that CaseModifyService uses.
 */
using System.Linq.Expressions;
using ProductionControl.Domain.Entities.Revisions.Cases;
using ProductionControl.Domain.Extensions;

namespace ProductionControl.Domain.Services.ModifyServices
{
    public class ConfirmingDocumentModifyService : IEntityModifyService<ConfirmingDocument>
    {
        public void Modify(ConfirmingDocument entityTarget, ConfirmingDocument entitySourse)
        {
            entityTarget.Modify(entitySourse, e => e.Name);
            entityTarget.Modify(entitySourse, e => e.UniqueHashCode);
            entityTarget.Modify(entitySourse, e => e.Extension);
        }
    }
}
