/*
 * Removes blank entries from a revision's collections and from their repositories. The base class
 * removes recommendations and conclusions whose Description is null, empty or whitespace. The
 * concrete-revision variant also removes Violation cases with a blank description, and the group
 * variant adds nothing beyond the base.
 */
using System;
using ProductionControl.Domain.Entities.Revisions;
using ProductionControl.Domain.Entities.Revisions.Cases;
using ProductionControl.Domain.Repositories;
using ProductionControl.Domain.Extensions;

namespace ProductionControl.Domain.Services.GarbageCollectionServices
{
    public abstract class RevisionGarbageCollectionService<TRevision> : IEntityGarbageCollectionService<TRevision>
        where TRevision : Revision, new()
    {
        private readonly IRepository<RevisionRecommendation, int> _revisionRecommendationRepository;
        private readonly IRepository<RevisionConclusion, int> _revisionConclusionRepository;

        protected RevisionGarbageCollectionService(
            IRepository<RevisionRecommendation, int> revisionRecommendationRepository, 
            IRepository<RevisionConclusion, int> revisionConclusionRepository)
        {
            _revisionRecommendationRepository = revisionRecommendationRepository;
            _revisionConclusionRepository = revisionConclusionRepository;
        }

        /// <summary>
        /// Each removal takes a snapshot of the matches first and removes each item from the
        /// collection and then the repository.
        /// </summary>
        public virtual void CollectFor(TRevision entity)
        {
            _revisionRecommendationRepository.RemoveAllWhere(
                collection: entity.Recommendations, 
                predicate: e => string.IsNullOrWhiteSpace(e.Description));
            _revisionConclusionRepository.RemoveAllWhere(
                collection: entity.Conclusions, 
                predicate: e => string.IsNullOrWhiteSpace(e.Description));
        }
    }

    public class ConcreteRevisionGarbageCollectionService : RevisionGarbageCollectionService<ConcreteRevision>
    {
        private readonly IRepository<Case, Guid> _caseRepository;

        public ConcreteRevisionGarbageCollectionService(
            IRepository<Case, Guid> caseRepository,
            IRepository<RevisionRecommendation, int> revisionRecommendationRepository,
            IRepository<RevisionConclusion, int> revisionConclusionRepository)
            : base(revisionRecommendationRepository, revisionConclusionRepository)
        {
            _caseRepository = caseRepository;
        }

        public override void CollectFor(ConcreteRevision entity)
        {
            base.CollectFor(entity);
            // Cases that are not Violation instances are kept whatever their description, so "no
            // violations" marks survive.
            _caseRepository.RemoveAllWhere(
                collection: entity.Cases,
                predicate: e => e is Violation && string.IsNullOrWhiteSpace(e.Description));
        }
    }

    public class RevisionGroupGarbageCollectionService : RevisionGarbageCollectionService<RevisionGroup>
    {
        public RevisionGroupGarbageCollectionService(
            IRepository<RevisionRecommendation, int> revisionRecommendationRepository,
            IRepository<RevisionConclusion, int> revisionConclusionRepository)
            : base(revisionRecommendationRepository, revisionConclusionRepository)
        { }
    }
}
