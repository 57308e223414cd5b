/*
 * Copies editable state from a source Case onto a target Case, updating the target instance in
 * place. Scalar fields go through the Modify and ModifyAndTrim extensions, while the Photos and
 * DocumentsConfirmingCase collections are synchronized by the collection Modify extension, which
 * receives a per-item modify service and repository for each child type. ViolationModifyService
 * calls this service for the shared Case part of a violation and again for its elimination.
 */
using System;
using System.Linq.Expressions;
using ProductionControl.Domain.Entities.Revisions.Cases;
using ProductionControl.Domain.Extensions;
using ProductionControl.Domain.Repositories;

namespace ProductionControl.Domain.Services.ModifyServices.Cases
{
    public class CaseModifyService : IEntityModifyService<Case>
    {
        private readonly IRepository<Photo, Guid> _photoRepository;
        private readonly IEntityModifyService<Photo> _photoModifyService;
        private readonly IRepository<ConfirmingDocument, Guid> _confirmingDocumentRepository;
        private readonly IEntityModifyService<ConfirmingDocument> _confirmingDocumentModifyService;

        public CaseModifyService(IEntityModifyService<Photo> photoModifyService,
                                 IRepository<Photo, Guid> photoRepository,
                                 IEntityModifyService<ConfirmingDocument> confirmingDocumentModifyService,
                                 IRepository<ConfirmingDocument, Guid> confirmingDocumentRepository)
        {
            _photoModifyService = photoModifyService;
            _photoRepository = photoRepository;
            _confirmingDocumentModifyService = confirmingDocumentModifyService;
            _confirmingDocumentRepository = confirmingDocumentRepository;
        }

        /// <summary>
        /// Description is trimmed on copy while Status and Timestamp are taken as is; the target's
        /// identity and any properties not listed here are left untouched.
        /// </summary>
        public void Modify(Case entityTarget, Case entitySourse)
        {
            entityTarget.ModifyAndTrim(entitySourse, e => e.Description);
            entityTarget.Modify(entitySourse, e => e.Status);
            entityTarget.Modify(entitySourse, e => e.Timestamp);

            // A target without a photo collection gets an empty one first, so the sync below
            // always receives a collection to fill.
            if (entityTarget.Photos == null)
                entityTarget.Photos = new System.Collections.ObjectModel.Collection<Photo>();
            
            // The extension gets the injected photo modify service for updating matched items and
            // the photo repository; how items are matched, added or removed is decided inside it.
            entityTarget.Photos.Modify(entitySourse.Photos,
                                       _photoModifyService,
                                       _photoRepository);

            // Same null guard and sync for confirming documents, with their own modify service and
            // repository.
            if (entityTarget.DocumentsConfirmingCase == null)
                entityTarget.DocumentsConfirmingCase = new System.Collections.ObjectModel.Collection<ConfirmingDocument>();
            
            entityTarget.DocumentsConfirmingCase.Modify(entitySourse.DocumentsConfirmingCase,
                                                        _confirmingDocumentModifyService,
                                                        _confirmingDocumentRepository);
        }
    }
}
