/*
 * Checks three things in the pivot tree: PivotTreeHelpers' where clause strings for levels and
 * parent chains, the expanded folder paths used to reopen a tree, and PivotNode_VM's node string
 * format. Node is a stub whose loading members are never reached. At builds nodes with parents,
 * Level builds tree levels with an optional depth, and Core wraps those levels in a PivotCore_VM.
 * No test makes a server request.
 */
using Telbevex.Base;
using Telbevex.Base.DataResults;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.ViewModels;
using Telbevex.Base.ViewModels.Pivot;
using Xunit;

namespace Telbevex.Tests.Base;

/// <summary>The pivot tree's where clauses, node paths and the node string that keeps an open tree.</summary>
public class PivotHelpersTests
{
    /// <summary>The loading members reach the server through the desktop's node; none is called here.</summary>
    sealed class Node : PivotNode_VM
    {
        /// <summary>
        /// Children are made as further Node stubs, so tree building never leaves the test.
        /// </summary>
        public override GenericNode_VM NewChildNode(GenericCore_VM core) => new Node();
        public override Task LoadChildren(GenericCore_VM core, object dispatcher) => Task.CompletedTask;
        public override Task<string> BuildTable(PivotCore_VM core) => throw new NotSupportedException();
        public override Task DropTempTable(PivotCore_VM core, string tempTableRef) => throw new NotSupportedException();
        public override Task<List<spPivot_Activities2_Row>> FetchChildren_Activities(PivotCore_VM core, string t, int m) => throw new NotSupportedException();
        public override Task<List<spPivot_Folders2_Row>> FetchChildren_Folders(PivotCore_VM core, string t, int l, int f, int s) => throw new NotSupportedException();
        public override Task<List<ActivityStateForAppScope>> FetchStateCountsForNodeAndChildren(PivotCore_VM core, string t, List<int> v, List<ActivityStateForAppScope> g) => throw new NotSupportedException();
        public override Task RestrictTableToJustUserAssigned(PivotCore_VM core, string t, int u) => throw new NotSupportedException();
    }

    static PivotTreeLevel Level(PivotTreeLevel.Category b, string? depths = null, params PivotTreeLevelScope[] scopes)
    {
        var l = new PivotTreeLevel { B = b, Scopes = scopes.ToList() };
        // The depth string is written into the level's first system attribute, where the where
        // clause picks it up.
        if (depths != null) l.SystemAtts[0].DataRec = new DataRec(1281, 0, DataAtt.DataTypes.String, depths);
        return l;
    }

    static Node At(int level, string raw, Node? parent = null, Obj? obj = null) =>
        new() { Level = level, RawAttribValue = raw, Description = raw, ParentNode = parent, Obj = obj };

    static PivotCore_VM Core(params PivotTreeLevel[] levels)
    {
        var project = new Project();
        // The core takes the project's state list, and the tree levels are set on pt afterwards.
        return new PivotCore_VM(1, ActivityStateForAppScope.GetStates_PC_AE(project, false))
        {
            pt = new PivotTree { Levels = levels.ToList() },
        };
    }

