/*
 * Turns an act row into a TypicalViolation keyed by its catalog GUID. When the row names a norm,
 * it also creates a Document with a single DocumentItem. Those objects are cross-linked in both
 * directions with the violation.
 */
using ProductionControl.Domain.Entities.MethodologicalMaterials.Documents;
using ProductionControl.Domain.Entities.MethodologicalMaterials.TypicalViolations;
using System;
using System.Collections.Generic;

namespace ProductionControl.Local
{
    internal static class LegacyTemplate
    {
        internal static TypicalViolation Build(ActRow row, int index)
        {
            // The method returns null when CatalogId is not a GUID or is the empty GUID, so
            // callers must accept a null template.
            if (!Guid.TryParse(row.CatalogId, out var templateId) || templateId == Guid.Empty) return null;
            var violation = new TypicalViolation
            {
                Id = index,
                UniqueIdentity = templateId,
                Text = row.Description,
                IsCritical = row.Critical,
                DocumentItems = new List<DocumentItem>(),
                Cases = new List<Domain.Entities.Revisions.Cases.Case>(),
                Tags = new List<TypicalViolationTag>(),
                TypicalFormulations = new List<TypicalFormulation>()
            };
            // A norm made only of whitespace adds no document. In that case DocumentItems stays as
            // an empty list.
            if (!string.IsNullOrWhiteSpace(row.Norm))
            {
                var document = new Document { Id = index, FullName = row.Norm, Items = new List<DocumentItem>() };
                // The index passed in serves as the id for the violation, the document and the
                // item alike.
                var item = new DocumentItem { Id = index, Document = document, Number = "", TypicalViolations = new List<TypicalViolation> { violation } };
                document.Items.Add(item);
                violation.DocumentItems.Add(item);
            }
            return violation;
        }
    }
}
