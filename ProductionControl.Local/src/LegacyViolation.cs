/*
 * Converts an act row into a Violation case belonging to the given revision. It links the case to
 * the template that LegacyTemplate builds from the same row, when that template exists. The row's
 * deadline and photo attachments are copied onto the case as well.
 */
using ProductionControl.Domain.Entities.MethodologicalMaterials.TypicalViolations;
using ProductionControl.Domain.Entities.Revisions.Cases;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ProductionControl.Local
{
    internal static class LegacyViolation
    {
        internal static Violation Build(ActRow row, Domain.Entities.Revisions.ConcreteRevision revision, int index)
        {
            var template = LegacyTemplate.Build(row, index);
            var violation = new Violation
            {
                Id = Guid.Parse(row.Id),
                Description = row.Description,
                Revision = revision,
                TypicalViolation = template,
                IsCritical = row.Critical,
                EliminationRecommendations = row.Recommendation,
                Photos = new List<Photo>(),
                DocumentsConfirmingCase = new List<ConfirmingDocument>()
            };
            // Three date layouts are accepted under the invariant culture. When none of them
            // matches, EliminationDeadline is left unset.
            if (DateTime.TryParseExact(row.Deadline, new[] { "dd.MM.yyyy", "d.M.yyyy", "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var deadline))
                violation.EliminationDeadline = deadline;
            if (row.Photos != null) foreach (var photo in row.Photos)
            {
                // A single null attachment aborts the whole row with InvalidDataException.
                if (photo == null) throw new InvalidDataException("Пустое вложение в строке акта.");
                if (!Guid.TryParse(photo.Id, out var photoId)) photoId = Guid.Empty;
                violation.Photos.Add(new Photo
                {
                    Id = photoId,
                    Type = Path.GetExtension(photo.RelativePath ?? "").TrimStart('.'),
                    Comment = photo.Caption
                });
            }
            // This back-link makes the template list the case that uses it.
            if (template != null) template.Cases.Add(violation);
            return violation;
        }
    }
}
