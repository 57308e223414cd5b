/*
 * Tests the edit cycle for domain entities. Clone produces a copy that can be changed, the modify
 * services copy the edited copy's fields back onto the stored entity, and the list Modify
 * extension reconciles child collections by Id. Removals found during reconciliation are reported
 * to a repository. The shared _photos repository records every removal, so tests can check which
 * items were dropped.
 */
using ProductionControl.Domain.Services.ModifyServices;
using ProductionControl.Domain.Services.ModifyServices.Cases;
using ProductionControl.Domain.Services.ModifyServices.Revisions;

namespace ProductionControl.Tests.Domain;

// Job 5: cloning for editing and applying the edit onto the stored entity.
public class CloneAndModifyTests
{
    /// <summary>
    /// Shared by Service and the collection tests; its Removed list accumulates across calls within
    /// one test.
    /// </summary>
    readonly Repo<Photo, Guid> _photos = new Repo<Photo, Guid>();

    /// <summary>
    /// A violation service built on a case service that handles photos through _photos and
    /// confirming documents through a separate repository.
    /// </summary>
    ViolationModifyService Service() => new ViolationModifyService(new CaseModifyService(
        new PhotoModifyService(), _photos, new ConfirmingDocumentModifyService(), new Repo<ConfirmingDocument, Guid>()));

    /// <summary>
    /// Gives each photo a distinct Id, so the collection Modify treats it as an existing item.
    /// </summary>
    static Photo NewPhoto(string comment = null) => new Photo { Id = Guid.NewGuid(), Comment = comment };

    [Fact]
    public void EditedCloneIsAppliedOntoTheStoredViolation()
    {
        var stored = new Violation { Id = Guid.NewGuid(), Description = "a" };
        var edited = (Violation)stored.Clone();
        // The spaces show that Modify trims the description.
        edited.Description = " b ";
        edited.IsCritical = true;
        edited.Photos = new[] { NewPhoto() };
        // The clone is separate: editing it leaves the stored violation unchanged.
        Assert.Equal("a", stored.Description);

        Service().Modify(stored, edited);

        Assert.Equal(("b", true), (stored.Description, stored.IsCritical));
        // Equal compares items, so this checks that the stored list now holds the edited photo.
        Assert.Equal(edited.Photos, stored.Photos);
    }

    [Fact]
    public void CloneKeepsIdsAndGivesNewListsAndEliminationCopies()
    {
        var rev = Make.Rev();
        rev.Cases.Add(new Case());
        var clone = (ConcreteRevision)rev.Clone();
        Assert.Equal(rev.Id, clone.Id);
        // The Cases list is new but its items are shared, whereas a violation's photos and
        // elimination are copied.
        Assert.NotSame(rev.Cases, clone.Cases);
        Assert.Same(rev.Cases.Single(), clone.Cases.Single());

        var v = new Violation { Photos = new List<Photo> { NewPhoto() } };
        v.SetNewViolationElimination();
        var vClone = (Violation)v.Clone();
        Assert.NotSame(v.ViolationElimination, vClone.ViolationElimination);
        Assert.NotSame(v.Photos.Single(), vClone.Photos.Single());
        // A violation without an elimination clones to one without.
        Assert.Null(((Violation)new Violation().Clone()).ViolationElimination);
    }

    [Fact]
    public void CollectionModifyAddsUpdatesAndRemovesThroughTheRepository()
    {
        var kept = NewPhoto("old");
        var dropped = NewPhoto();
        var added = NewPhoto();
        var target = new List<Photo> { kept, dropped };

        // Source items are matched to target items by Id: kept is updated in place, dropped is
        // removed and passed to the repository, and added is appended.
        target.Modify(new List<Photo> { new Photo { Id = kept.Id, Comment = "new" }, added }, new PhotoModifyService(), _photos);

        Assert.Equal(new[] { kept, added }, target);
        Assert.Equal("new", kept.Comment);
        Assert.Equal(new[] { dropped }, _photos.Removed);

        // New photos have no Id yet: each is added once, and a repeat keeps them.
        var source = new List<Photo> { kept, added, new Photo(), new Photo() };
        // The two new photos share the default Id; they are still added one for one, and running
        // the same source twice changes nothing.
        target.Modify(source, new PhotoModifyService(), _photos);
        target.Modify(source, new PhotoModifyService(), _photos);
        Assert.Equal(source, target);
        var fresh = new Photo();
        // Items absent from the new source, including the two new photos, are dropped, and fresh
        // is appended after kept.
        target.Modify(new List<Photo> { kept, fresh }, new PhotoModifyService(), _photos);
        Assert.Equal(new[] { kept, fresh }, target);
    }

    [Fact]
    public void CollectionModifyWithoutServiceOrSourceTouchesNoItemOrRepository()
    {
        var kept = NewPhoto("old");
        var target = new List<Photo> { kept, NewPhoto() };
        // Without a service, matched items are left untouched ("old" survives), but unmatched ones
        // are still dropped.
        target.Modify<Photo, Guid>(new List<Photo> { new Photo { Id = kept.Id, Comment = "new" } });
        Assert.Equal(new[] { kept }, target);
        Assert.Equal("old", kept.Comment);

        // A null source empties the target without any removal reaching the repository.
        target.Modify(null, null, _photos);
        Assert.Empty(target);
        Assert.Empty(_photos.Removed);
    }

