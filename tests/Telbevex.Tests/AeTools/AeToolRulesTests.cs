/*
 * Checks the rules the AE tools keep around a request. Destructive tools ask before sending, and a
 * server refusal becomes a failed result except in the preview. A follow-up write that fails makes
 * the whole create fail, and the world wrapper's route depends on the project's world database
 * category. Each test uses AeHarness replies and inspects the recorded requests and log.
 */
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.AE.Tools.Activities;
using Telbevex.L4.Toolbox.AE.Tools.Deletions;
using Telbevex.L4.Toolbox.AE.Tools.Search;
using Telbevex.L4.Toolbox.AE.Tools.Wbs;
using Xunit;

namespace Telbevex.Tests.AeTools;

/// <summary>The rules the AE jobs rest on: confirm prompts, the server's refusal, the wrapper route.</summary>
public class AeToolRulesTests
{
    [Fact]
    public async Task Deleting_marked_activities_asks_first_then_sends_the_delete()
    {
        using var h = new AeHarness();
        // The reply is the plain number of deleted activities.
        h.Answer("Activity/DeleteMarked", "3");
        var confirmed = await h.Run(new DeleteMarkedActivitiesTool(), new DeleteMarkedActivitiesInput());
        Assert.Equal(3, confirmed.Value);
        // Exactly one confirmation is asked for before the delete goes out.
        Assert.Single(h.Log, l => l.StartsWith("ask"));
        Assert.Equal("DELETE", h.Only("Activity/DeleteMarked").Method);
        // A successful delete invalidates the tool's cache key.
        Assert.Contains("invalidate ae.activities.delete-marked", h.Log);
    }

    [Fact]
    public async Task Refused_cascade_delete_fails_with_the_servers_reason_while_the_preview_returns_it()
    {
        using var h = new AeHarness();
        h.Answer("Obj/CascadeDelete", "{\"allowed\":false,\"refusalReason\":\"Has signed-off data\"}");
        h.Answer("Obj/CascadeDeletePreview", "{\"allowed\":false,\"refusalReason\":\"Has signed-off data\"}");

        var run = await h.Run(new CascadeDeleteTool(), new CascadeDeleteInput(8, 1));
        var preview = await h.Run(new CascadeDeletePreviewTool(), new CascadeDeleteInput(8, 1));

        // The run turns the refusal into a failure carrying the server's reason, while the preview
        // succeeds and returns the same reason as data.
        Assert.Equal((false, "Has signed-off data"), (run.Success, run.UserMessage));
        Assert.Equal((true, "Has signed-off data"), (preview.Success, preview.Value!.RefusalReason));
        Assert.Equal("PUT", h.Only("Obj/CascadeDelete").Method);
    }

    [Fact]
    public async Task A_folder_whose_level_cannot_be_set_is_not_reported_as_created()
    {
        using var h = new AeHarness();
        h.Answer("Obj/CreateWithAtts", "{\"id\":17}");
        // UpdateField gets two replies, and the one with the exception flag and message must
        // surface as a failure.
        h.Answer("PrimitivesObj/UpdateField", "{}", "{\"exceptionEncountered\":true,\"msgs\":[\"Level rejected\"]}");
        h.Answer("PrimitivesRel/Create", "1");

        var r = await h.Run(new CreateWbsFolderTool(), new CreateWbsFolderInput("Civil", 2, 1));

        // The folder object got id 17, but its level was rejected, so the tool reports failure
        // rather than a created folder.
        Assert.False(r.Success);
        Assert.Contains("Level rejected", r.UserMessage);
    }

    [Theory]
    [InlineData(DbConnInfo.Category.DAD_v14, "Obj/DadWrapper")]
    [InlineData(DbConnInfo.Category.Kedge, "LinkedThing/Get")]
    public async Task The_world_wrapper_comes_from_the_dad_db_unless_the_world_is_kedge(DbConnInfo.Category world, string route)
    {
        using var h = new AeHarness();
        // Only the world category differs between the two cases.
        h.Scope.Project = new Project { id = 7, dbInfoWorld = new DbConnInfo { B = world } };
        h.Answer("Activity/Loaded", "{\"activity\":{\"id\":42,\"a\":611},\"worldMatch\":{\"id\":1,\"parentId\":42,\"childId\":77,\"rtA\":37,\"rtB\":77}}");
        h.Answer("Activity/LastModifiedTicks", "{\"ticks\":1}");

        var r = await h.Run(new LoadFullActivityTool(), new LoadFullActivityInput(42, IncludeDadWrapper: true));

        Assert.True(r.Success, r.UserMessage);
        // The first request to either wrapper route shows which one the tool chose.
        var first = h.Requests.First(q => q.Path is "/api/Obj/DadWrapper" or "/api/LinkedThing/Get");
        Assert.Equal("/api/" + route, first.Path);
    }
}
