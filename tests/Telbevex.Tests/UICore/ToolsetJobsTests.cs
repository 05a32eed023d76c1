/*
 * Drives AeToolset, TelbevexToolset and UdeDashboardFeed against AeHarness, which serves queued
 * JSON per endpoint and records each request. Each test queues its answers first, calls the
 * toolset, and then checks both the parsed results and the recorded requests. The AE toolset's
 * requests are expected to target database "V6", and the Telbevex toolset's requests
 * "ActivityExchange". The feed test checks that events with the same sentence are joined into one
 * item and that marking it read sends all of its event ids.
 */
using Telbevex.Base.Rel;
using Telbevex.Tests.AeTools;
using Telbevex.UI.Core.Dashboard.Feed;
using Telbevex.UI.Core.Toolsets;
using Xunit;

namespace Telbevex.Tests.UICore;

/// <summary>
/// The toolsets as the desktop builds them (Tools.AE / Tools.Telbevex over the dispatcher), each call
/// reaching its tool, the pipeline and a listener on 127.0.0.1 (AeHarness).
/// </summary>
public class ToolsetJobsTests
{
    /// <summary>
    /// One relation, with parent 42, child 77 and rtA 37. The AE endpoint returns it as a bare
    /// array, and the Telbevex endpoint gets it wrapped as {"rels":...}.
    /// </summary>
    const string Rels = "[{\"id\":3,\"parentId\":42,\"childId\":77,\"rtA\":37,\"rtB\":0,\"rtC\":0,\"seq\":1}]";

    [Fact]
    public async Task Ae_toolset_reads_and_writes_relations_objects_and_events_on_the_project_db()
    {
        using var h = new AeHarness();
        var ae = new AeToolset(() => h.Dispatcher, () => 7);
        h.Answer("Rel/ChildrenByParent", Rels);
        h.Answer("PrimitivesRel/Create", "55");
        h.Answer("PrimitivesObj/Get", "{\"id\":42,\"a\":611,\"d\":\"Pour slab\"}");
        h.Answer("Activity/UdeTimeline", "{\"events\":[{\"ude\":{\"id\":9,\"a\":614},\"username\":\"Ada\",\"comment\":\"ok\"}]}");

        var rels = await ae.GetRelMatchesAsync((int)RelTypes.ActivityInstance_WorldObj, 0, 42, 0);
        var rel = await ae.CreateRelAsync(42, 77, RelTypes.ActivityInstance_WorldObj, 0, 0, 1);
        var obj = await ae.GetObjAsync(42);
        var udes = await ae.GetUserEventsForActivityAsync(42, 31, true);

        // The JSON field childId is expected to come back as idC, so the value is 77.
        Assert.Equal(77, Assert.Single(rels).idC);
        // The id 55 comes from the canned answer, while idP 42 and idC 77 are expected from the
        // call's own arguments.
        Assert.Equal((55, 42, 77), (rel.id, rel.idP, rel.idC));
        Assert.Equal("Pour slab", obj.D);
        Assert.Equal(("Ada", "ok"), (Assert.Single(udes).User, udes[0].UserComment));
        Assert.Contains("\"childId\":77", h.Only("PrimitivesRel/Create").Body);
        // The team id 31 passed to GetUserEventsForActivityAsync is expected in the query string
        // as teamAEId.
        Assert.Contains("teamAEId=31", h.Only("Activity/UdeTimeline").RawQuery);
        Assert.All(h.Requests, r => Assert.Equal("V6", r.DbTarget));
    }

    [Fact]
    public async Task Telbevex_toolset_reads_relations_and_objects_through_its_own_tools_on_the_master_db()
    {
        using var h = new AeHarness();
        var telbevex = new TelbevexToolset(() => h.Dispatcher);
        h.Answer("Rel/Matches", "{\"rels\":" + Rels + "}");
        h.Answer("Obj/Load", "{\"obj\":{\"id\":21,\"A\":503,\"D\":\"Ada\"}}");

        var rels = await telbevex.GetMatchesAsync(RelTypes.ActivityInstance_WorldObj, 0, 42, 77);
        var user = await telbevex.LoadObjAsync(21);

        Assert.Equal(3, Assert.Single(rels!).id);
        Assert.Equal("Ada", user!.D);
        // The child id 77 is expected to travel in the query string as idC, not in a body.
        Assert.Contains("idC=77", h.Only("Rel/Matches").RawQuery);
        Assert.All(h.Requests, r => Assert.Equal("ActivityExchange", r.DbTarget));
    }

    [Fact]
    public async Task Feed_joins_a_bulk_run_keeps_it_unread_until_all_are_read_and_marks_all_its_events()
    {
        using var h = new AeHarness();
        // Fixed ticks keep the order stable. Event 2 is a minute older than event 1 with the same
        // sentence, and event 3 is a day older with its own sentence.
        long t0 = new DateTime(2026, 3, 2, 9, 0, 0).Ticks;
        // Builds one feed event as JSON. The count fills both activityCount and
        // activityCountInScope, and read is written as a JSON boolean.
        string ev(int id, long ticks, bool read, string sentence, int count) =>
            $"{{\"udeId\":{id},\"username\":\"Ada\",\"systemComment\":\"{sentence}\",\"activityCount\":{count},\"activityCountInScope\":{count},\"isRead\":{(read ? "true" : "false")},\"changeTicks\":{ticks}}}";
        h.Answer("Ude/Feed", "{\"events\":[" + ev(1, t0, true, "Ada approved 4 activities", 2) + "," +
            ev(2, t0 - TimeSpan.TicksPerMinute, false, "Ada approved 4 activities", 2) + "," +
            ev(3, t0 - TimeSpan.TicksPerDay, true, "Ada commented", 1) + "]}");
        h.Answer("Ude/FeedRead", "{\"markedCount\":2}");
        var feed = new UdeDashboardFeed(new AeToolset(() => h.Dispatcher, () => 7));

        // Events 1 and 2 are expected to join into the first item, with UdeIds [1, 2]. That item
        // counts as unread because event 2 is unread, and it reports 4 activities while each of
        // its events carries 2. Event 3 becomes a second item that is read.
        var items = await feed.LoadAsync("#t1", 31, DashboardFeedFilter.Everything, 20);
        // The joined item's ids go to MarkReadAsync as longs. The result 2 is the markedCount from
        // the canned answer.
        int marked = await feed.MarkReadAsync(items[0].UdeIds.Select(i => (long)i).ToList());

        Assert.Equal(2, items.Count);
        Assert.Equal(new[] { 1, 2 }, items[0].UdeIds);
        Assert.Equal((4, false), (items[0].ActivityCount, items[0].IsRead));
        Assert.True(items[1].IsRead);
        Assert.Equal(2, marked);
        // Both joined ids must be in the single FeedRead request, so marking one item marks all of
        // its events.
        Assert.Contains("1", h.Only("Ude/FeedRead").Body);
        Assert.Contains("2", h.Only("Ude/FeedRead").Body);
    }
}
