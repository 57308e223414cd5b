/*
 * Builds small revision, catalogue and organisation trees by hand and checks the query methods
 * over them. Revision groups come from Make.Group and Make.Rev with a parent argument. Catalogue
 * nodes come from the Section, Type and Add helpers, and organisation units from Unit. Each helper
 * sets the parent link and also adds the child to the parent's list, so both directions of the
 * tree agree.
 */
namespace ProductionControl.Tests.Domain;

// Job 4: queries over revisions, the catalogue and the organisation tree.
public class QueryTests
{
    [Fact]
    public void GroupListsTheViolationsCommissionersAndRootOfItsTree()
    {
        var root = Make.Group();
        root.Commissioners = new[] { new Worker() };
        var rev = Make.Rev(Make.Group(root));
        var v = new Violation();
        rev.Cases.Add(v);
        // A plain Case sits beside the Violation, so the query has to filter by type and return
        // only v.
        rev.Cases.Add(new Case());

        // root finds a violation held two levels down, in a revision under a child group.
        Assert.Equal(new[] { v }, root.GetAllViolations());
        Assert.Equal(root.Commissioners, root.GetCommissioners());
        // GetRootRevision climbs from the revision through its group to the topmost group.
        Assert.Same(root, rev.GetRootRevision());
    }

    [Fact]
    public void ConcreteRevisionGivesNoViolationsWithoutCasesAndItsResponsibleCommissioner()
    {
        var w = new Worker();
        // A revision with no cases gives an empty list, not an exception.
        Assert.Empty(new ConcreteRevision().GetAllViolations());
        Assert.Equal(new[] { w }, new ConcreteRevision { ResponsibleCommissioner = w }.GetCommissioners());
    }

    [Fact]
    public void TypicalViolationListsOnlyItsViolationsInTheGivenRevision()
    {
        var rev = Make.Rev();
        var tv = Make.Typical();
        var v = new Violation { Revision = rev };
        tv.Cases.Add(v);
        // Two decoys: a violation in another revision, and a plain case in the same revision; only
        // v matches both type and revision id.
        tv.Cases.Add(new Violation { Revision = Make.Rev() });
        tv.Cases.Add(new Case { Revision = rev });

        Assert.Equal(new[] { v }, tv.GetAllViolations(rev.Id));
    }

    [Fact]
    public void AddAndRemoveReachEveryAncestorAndOnlyOwnSkipsChildItems()
    {
        var root = Make.Group();
        var rev = Make.Rev(root);
        // A sibling revision with null Conclusions; GetOnlyOwn below must still work when a
        // child's collection is null.
        Make.Rev(root).Conclusions = null;
        root.Conclusions = new List<RevisionConclusion>();
        var own = new RevisionConclusion();
        var shared = new RevisionConclusion();
        root.Conclusions.Add(own);

        rev.AddToItselfAndForAllAncestors(shared, r => r.Conclusions);
        Assert.Equal(new[] { own, shared }, root.Conclusions);
        // GetOnlyOwn drops items that a child also holds: shared is in rev, so only own remains.
        Assert.Equal(new[] { own }, root.GetOnlyOwn(r => r.Conclusions));
        // root never had Recommendations filled, and the result is empty.
        Assert.Empty(root.GetOnlyOwn(r => r.Recommendations));

        rev.RemoveFromItselfAndFromAllAncestors(shared, r => r.Conclusions);
        Assert.Equal(new[] { own }, root.Conclusions);
        // Removal takes the item out of rev itself as well as out of root.
        Assert.Empty(rev.Conclusions);
    }

    static RevisionObjectTypeCatalogSection Section(int id, string number, RevisionObjectTypeCatalogSection parent = null) =>
        Add(new RevisionObjectTypeCatalogSection { Id = id, Number = number, Children = new List<RevisionObjectTypeCatalogNode>() }, parent);

    static RevisionObjectType Type(int id, string number, RevisionObjectTypeCatalogSection parent, params TypicalViolation[] tvs) =>
        Add(new RevisionObjectType { Id = id, Number = number, TypicalViolations = tvs }, parent);

