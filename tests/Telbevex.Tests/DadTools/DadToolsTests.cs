/*
 * Runs the world-database tools end to end against canned HTTP answers. Each test registers a JSON
 * answer per API path on the ToolApiHost and gets a dispatcher bound to one world target. It then
 * executes tools with typed inputs. Afterwards it checks two things: how the answer JSON maps into
 * the tool's result, and what was sent, read back from the host's recorded requests (query, body,
 * method, content type and target).
 */
using Telbevex.Base.Objects.Dad;
using Telbevex.L4.Toolbox.Dad.Tools.Layers;
using Telbevex.L4.Toolbox.Dad.Tools.Objects;
using Telbevex.L4.Toolbox.Dad.Tools.Search;
using Telbevex.L4.Toolbox.Dad.Tools.Spreadsheet;
using Telbevex.L4.Toolbox.Dad.Tools.Writes;
using Telbevex.Tests.TelbevexTools;
using Xunit;
using DbTarget = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget;

namespace Telbevex.Tests.DadTools;

/// <summary>
/// The world-database tools (007), each run through the ToolDispatcher and the DadApiPipeline over a
/// world pipe (V3Dad) against the API on 127.0.0.1.
/// </summary>
public class DadToolsTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own host with its own
    /// answers and recorded requests; Dispose releases it.
    /// </summary>
    private readonly ToolApiHost api = new();

    public void Dispose() => api.Dispose();

    /// <summary>
    /// Anonymous object shaped like a world object's JSON; idSubType and idTeam are fixed, and
    /// projectId 11 comes back as Project.
    /// </summary>
    private static object XObj(int id, int type, string description) => new { id, idType = type, idSubType = 2, idTeam = 0, projectId = 11, description };

    [Fact]
    public async Task Layers_and_their_views_are_listed_from_the_pipes_world_database()
    {
        // Answers are keyed by the path without its leading slash, while recorded requests carry
        // the full path.
        api.Answer("api/Layer/List", new { layers = new[] { XObj(30, 20, "Electrical") } });
        api.Answer("api/Layer/Views", new { views = new[] { XObj(31, 21, "Single line") } });
        var tools = await api.Dispatcher(DbTarget.V3Dad);

        var layer = Assert.Single((await tools.Execute(new GetLayersTool(), new GetLayersInput())).Value!);
        // The layer id and the int list go out as query values, the list joined with commas
        // ("4,5").
        var view = Assert.Single((await tools.Execute(new GetViewsForLayerTool(), new GetViewsForLayerInput(30, new[] { 4, 5 }))).Value!);

        // JSON idType maps to B, description to D and projectId to Project.
        Assert.Equal((30, 20, "Electrical", 11), (layer.id, layer.B, layer.D, layer.Project));
        Assert.Equal((31, "Single line"), (view.id, view.D));
        var sent = api.Only("api/Layer/Views");
        Assert.Equal(("30", "4,5"), (sent.Query["layerId"], sent.Query["empty"]));
        // Every request carries the name of the target the dispatcher was built for.
        Assert.All(api.Requests, r => Assert.Equal("V3Dad", r.DbTarget));
    }

    [Fact]
    public async Task An_object_and_its_hierarchy_are_read()
    {
        api.Answer("api/DADObj/Get", XObj(40, 22, "Pump P-101"));
        // The answer's fields map to HierarchyString, ids, Layer_id, Parent_id and View_id.
        api.Answer("api/Obj/Hierarchy", new { description = "Pump P-101", hierarchyString = "Site/Area/P-101", ids = "1,2,40", layerId = 30, parentId = 2, viewId = 31 });
        var tools = await api.Dispatcher(DbTarget.V6Dad);

        var obj = (await tools.Execute(new GetXObjTool(), new GetXObjInput(40))).Value!;
        // The relationship ids are sent comma-joined, and the IncludeSelf flag is sent as
        // lowercase "true".
        var hier = (await tools.Execute(new GetHierarchyTool(), new GetHierarchyInput(40, new[] { 7, 8 }, IncludeSelf: true))).Value!;

        Assert.Equal((40, 22, "Pump P-101"), (obj.id, obj.B, obj.D));
        Assert.Equal("40", api.Only("api/DADObj/Get").Query["xObjId"]);
        Assert.Equal(("Site/Area/P-101", "1,2,40", 30, 2, 31), (hier.HierarchyString, hier.ids, hier.Layer_id, hier.Parent_id, hier.View_id));
        var sent = api.Only("api/Obj/Hierarchy");
        Assert.Equal(("7,8", "true", "V6Dad"), (sent.Query["relIds"], sent.Query["includeSelf"], sent.DbTarget));
    }

    [Fact]
    public async Task Quick_search_returns_the_hits_with_their_labels()
    {
        // A hit's idLayer maps to E, and location, type and layer map to the three label strings.
        api.Answer("api/Search/Quick", new { hits = new[] { new { id = 40, idType = 22, idLayer = 30, description = "Pump P-101", location = "Area 2", type = "Pump", layer = "Mechanical" } } });
        var tools = await api.Dispatcher(DbTarget.V3Dad);

        // The search text and the maximum count (25) are sent as query values.
        var hit = Assert.Single((await tools.Execute(new QuickSearchTool(), new QuickSearchInput("P-101", 25))).Value!);

        Assert.Equal((40, 30, "Area 2", "Pump", "Mechanical"), (hit.id, hit.E, hit.LocationString, hit.TypeString, hit.LayerString));
        var sent = api.Only("api/Search/Quick");
        Assert.Equal(("P-101", "25"), (sent.Query["searchText"], sent.Query["maxResultCount"]));
    }

    [Fact]
    public async Task Spreadsheet_is_built_read_early_and_final_and_dropped()
    {
        // One anonymous pivot row is reused for the early and final answers; eObj_id, layer_id and
        // d map to EObj_id, Layer_id and d.
        var pivotE = new { eObj_id = 40, layer_id = 30, a = 502, d = "Pump P-101", data = Array.Empty<object>() };
        api.Answer("api/Spreadsheet/Build", 12);
        // The early answer is a pair: item1 holds the headers with their attributes and item2
        // holds the rows.
        api.Answer("api/Spreadsheet/EarlyResults", new { item1 = new[] { new { header = "Flow", attribs = new[] { XObj(50, 9, "m3/h") } } }, item2 = new[] { pivotE } });
        api.Answer("api/Spreadsheet/FinalResults", new[] { pivotE });
        // Drop is answered with no body, and the tool still reports true.
        api.Answer("api/Spreadsheet/Drop", null);
        var tools = await api.Dispatcher(DbTarget.V3Dad);

        // All four calls share the temp table reference "#tt1", which appears as tempTableRef on
        // every recorded request.
        var built = await tools.Execute(new BuildSpreadsheetTool(), new BuildSpreadsheetInput("#tt1", new List<int> { 40, 41 }));
        var early = (await tools.Execute(new EarlyResultsTool(), new EarlyResultsInput("#tt1"))).Value!;
        var final = (await tools.Execute(new FinalResultsTool(), new FinalResultsInput("#tt1"))).Value!;
        var dropped = await tools.Execute(new DropSpreadsheetTool(), new DropSpreadsheetInput("#tt1"));

        Assert.Equal(12, built.Value);
        // The id list is sent as a JSON array body.
        Assert.Equal("[40,41]", api.Only("api/Spreadsheet/Build").Body);
        Assert.Equal(("Flow", 50), (Assert.Single(early.Item1).header, early.Item1[0].attribs![0].id));
        Assert.Equal((40, 30, "Pump P-101"), (Assert.Single(final).EObj_id, final[0].Layer_id, final[0].d));
        Assert.True(dropped.Value);
        Assert.All(api.Requests, r => Assert.Equal(("#tt1", "V3Dad"), (r.Query["tempTableRef"], r.DbTarget)));
    }

    [Fact]
    public async Task Writes_send_the_row_activity_and_file()
    {
        api.Answer("api/Write/Row", 501);
        api.Answer("api/Write/AddActivity", 502);
        api.Answer("api/Write/File", 503);
        var tools = await api.Dispatcher(DbTarget.V6Dad);

        var row = await tools.Execute(new InsertRowTool(), new InsertRowInput(new ExportToApiRow { tagName = "P-101", layerName = "Mechanical", column_values = "id:5,12" }));
        // Only xoId, desc and aeActivityId (the fifth argument, 9) are checked on the wire, and
        // the call goes as a GET.
        var activity = await tools.Execute(new AddActivityTool(), new AddActivityInput(40, 638000000000000000, "Inspected", "ada", 9, 8, 11));
        var file = await tools.Execute(new InsertFileTool(), new InsertFileInput(new byte[] { 7, 8 }));

        Assert.Equal((501, 502, 503), (row.Value, activity.Value, file.Value));
        var rowBody = Newtonsoft.Json.Linq.JObject.Parse(api.Only("api/Write/Row").Body);
        // match_type is not set on the row, yet it is sent as an empty string.
        Assert.Equal(("P-101", "Mechanical", "", "id:5,12"), ((string)rowBody["tagName"]!, (string)rowBody["layerName"]!, (string)rowBody["match_type"]!, (string)rowBody["column_values"]!));
        var add = api.Only("api/Write/AddActivity");
        Assert.Equal(("GET", "40", "Inspected", "9"), (add.Method, add.Query["xoId"], add.Query["desc"], add.Query["aeActivityId"]));
        // The file bytes are uploaded as a multipart form.
        Assert.StartsWith("multipart/form-data", api.Only("api/Write/File").ContentType);
    }

    [Fact]
    public async Task An_object_id_of_zero_reads_nothing_and_a_null_id_list_builds_an_empty_sheet()
    {
        api.Answer("api/Spreadsheet/Build", 0);
        var tools = await api.Dispatcher(DbTarget.V3Dad);

        // An object id of 0 succeeds with a null value and sends nothing; the one recorded request
        // is the spreadsheet build.
        var none = await tools.Execute(new GetXObjTool(), new GetXObjInput(0));
        // A null id list is sent as the empty JSON array "[]".
        await tools.Execute(new BuildSpreadsheetTool(), new BuildSpreadsheetInput("#tt2", null!));

        Assert.True(none.Success);
        Assert.Null(none.Value);
        Assert.Equal("[]", Assert.Single(api.Requests).Body);
    }
}
