/*
 * Checks a loaded act's structure and throws InvalidDataException naming the act title at the
 * first problem. Each row must be non-null with a GUID id that is unique within the act. Each
 * photo needs a non-blank id, unique within its row ignoring case, and a path accepted by
 * Paths.Asset. A null photo list is replaced with an empty collection, so validation also changes
 * the act.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ProductionControl.Local {
    internal static class ActValidation {
        internal static void Validate(Act act) {
            if (act.Rows == null)
                throw new InvalidDataException("В акте отсутствует список пунктов: " + act.Title);
            HashSet<Guid> rowIds = new HashSet<Guid>();
            foreach (ActRow row in act.Rows) {
                Guid id;
                if (row == null || !Guid.TryParse(row.Id, out id) || !rowIds.Add(id))
                    throw new InvalidDataException("В акте обнаружен пустой или повторяющийся идентификатор пункта: " + act.Title);
                if (row.Photos == null) row.Photos = new System.Collections.ObjectModel.ObservableCollection<PhotoEntry>();
                HashSet<string> photoIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (PhotoEntry photo in row.Photos) {
                    if (photo == null || string.IsNullOrWhiteSpace(photo.Id) || !photoIds.Add(photo.Id))
                        throw new InvalidDataException("В пункте акта обнаружена пустая или повторяющаяся фотография: " + act.Title);
                    Paths.Asset(photo.RelativePath);
                }
            }
            // A missing commission list is accepted; only null entries inside a present list are
            // rejected.
            if (act.Commissions == null) return;
            foreach (Commission member in act.Commissions) {
                if (member == null)
                    throw new InvalidDataException("В составе проверки обнаружена пустая запись: " + act.Title);
            }
        }
    }
}
