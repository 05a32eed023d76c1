using System.Net;
using System.Net.Sockets;
using System.Text;
using Telbevex.Api.ActivityExchange.Client;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Xunit;
using DbTarget = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget;

namespace Telbevex.Tests.ApiClient;

/// <summary>
/// The generated API client against an HttpListener on 127.0.0.1, over the handler chain the 017
/// pipeline builds (DbTargetHandler over ApiDiagnosticsHandler).
/// </summary>
public sealed class ActivityExchangeApiClientTests : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly string _baseUrl;

    public ActivityExchangeApiClientTests()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _baseUrl = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(_baseUrl);
        _listener.Start();
    }

    public void Dispose() => _listener.Close();

    private sealed record Seen(string Method, string PathAndQuery, string? DbTarget, string Body);

    /// <summary>Answers the next request with the given status, content type and body.</summary>
    private async Task<Seen> AnswerAsync(int status, string contentType, byte[] body)
    {
        var ctx = await _listener.GetContextAsync();
        using var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8);
        var seen = new Seen(ctx.Request.HttpMethod, ctx.Request.Url!.PathAndQuery, ctx.Request.Headers["X-DB-Target"], await reader.ReadToEndAsync());
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = contentType;
        if (status == 200 && contentType == "application/octet-stream")
            ctx.Response.AddHeader("Content-Disposition", "attachment; filename=\"model.glb\"");
        await ctx.Response.OutputStream.WriteAsync(body);
        ctx.Response.Close();
        return seen;
    }

    private Task<Seen> AnswerJsonAsync(int status, string json, string contentType = "application/json")
        => AnswerAsync(status, contentType, Encoding.UTF8.GetBytes(json));

    private ActivityExchangeApiClient Client(DbTarget pipelineTarget)
        => new(_baseUrl, new HttpClient(new DbTargetHandler(pipelineTarget, new ApiDiagnosticsHandler(new HttpClientHandler()))));

    [Fact]
    public async Task Query_parameters_are_escaped_and_a_null_one_is_left_out()
    {
        var server = AnswerJsonAsync(200, "{\"item1\":{\"caller\":\"srv\",\"exceptionEncountered\":false},\"item2\":{\"success\":true,\"newStatus\":3,\"newRole\":2}}");
        var reply = await Client(DbTarget.ActivityExchange).AccessRequest_Respond_POSTAsync(7, null, 9, 1234, 3, 2);
        var seen = await server;

        Assert.Equal("POST", seen.Method);
        Assert.Equal("/api/AccessRequest/Respond?untrusted_user_id=7&teamTelbevex_id=9&relId=1234&newStatus=3&newRole=2", seen.PathAndQuery);
        Assert.Equal("srv", reply.Item1.Caller);
        Assert.Equal(3, reply.Item2.NewStatus);
    }

    [Fact]
    public async Task A_json_body_is_sent_and_the_per_call_target_wins_over_the_pipeline_one()
    {
        var server = AnswerJsonAsync(200, "{\"item1\":{\"caller\":\"srv\"},\"item2\":{\"id\":55}}");
        var body = new Telbevex_L3_Operations_RelUpsertInput { ParentId = 10, ChildId = 20, RelTypeId = 37, Seq = 1, UserTelbevexId = 7 };
        var reply = await Client(DbTarget.ActivityExchange).Rel_Upsert_POSTAsync(7, 1, 2, DbTarget.V6, body);
        var seen = await server;

        Assert.Equal("/api/Rel/Upsert?untrusted_user_id=7&proj_id=1&teamTelbevex_id=2", seen.PathAndQuery);
        Assert.Equal("V6", seen.DbTarget);
        var sent = Newtonsoft.Json.Linq.JObject.Parse(seen.Body);
        Assert.Equal(10, (int)sent["parentId"]!);
        Assert.Equal(37, (int)sent["relTypeId"]!);
        Assert.Equal(55, reply.Item2.Id);
    }

    [Fact]
    public async Task A_file_answer_hands_over_the_stream_and_headers()
    {
        var bytes = new byte[] { 1, 2, 3, 4, 5 };
        var server = AnswerAsync(200, "application/octet-stream", bytes);
        using var file = await Client(DbTarget.V6).AEFile_Get_GETAsync(88, 7, 1, 2, DbTarget.DB_NONE);
        var seen = await server;
        using var copy = new MemoryStream();
        await file.Stream.CopyToAsync(copy);

        Assert.Equal("/api/AEFile/Get?blobFileObjId=88&untrusted_user_id=7&proj_id=1&teamTelbevex_id=2", seen.PathAndQuery);
        Assert.Equal(bytes, copy.ToArray());
        Assert.Contains("model.glb", string.Join(";", file.Headers["Content-Disposition"]));
    }

    [Fact]
    public async Task An_error_status_raises_ApiException_with_the_problem_detail()
    {
        var server = AnswerJsonAsync(403, "{\"title\":\"Forbidden\",\"detail\":\"Not your file.\"}", "application/problem+json");
        var ex = await Assert.ThrowsAsync<ApiException<ProblemDetails>>(() => Client(DbTarget.V6).AEFile_Get_GETAsync(88, 7, 1, 2, DbTarget.V6));
        await server;

        Assert.Equal(403, ex.StatusCode);
        Assert.Equal("Not your file.", ex.Result.Detail);
    }

    [Fact]
    public async Task DbTargetHandler_stamps_the_pipeline_target_unless_it_is_DB_NONE()
    {
        var first = AnswerJsonAsync(200, "{\"item1\":{},\"item2\":{}}");
        await Client(DbTarget.V6Dad).AccessRequest_Respond_POSTAsync(7, 1, 2, 3, 4, 5);
        Assert.Equal("V6Dad", (await first).DbTarget);

        var second = AnswerJsonAsync(200, "{\"item1\":{},\"item2\":{}}");
        await Client(DbTarget.DB_NONE).AccessRequest_Respond_POSTAsync(7, 1, 2, 3, 4, 5);
        Assert.Null((await second).DbTarget);
    }
}
