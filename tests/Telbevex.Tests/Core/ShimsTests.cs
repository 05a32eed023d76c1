/*
 * Feeds output types from the generated API client into the shim projections and checks the legacy
 * objects they build. It also checks how ApiShim turns a faulted call info into an exception. Each
 * test builds its own input with object initialisers, and G makes generic objects from a type, an
 * id and an optional text.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Shims;
using Xunit;
using Roles = Telbevex.Base.TelbevexConstants.TelbevexRoles;

namespace Telbevex.Tests.Core;

/// <summary>The 003 conversions that the tools' jobs rest on.</summary>
public class ShimsTests
{
    /// <summary>
    /// Stores the ObjTypes value as an int in A, next to the id and D.
    /// </summary>
    static Telbevex_L1_Objects_GenericObj G(ObjTypes type, int id, string d = "") => new() { A = (int)type, Id = id, D = d };

    [Fact]
    public void Captu_output_becomes_the_composite_with_db_targets_on_the_project()
    {
        var src = new Telbevex_L3_Operations_Telbevex_LoadCaptuOutput
        {
            Client = G(ObjTypes.Client, 1), Asset = G(ObjTypes.Asset, 2), Project = G(ObjTypes.Project, 3, "P"),
            Team = G(ObjTypes.Team, 4), User = G(ObjTypes.User, 5),
            ProjectSystemAtts = new List<Telbevex_L1_Objects_SystemAtt>
            {
                new() { Definition = new() { Id = 1203 }, DataRec = new() { RowId = 9, Value = new() { Raw = "https://api" } } },
                new() { Definition = new() { Id = 99999 }, DataRec = new() { Value = new() { Raw = "ignored" } } },
            },
            ActivityExchangeDb = new() { Server = "srvA", Database = "dbA", CategoryId = 1 },
            WorldDb = new() { Server = null, Database = "dbW", CategoryId = 5 },
        };

        var c5 = CaptuProjections.ToLegacyCaptu(src)!;

        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, new[] { c5.client.id, c5.asset.id, c5.project.id, c5.team.id, c5.user.id });
        var att = c5.project.SystemAtts.Single(a => a.id == 1203).DataRec;
        // The value comes from Raw, idD from the record's RowId, and idO from the project's id, 3.
        Assert.Equal(("https://api", 9, 3), ((string)att.v, att.idD, att.idO));
        // Category ids map to the enum: 1 gives ActivityExchange and 5 gives DAD_v14. The null
        // server of the world database is written as an empty string.
        Assert.Equal(DbConnInfo.Category.ActivityExchange, c5.project.dbInfoActivityExchange.B);
        Assert.Equal(("srvA", "dbA"), ((string)c5.project.dbInfoActivityExchange.ServerInternet.v, (string)c5.project.dbInfoActivityExchange.Database.v));
        Assert.Equal(DbConnInfo.Category.DAD_v14, c5.project.dbInfoWorld.B);
        Assert.Equal("", c5.project.dbInfoWorld.ServerInternet.v);
        // With only a client set, the projection returns null rather than a partial object.
        Assert.Null(CaptuProjections.ToLegacyCaptu(new Telbevex_L3_Operations_Telbevex_LoadCaptuOutput { Client = G(ObjTypes.Client, 1) }));
    }

    [Fact]
    public void Faulted_callinfo_throws_a_wire_fault_with_the_actionable_message()
    {
        var info = new Telbevex_Base_TrafficRouterCallInfo
        {
            ExceptionEncountered = true, Result_int = 7,
            Msgs = new List<string> { "   at Server.Obj.Get()", "Error: System.InvalidOperationException: Bad id\r\nmore lines" },
        };

        var ex = Assert.Throws<AeWireFaultException>(() => ApiShim.ThrowIfFaulted(info, "Obj_Get"));

        // The message is the operation name followed by the first line of the Error entry, with
        // the exception type removed. The line that looks like a stack frame is not used.
        Assert.Equal("Obj_Get failed: Bad id", ex.Message);
        // Detail joins every message with " | ".
        Assert.Contains("   at Server.Obj.Get() | Error: System.InvalidOperationException", ex.Detail);
        Assert.True(ex.CallInfo.exceptionEncountered);
        Assert.Equal(("Obj_Get", 7), (ex.CallInfo.caller, ex.CallInfo.result_int));
        Assert.Contains("Error: System.InvalidOperationException: Bad id\r\nmore lines", ex.CallInfo.msgs);

        info.Msgs = info.Msgs.Prepend("Name required").ToList();
        // With a plain line in front, that line is taken as the top-level message ahead of the
        // Error entry.
        Assert.Equal("Name required", ApiShim.TopLevelFaultMessage(info));
        info.ExceptionEncountered = false;
        // Nothing is thrown when the flag is off, or when the call info is null.
        ApiShim.ThrowIfFaulted(info, "Obj_Get");
        ApiShim.ThrowIfFaulted(null, "Obj_Get");
    }

    [Fact]
    public void Pending_access_request_team_name_falls_back_only_for_team_parents()
    {
        var rows = new List<Telbevex_L3_Operations_Telbevex_PendingAccessRequestRow>
        {
            new() { RelId = 1, ParentName = "Crew A", ParentType = null, Message = "  please  " },
            null!,
            new() { RelId = 2, ParentName = "Project X", ParentType = "Project", Message = "   " },
        };

        var list = AccessRequestProjections.ToLegacyPendingAccessRequests(rows);

        // The null row is skipped.
        Assert.Equal(2, list.Count);
        // A null parent type reads as Team, so the parent name serves as the team name. The
        // message is trimmed.
        Assert.Equal(("Team", "Crew A", "please"), (list[0].ParentType, list[0].TeamName, list[0].Message));
        // A Project parent gets an empty team name, and a message of only spaces becomes null.
        Assert.Equal(("", null), (list[1].TeamName, list[1].Message));
    }

    [Fact]
    public void Relationship_tree_nests_by_parent_except_for_category_5()
    {
        Telbevex_L3_Operations_Dad_RelationshipsItemRow Row(int id, int parent) => new() { XObjId = id, IdParent = parent, Description = "n" + id };
        var src = new Telbevex_L3_Operations_Dad_LoadXObjRelationshipsOutput
        {
            DadCategoryId = 3,
            TreeNodes = new List<Telbevex_L3_Operations_Dad_RelationshipsItemRow> { Row(1, 0), Row(2, 1), Row(3, 1), Row(4, 77) },
        };

        var nested = DadWrapperProjections.ToLegacyRelationships(src, 1);

        // Row 4 names parent 77, which is not among the rows, so it stays at the top level next to
        // row 1.
        Assert.Equal(new[] { 1, 4 }, nested.TreeNodes.Select(n => n.xobj.id));
        Assert.Equal(new[] { 2, 3 }, nested.TreeNodes[0].ChildNodes.Select(n => n.xobj.id));
        // A node without children has null here, not an empty list.
        Assert.Null(nested.TreeNodes[1].ChildNodes);

        src.DadCategoryId = 5;
        // For category 5 the rows stay flat, in their input order.
        Assert.Equal(new[] { 1, 2, 3, 4 }, DadWrapperProjections.ToLegacyRelationships(src, 1).TreeNodes.Select(n => n.xobj.id));
    }

    [Fact]
    public void Activity_data_entry_follows_the_role_and_the_execution_team()
    {
        var src = new Telbevex_L3_Operations_AE_LoadActivityFullyOutput
        {
            Activity = G(ObjTypes.ActivityInstance, 10),
            Assignments = new List<Telbevex_L3_Operations_AE_ActivityAssignmentRow>
            {
                new()
                {
                    Team = G(ObjTypes.Team, 7),
                    TeamActivityRel = new() { RtA = (int)Telbevex.Base.Rel.RelTypes.Team_ActivityInstance, ParentId = 7, ChildId = 10, RtB = 1 },
                },
            },
        };

        // Builds the whole legacy object each time and reads only its data-entry flag for the
        // given role and team.
        bool Entry(Roles role, int team) => AflProjections.BuildLegacyAfl(src, 123, team, role).isActivityDataEntryEnabled;

        // TM may enter data on team 8, although only team 7 is linked. TL may enter data only on
        // team 7, the parent in the Team_ActivityInstance rel. PV may not enter data on either
        // team.
        Assert.True(Entry(Roles.TM, 8));
        Assert.True(Entry(Roles.TL, 7));
        Assert.False(Entry(Roles.TL, 8));
        Assert.False(Entry(Roles.PV, 7));
        var afl = AflProjections.BuildLegacyAfl(src, 123, 7, Roles.TM);
        // The argument 123 becomes the activity's last-modified ticks, and the single assignment's
        // parent is team 7.
        Assert.Equal((123L, 7), (afl.Activity.LastModifiedDateTicks, afl.Activity.Assignments.Single().Parent.id));
    }
}
