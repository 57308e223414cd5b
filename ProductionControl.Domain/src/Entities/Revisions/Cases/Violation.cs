/*
 * A case recording a violation: criticality, identification of the object, recommendations, an
 * optional deadline and an optional elimination case. A violation without a typical violation
 * counts as additional. The elimination lifecycle is tracked through a paired Case and the Status
 * field, which move together between Violation and ViolationEliminated. Cloning shallow-copies the
 * violation and then swaps its elimination case and attachment collections for the results of the
 * clone helpers.
 */
using System;
using ProductionControl.Domain.Entities.MethodologicalMaterials.RevisionObjectTypeCatalog;
using ProductionControl.Domain.Entities.Revisions.Cases;
using ProductionControl.Domain.Extensions;
using ProductionControl.Domain.Repositories;

namespace ProductionControl.Domain.Entities.Revisions.Cases
{
    public class Violation : Case, ICloneable
    {
        public bool IsCritical { get; set; }

        public string RevisionObjectIdentification { get; set; }

        public string EliminationRecommendations { get; set; }

        public DateTime? EliminationDeadline { get; set; }

        public virtual Case ViolationElimination { get; set; }

        public virtual RevisionObjectType RevisionObjectType { get; set; }

        public bool HasViolationElimination
        {
            get { return ViolationElimination != null; }
        }

        public bool IsAdditionalViolation
        {
            get { return TypicalViolation == null; }
        }

        public object Clone()
        {
            // After the base shallow clone, the elimination case and its Photos and
            // DocumentsConfirmingCase, plus this violation's own collections, are replaced by the
            // results of the Try helpers applied to the originals.
            return this.ShallowCloneEntityWithNewCollectionsCreation<Violation>(vClone =>
            {
                vClone.ViolationElimination = ViolationElimination
                    .TryShallowCloneEntityWithNewCollectionsCreation(veClone =>
                    {
                        veClone.Photos = ViolationElimination.Photos.TryCloneCollection();
                        veClone.DocumentsConfirmingCase = ViolationElimination.DocumentsConfirmingCase.TryCloneCollection();
                    });
                vClone.Photos = Photos.TryCloneCollection();
                vClone.DocumentsConfirmingCase = DocumentsConfirmingCase.TryCloneCollection();
            });
        }

        /// <summary>
        /// When an elimination already exists, only its timestamp is refreshed in UTC, and the
        /// revision argument and Status are left untouched. Otherwise both this violation and a new
        /// elimination case get status ViolationEliminated. The new case has a fresh Guid, shares
        /// the same typical violation, and is tied to the given revision, which may be null.
        /// </summary>
        public void SetNewViolationElimination(ConcreteRevision revisionInWhichViolationElimination = null)
        {
            if (HasViolationElimination)
            {
                ViolationElimination.Timestamp = DateTime.UtcNow;
            }
            else
            {
                Status = CaseStatus.ViolationEliminated;
                ViolationElimination = new Case
                {
                    Id = Guid.NewGuid(),
                    Timestamp = DateTime.UtcNow,
                    TypicalViolation = TypicalViolation,
                    Status = CaseStatus.ViolationEliminated,
                    Revision = revisionInWhichViolationElimination
                };
            }
        }

        /// <summary>
        /// Does nothing without an elimination. The case is passed to the repository before the
        /// reference is cleared because Remove needs it, and the status then returns to Violation.
        /// </summary>
        public void ResetViolationElimination(IRepository<Case, Guid> caseRepository)
        {
            if (!HasViolationElimination) return;

            caseRepository.Remove(ViolationElimination);
            ViolationElimination = null;
            Status = CaseStatus.Violation;
        }
    }
}
