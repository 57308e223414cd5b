/*
 * Builds a domain ConcreteRevision from a legacy Act. It creates a two-level organization tree, an
 * organization with a single division under it, and attaches the revision to the division.
 * Commissioner names become workers of that division. When there are two or more names, a
 * RevisionGroup is also created as the revision's parent.
 */
using ProductionControl.Domain.Entities.OrganizationStructures;
using ProductionControl.Domain.Entities.Revisions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProductionControl.Local
{
    internal static class LegacyRevision
    {
        internal static ConcreteRevision Build(Act act)
        {
            var organization = new OrganizationStructure
            {
                Id = 1,
                Name = act.Organization,
                ChildOrganizationStructures = new List<OrganizationStructure>(),
                Workers = new List<Worker>()
            };
            var division = new OrganizationStructure
            {
                Id = 2,
                Name = act.Division,
                ParentOrganizationStructure = organization,
                ChildOrganizationStructures = new List<OrganizationStructure>(),
                Workers = new List<Worker>()
            };
            organization.ChildOrganizationStructures.Add(division);
            // When act.Id is not a valid GUID, the id falls back to Guid.Empty, and the group
            // created below reuses this same id.
            var id = Guid.TryParse(act.Id, out var value) ? value : Guid.Empty;
            var revision = new ConcreteRevision
            {
                Id = id,
                Name = act.Title,
                OrganizationStructure = division,
                Cases = new List<Domain.Entities.Revisions.Cases.Case>()
            };
            // Commission groups take precedence over the flat Commissioners string. Null groups
            // are skipped and null Members count as empty. Groups are joined with newlines so each
            // group's names split apart.
            var list = act.Commissions == null
                ? act.Commissioners ?? ""
                : string.Join("\n", act.Commissions.Where(group => group != null).Select(group => group.Members ?? ""));
            // For example, "A; B\r\nC" splits into the three trimmed names A, B and C. Fragments
            // made only of spaces are dropped after trimming.
            var names = list.Split(new[] { ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(name => name.Trim()).Where(name => name.Length > 0).ToList();
            // Worker ids are 1-based positions in the name list, and each whole name is stored in
            // LastName.
            var workers = names.Select((name, i) => new Worker { Id = i + 1, LastName = name, OrganizationStructure = division }).ToList();
            foreach (var worker in workers) division.Workers.Add(worker);
            // The first name becomes the responsible commissioner. With only one name no group is
            // built and Parent stays unset.
            if (workers.Count > 0) revision.ResponsibleCommissioner = workers[0];
            if (workers.Count > 1)
            {
                // The first worker chairs the group and every later worker is a commissioner, so
                // three names give one chairman and two commissioners.
                var group = new Domain.Entities.Revisions.RevisionGroup
                {
                    Id = id,
                    Name = act.Title,
                    OrganizationStructure = division,
                    CommissionChairman = workers[0],
                    Commissioners = workers.Skip(1).ToList(),
                    Children = new List<Revision> { revision }
                };
                revision.Parent = group;
            }
            return revision;
        }
    }
}