    [Fact]
    public void SmallServicesCopyTheirOwnFields()
    {
        var photo = new Photo { Type = "jpg" };
        new PhotoModifyService().Modify(photo, new Photo { Comment = "c", Type = "png" });
        // Only the comment is copied; the photo keeps its type.
        Assert.Equal(("c", "jpg"), (photo.Comment, photo.Type));

        var doc = new ConfirmingDocument();
        new ConfirmingDocumentModifyService().Modify(doc, new ConfirmingDocument { Name = "n", Extension = "pdf", UniqueHashCode = 7 });
        Assert.Equal(("n", "pdf", 7), (doc.Name, doc.Extension, doc.UniqueHashCode));
        // This Modify overload copies only the properties the selectors name.
        doc.Modify<ConfirmingDocument, object>(new ConfirmingDocument { UniqueHashCode = 8 }, e => e.UniqueHashCode);
        Assert.Equal(8, doc.UniqueHashCode);

        var unit = new OrganizationStructure();
        var worker = new Worker();
        var edited = new Worker { FirstName = " I ", MiddleName = "P", LastName = "S", Position = "E", OrganizationStructure = unit };
        new WorkerModifyService().Modify(worker, edited);
        // FullName is built as last, first, middle from the trimmed names, and the trim is also
        // written back to the edited worker.
        Assert.Equal(("S I P", "E", unit), (worker.FullName, worker.Position, worker.OrganizationStructure));
        Assert.Equal("I", edited.FirstName);

        var target = new OrganizationStructure { Workers = new List<Worker>() };
        new OrganizationStructureModifyService().Modify(target, new OrganizationStructure
            { Name = " U ", Type = OrganizationStructureType.Sector, Manager = worker, ParentOrganizationStructure = unit, Workers = new[] { worker } });
        Assert.Equal(("U", OrganizationStructureType.Sector, worker, unit), (target.Name, target.Type, target.Manager, target.ParentOrganizationStructure));
        // Workers is not copied, so the target's list stays empty.
        Assert.Empty(target.Workers);
    }

    [Fact]
    public void EliminationFollowsTheSource()
    {
        var rev = Make.Rev();
        var source = new Violation();
        source.SetNewViolationElimination(rev);
        source.ViolationElimination.Description = "fixed";

        var target = new Violation();
        // A source elimination creates a new one on the target with the same description and
        // revision, and sets the status to eliminated.
        Service().Modify(target, source);
        var created = target.ViolationElimination;
        Assert.NotSame(source.ViolationElimination, created);
        Assert.Equal(("fixed", rev), (created.Description, created.Revision));
        Assert.Equal(CaseStatus.ViolationEliminated, target.Status);

        source.ViolationElimination.Description = "again";
        source.ViolationElimination.Revision = rev = Make.Rev();
        Service().Modify(target, source);
        // A second Modify updates the existing elimination rather than replacing it.
        Assert.Same(created, target.ViolationElimination);
        Assert.Equal(("again", rev), (created.Description, created.Revision));

        // A source with no elimination clears the target's and passes the source status on.
        Service().Modify(target, new Violation { Status = CaseStatus.Violation });
        Assert.Null(target.ViolationElimination);
        Assert.Equal(CaseStatus.Violation, target.Status);
    }

    [Fact]
    public void RevisionServicesCopyFieldsAndMergeLinksButNotCases()
    {
        var rot = new RevisionObjectType { Id = 3 };
        var worker = new Worker { Id = 1 };
        var group = Make.Group();
        var target = Make.Rev();
        new ConcreteRevisionModifyService().Modify(target, new ConcreteRevision
        {
            Name = " R ", Status = RevisionStatus.InProgress, Parent = group, ResponsibleCommissioner = worker,
            RevisionObjectTypes = new[] { rot }, Cases = new[] { new Case() }
        });
        Assert.Equal(("R", RevisionStatus.InProgress, group, worker), (target.Name, target.Status, target.Parent, target.ResponsibleCommissioner));
        Assert.Equal(new[] { rot }, target.RevisionObjectTypes);
        // The revision service does not copy Cases.
        Assert.Empty(target.Cases);

        var stays = new Worker { Id = 2 };
        group.Commissioners = new List<Worker> { stays, new Worker { Id = 3 } };
        new RevisionGroupModifyService().Modify(group, new RevisionGroup
            { CommissionChairman = worker, Commissioners = new[] { new Worker { Id = 2 }, worker } });
        Assert.Same(worker, group.CommissionChairman);
        // Commissioners are merged by Id: the existing Id 2 instance stays, Id 3 is dropped, and
        // worker is appended.
        Assert.Equal(new[] { stays, worker }, group.Commissioners);
    }
}