    /// <summary>
    /// Sets the child-to-parent link and, when a parent is given, adds the node to its Children; a
    /// null parent makes a root node.
    /// </summary>
    static T Add<T>(T node, RevisionObjectTypeCatalogSection parent) where T : RevisionObjectTypeCatalogNode
    {
        node.Parent = parent;
        parent?.Children.Add(node);
        return node;
    }

    [Fact]
    public void VerificationProgramListsWholeRootSubtreesInNumberOrder()
    {
        var a = Section(10, "1");
        var b = Section(20, "2");
        TypicalViolation v1 = new TypicalViolation(), v2 = new TypicalViolation();
        var t1 = Type(1, "1.10", a, v1);
        var t2 = Type(2, "1.9", a, v2);
        var t3 = Type(3, "1.2", a);
        var t4 = Type(4, "2.1", b);
        // Only t4, t1 and t2 are selected, and in mixed order; t3 is not selected.
        var rev = new ConcreteRevision { RevisionObjectTypes = new[] { t4, t1, t2 } };

        // Each root section whose subtree holds a selected type is listed, followed by all its
        // types sorted by number (1.2, 1.9, 1.10), each followed by its typical violations.
        // Unselected t3 appears because whole root subtrees are listed.
        Assert.Equal(new EntityBase<int>[] { a, t3, t2, v2, t1, v1, b, t4 }, rev.ToListVerivicationProgram());
    }

    [Fact]
    public void CatalogueNodesMatchObjectTypeIdsAndFindTheirRoot()
    {
        var a = Section(10, "1");
        var t = Type(11, "1.5.1", Section(15, "1.5", a));

        Assert.True(t.ContainsRevisionObjectTypes(new HashSet<int> { 11 }));
        Assert.True(a.ContainsRevisionObjectTypes(new HashSet<int> { 11 }));
        // Section ids 10 and 15 do not count; only object type ids are matched, searched through
        // nested sections.
        Assert.False(a.ContainsRevisionObjectTypes(new HashSet<int> { 10, 15 }));
        // A section with no children matches nothing, even when its own id is given.
        Assert.False(Section(30, "3").ContainsRevisionObjectTypes(new HashSet<int> { 30 }));
        Assert.Same(a, t.GetRootCatalogNode());
    }

    static OrganizationStructure Unit(int id, OrganizationStructure parent = null, OrganizationStructureType type = 0)
    {
        var u = new OrganizationStructure { Id = id, Type = type, ParentOrganizationStructure = parent, ChildOrganizationStructures = new List<OrganizationStructure>() };
        parent?.ChildOrganizationStructures.Add(u);
        return u;
    }

    [Fact]
    public void OrganisationIdsRunDownAndUpTheTree()
    {
        var company = Unit(1);
        var branch = Unit(5, company);
        var sector = Unit(9, branch);

        // Child ids come deepest first with the node's own id last, while ancestor ids run from
        // the top down to the node.
        Assert.Equal(new[] { 9, 5, 1 }, company.GetIdAndAllChildOrganizationStructureIds());
        Assert.Equal(new[] { 1, 5, 9 }, sector.GetIdAndAllAncestorsIds());
        Assert.True(company.HasChildren(9));
        // HasChildren is also true for the node's own id.
        Assert.True(company.HasChildren(1));
        // An ancestor's id is not found below a node.
        Assert.False(branch.HasChildren(1));
    }

    [Fact]
    public void OnlyBranchesAndSectorsNeedAParent()
    {
        Assert.True(Unit(1).IsValidParentOrganizationStructure());
        // A branch with no parent is invalid, while a unit of the default type 0 needs none.
        Assert.False(Unit(5, null, OrganizationStructureType.Branch).IsValidParentOrganizationStructure());
        Assert.True(Unit(9, Unit(5), OrganizationStructureType.Sector).IsValidParentOrganizationStructure());
    }
}