    [Fact]
    public void Where_clauses_follow_the_levels_and_parents()
    {
        var core = Core(
            Level(PivotTreeLevel.Category.AE_Ruleset, "-3"),
            Level(PivotTreeLevel.Category.World_AttributeValue, null,
                new PivotTreeLevelScope { Params = new() { 7 }, ScopeLayerId = 4 },
                new PivotTreeLevelScope { Params = new() { 8, 9 } }),
            Level(PivotTreeLevel.Category.AE_AssignedTeam));

        // A level without scopes filters on its category (and depth when it has one).
        Assert.Equal(" Attrib_a = 2 and Attrib_id2 = '-3'", PivotTreeHelpers.BuildWhereClauseForLevel_v4(core, 1));
        // The core has three levels, so asking for level 4 gives an empty clause.
        Assert.Equal("", PivotTreeHelpers.BuildWhereClauseForLevel_v4(core, 4));

        var ruleset = At(1, "r", obj: new ActivityRuleset { id = 55 });
        var pump = At(2, "O'Neil--pump", ruleset);
        var team = At(3, "Field", pump);
        // With one ruleset parent, the level's clause is wrapped in parentheses and tied to that
        // ruleset's id.
        Assert.Equal(" ( Attrib_a = 2 and Attrib_id2 = '-3' and e1.Ruleset_id = 55) ",
            PivotTreeHelpers.BuildWhereClauseForLevel_v4(core, 1, new() { ruleset }));
        // Two ruleset parents match either ruleset, not both at once.
        Assert.Equal(" ( Attrib_a = 2 and Attrib_id2 = '-3' and e1.Ruleset_id in (55,56)) ",
            PivotTreeHelpers.BuildWhereClauseForLevel_v4(core, 1, new() { ruleset, At(1, "s", obj: new ActivityRuleset { id = 56 }) }));
        // Each parent level adds its clause, joined by |l|, and scopes within a level are joined
        // by |s|. A scope with a layer adds Layer_id. The parent's value is quoted: the apostrophe
        // in O'Neil is doubled and the two dashes become Replicate('-',2).
        Assert.Equal(
            " ( Attrib_a = 2 and Attrib_id2 = '-3' and e1.Ruleset_id = 55)  |l|  (" +
            " ( Attrib_a = 3  and Attrib_id =7 and Layer_id = 4 |s|  Attrib_a = 3  and Attrib_id in (8,9)) ) " +
            "AND Attrib_Value = 'O''Neil' + Replicate('-',2) + 'pump' ",
            PivotTreeHelpers.GetWhereFromLevelsOfParents_ForFolders(core, pump));
        // Sibling nodes at the last level are combined into one in-list of their values.
        Assert.EndsWith("|l|  ( Attrib_a = 1) AND Attrib_Value in ( 'Field','Other' )",
            PivotTreeHelpers.GetWhereFromLevelsOfParents_ForPivotStateCounts(core, new() { team, At(3, "Other", pump) }, true));
    }

    [Fact]
    public void Expanded_folders_are_recorded_and_found_again()
    {
        var root = At(0, "");
        var a = At(1, "A", root, new Folder()); a.IsExpanded = true;
        var b = At(2, "B", a, new Folder()); b.IsExpanded = true;
        var closed = At(1, "C", root, new Folder());
        var hidden = At(2, "D", closed, new Folder()); hidden.IsExpanded = true;
        var activity = At(2, "E", a, new spPivot_Activities2_Row()); activity.IsExpanded = true;
        root.Children.Add(a); root.Children.Add(closed); a.Children.Add(b); a.Children.Add(activity); closed.Children.Add(hidden);

        // Only folders that are expanded and reached through expanded parents count. D lies under
        // the closed C, and E is an activity row, so neither is recorded.
        var paths = PivotTreeHelpers.ExpandedPaths(root);
        Assert.Equal(new[] { "A", "A/B" }, paths.Select(p => string.Join("/", p)));
        // A recorded path leads back to the very same node object.
        Assert.Same(b, PivotTreeHelpers.FindByPath(root, paths[1]));
        Assert.Null(PivotTreeHelpers.FindByPath(root, new[] { "A", "E" }));   // activities are not folders
        // An empty path names the root itself.
        Assert.Same(root, PivotTreeHelpers.FindByPath(root, Array.Empty<string>()));
    }

    [Fact]
    public void A_node_string_restores_the_chain_of_parents()
    {
        var top = At(0, "A");
        var mid = At(1, "B", top);
        var leaf = At(2, "C", mid); leaf.isFinalLevel = true;
        // Each node is written as its level, final flag and raw value, separated by ",.,.,". With
        // true, the chain of parents comes first, each joined to the next by the node delimiter.
        Assert.Equal("0,.,.,False,.,.,A!|!|!1,.,.,False,.,.,B", mid.Serialise(true));

        var core = Core();
        // The second argument holds the sibling nodes to restore beneath the parent chain.
        var restored = PivotNode_VM.Deserialise(core, new Node(), mid.Serialise(true), leaf.Serialise(false) + PivotNode_VM.NodeDelim + "2,.,.,True,.,.,D");
        Assert.Equal(new[] { "C", "D" }, restored.Select(n => n.RawAttribValue));
        // The leaf was marked final, so after restoring it reports no children.
        Assert.False(restored[0].HasChildren);
        // Restoring rebuilds the parent chain, so the restored leaf serialises with the same
        // ancestors as before.
        Assert.Equal(mid.Serialise(true) + PivotNode_VM.NodeDelim + leaf.Serialise(false), restored[0].Serialise(true));

        // A final flag that is not a boolean word makes Deserialise throw FormatException.
        Assert.Throws<FormatException>(() => PivotNode_VM.Deserialise(core, new Node(), "1,.,.,yes,.,.,X"));
    }
}
