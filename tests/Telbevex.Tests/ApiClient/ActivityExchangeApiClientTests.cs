/*
 * Checks the generated ActivityExchangeApiClient end to end against a local ToolApiHost, over the
 * handler chain a pipeline builds. It covers how query strings are formed, how a JSON body and a
 * per-call database target are sent, how a file answer is handed back, and when DbTargetHandler
 * stamps a target. Each test scripts a reply with Reply, calls the client, and inspects what the
 * host recorded in Requests.
 */
using Telbevex.Api.ActivityExchange.Client;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Tests.TelbevexTools;
using Xunit;
using DbTarget = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget;

namespace Telbevex.Tests.ApiClient;

/// <summary>
/// The generated API client against the ToolApiHost listener on 127.0.0.1, over the handler chain the 017
/// pipeline builds (DbTargetHandler over ApiDiagnosticsHandler).
/// </summary>
public sealed class ActivityExchangeApiClientTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test and disposes it afterwards, so each test has its
    /// own host and Requests never carries over between tests.
    /// </summary>
    private readonly ToolApiHost _api = new();

    public void Dispose() => _api.Dispose();

    /// <summary>
    /// DbTargetHandler is the outermost handler, so the pipeline target is applied before
    /// ApiDiagnosticsHandler and the real HttpClientHandler see the request.
    /// </summary>
    private ActivityExchangeApiClient Client(DbTarget pipelineTarget)
        => new(_api.BaseUrl, new HttpClient(new DbTargetHandler(pipelineTarget, new ApiDiagnosticsHandler(new HttpClientHandler()))));

    [Fact]
    public async Task Query_parameters_are_escaped_and_a_null_one_is_left_out()
    {
        _api.Reply("api/AccessRequest/Respond", 200, "{\"item1\":{\"caller\":\"srv\",\"exceptionEncountered\":false},\"item2\":{\"success\":true,\"newStatus\":3,\"newRole\":2}}");
        // The second argument is null, so proj_id is left out of the query entirely rather than
        // sent empty, and the other parameters keep their order.
        var reply = await Client(DbTarget.ActivityExchange).AccessRequest_Respond_POSTAsync(7, null, 9, 1234, 3, 2);
        var seen = Assert.Single(_api.Requests);

        Assert.Equal("POST", seen.Method);
        Assert.Equal("/api/AccessRequest/Respond?untrusted_user_id=7&teamTelbevex_id=9&relId=1234&newStatus=3&newRole=2", seen.Path + seen.RawQuery);
        Assert.Equal("srv", reply.Item1.Caller);
        Assert.Equal(3, reply.Item2.NewStatus);
    }

    [Fact]
    public async Task A_json_body_is_sent_and_the_per_call_target_wins_over_the_pipeline_one()
    {
        _api.Reply("api/Rel/Upsert", 200, "{\"item1\":{\"caller\":\"srv\"},\"item2\":{\"id\":55}}");
        var body = new Telbevex_L3_Operations_RelUpsertInput { ParentId = 10, ChildId = 20, RelTypeId = 37, Seq = 1, UserTelbevexId = 7 };
        // V6 is passed as the per-call target while the pipeline's target is ActivityExchange, and
        // the host records V6.
        var reply = await Client(DbTarget.ActivityExchange).Rel_Upsert_POSTAsync(7, 1, 2, DbTarget.V6, body);
        var seen = Assert.Single(_api.Requests);

        Assert.Equal("/api/Rel/Upsert?untrusted_user_id=7&proj_id=1&teamTelbevex_id=2", seen.Path + seen.RawQuery);
        Assert.Equal("V6", seen.DbTarget);
        // The body is checked by parsing, so property order and spacing don't matter, and the sent
        // JSON uses camelCase names such as parentId.
        var sent = Newtonsoft.Json.Linq.JObject.Parse(seen.Body);
        Assert.Equal(10, (int)sent["parentId"]!);
        Assert.Equal(37, (int)sent["relTypeId"]!);
        Assert.Equal(55, reply.Item2.Id);
    }

    [Fact]
    public async Task A_file_answer_hands_over_the_stream_and_headers()
    {
        var bytes = new byte[] { 1, 2, 3, 4, 5 };
        // The reply carries raw bytes and a Content-Disposition header, which must come through in
        // the file's Headers.
        _api.Reply("api/AEFile/Get", 200, bytes, "application/octet-stream", ("Content-Disposition", "attachment; filename=\"model.glb\""));
        // The file result is disposable and is released by using once its stream has been copied.
        using var file = await Client(DbTarget.V6).AEFile_Get_GETAsync(88, 7, 1, 2, DbTarget.DB_NONE);
        var seen = Assert.Single(_api.Requests);
        using var copy = new MemoryStream();
        await file.Stream.CopyToAsync(copy);

        Assert.Equal("/api/AEFile/Get?blobFileObjId=88&untrusted_user_id=7&proj_id=1&teamTelbevex_id=2", seen.Path + seen.RawQuery);
        Assert.Equal(bytes, copy.ToArray());
        // Headers maps each name to several values, so the values are joined before searching for
        // the file name.
        Assert.Contains("model.glb", string.Join(";", file.Headers["Content-Disposition"]));
    }

    [Fact]
    public async Task DbTargetHandler_stamps_the_pipeline_target_unless_it_is_DB_NONE()
    {
        _api.Reply("api/AccessRequest/Respond", 200, "{\"item1\":{},\"item2\":{}}");
        // This method takes no per-call target, so the recorded V6Dad can only come from the
        // pipeline's handler.
        await Client(DbTarget.V6Dad).AccessRequest_Respond_POSTAsync(7, 1, 2, 3, 4, 5);
        Assert.Equal("V6Dad", Assert.Single(_api.Requests).DbTarget);

        // With DB_NONE as the pipeline target, the handler adds nothing, so the second recorded
        // request has a null DbTarget.
        await Client(DbTarget.DB_NONE).AccessRequest_Respond_POSTAsync(7, 1, 2, 3, 4, 5);
        Assert.Null(_api.Requests[1].DbTarget);
    }
}
