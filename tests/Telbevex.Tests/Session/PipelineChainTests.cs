/*
 * Builds PipelineActivityExchange objects aimed at a ToolApiHost and calls one generated endpoint
 * through them, then reads the request the host recorded. A simulator key or a signed-in MSAL
 * result decides the auth header, and the DbTarget is sent as a header. A problem+json error comes
 * back as an ApiException, along with a trace line from the diagnostics handler.
 */
using System.Diagnostics;
using Microsoft.Identity.Client;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.MSALInterop;
using Telbevex.Tests.TelbevexTools;
using Xunit;
using DbTarget = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget;

namespace Telbevex.Tests.Session;

/// <summary>
/// A pipeline's client calls a listener on 127.0.0.1 through the whole handler chain
/// (auth handler, DbTargetHandler, ApiDiagnosticsHandler).
/// </summary>
[Collection("MSAL token cache")]
public class PipelineChainTests : IDisposable
{
    private const string Route = "api/Wbs/WorkPackageActivityIds";
    /// <summary>
    /// Each test instance owns its host, which is disposed together with the instance.
    /// </summary>
    private readonly ToolApiHost api = new();

    public void Dispose() => api.Dispose();

    /// <summary>
    /// 7 and 9 are constructor arguments, and 7 comes back as proj_id in the query string. AuthApi
    /// points the client at the host's base URL.
    /// </summary>
    private PipelineActivityExchange Pipe(DbTarget target) =>
        new(target, PipelineBase.AuthMethods.AzureB2CWithMSAL, PipelineBase.ConnMethods.API, false, null, null, 7, 9) { AuthApi = api.BaseUrl };

    [Fact]
    public async Task Simulator_pipeline_sends_key_and_target_and_reads_the_answer()
    {
        var pipe = Pipe(DbTarget.V6);
        // Until a simulator key is set, both getting the client and the simulator sign-in throw.
        await Assert.ThrowsAsync<InvalidOperationException>(() => pipe.ApiAsync());
        await Assert.ThrowsAsync<InvalidOperationException>(() => pipe.InitialiseForSimulatorKeyAsync());

        pipe.SimulatorApiKey = "sim-key";
        await pipe.InitialiseForSimulatorKeyAsync();
        Assert.True(pipe.IsSignedIn);

        api.Reply(Route, 200, "{\"item1\":{},\"item2\":[4,5]}");
        var result = await (await pipe.ApiAsync()).Wbs_WorkPackageActivityIds_GETAsync(1, pipe.proj_id, pipe.teamTelbevex_id, 3, "a");
        var req = api.Only(Route);

        Assert.Equal(new[] { 4, 5 }, result.Item2);
        // With a simulator key, the key is sent as X-Simulator-Key and no Authorization header is
        // sent. The target is sent by its enum name.
        Assert.Equal("sim-key", req.Headers["X-Simulator-Key"]);
        Assert.Equal("V6", req.Headers["X-DB-Target"]);
        Assert.Null(req.Headers["Authorization"]);
        Assert.False(string.IsNullOrEmpty(req.Headers["User-Agent"]));
        Assert.Contains("proj_id=7", req.RawQuery);
    }

    [Fact]
    public async Task Signed_in_pipeline_sends_the_bearer_token()
    {
        var auth = new TestAuth(Auth.AppContext.DesktopClient_AE, "");
        var token = TestAuth.Jwt("{\"oid\":\"o\",\"emails\":[\"a@x.test\"]}");
        // The access token is the first constructor argument, and the result stays valid for an
        // hour from now.
        auth.authResult = new AuthenticationResult(token, false, "u", DateTimeOffset.UtcNow.AddHours(1), DateTimeOffset.UtcNow.AddHours(1),
            "t", null, null, new[] { "s" }, Guid.Empty);
        var pipe = Pipe(DbTarget.V3Dad);
        pipe.auth = auth;

        api.Reply(Route, 200, "{\"item2\":[]}");
        await (await pipe.ApiAsync()).Wbs_WorkPackageActivityIds_GETAsync(1, 7, 9, 3, null);
        var req = api.Only(Route);

        Assert.Equal("Bearer " + token, req.Headers["Authorization"]);
        Assert.Equal("V3Dad", req.Headers["X-DB-Target"]);
        // When signed in through auth, the bearer token is sent and no simulator key header is
        // sent.
        Assert.Null(req.Headers["X-Simulator-Key"]);
    }

    [Fact]
    public async Task Non_success_answer_is_raised_with_its_status_and_logged()
    {
        var log = new StringWriter();
        var trace = new TextWriterTraceListener(log);
        // The diagnostics handler writes through Trace, so a listener on a StringWriter captures
        // its lines. The finally block removes the listener so that later tests stop writing into
        // it.
        Trace.Listeners.Add(trace);
        try
        {
            var pipe = Pipe(DbTarget.ActivityExchange);
            pipe.SimulatorApiKey = "k";
            await pipe.InitialiseForSimulatorKeyAsync();

            api.Reply(Route, 500, "{\"title\":\"boom\",\"detail\":\"db down\",\"status\":500}", "application/problem+json");
            var ex = await Assert.ThrowsAsync<ApiException<ProblemDetails>>(async () =>
                await (await pipe.ApiAsync()).Wbs_WorkPackageActivityIds_GETAsync(1, 7, 9, 3, null));

            Assert.Equal(500, ex.StatusCode);
            Assert.Equal("db down", ex.Result.Detail);
            // The listener is flushed before the text is read, so any buffered trace output is in
            // the writer.
            trace.Flush();
            Assert.Contains($"[ApiDiag] GET {api.BaseUrl}api/Wbs/WorkPackageActivityIds", log.ToString());
            Assert.Contains("db down", log.ToString());
        }
        finally
        {
            Trace.Listeners.Remove(trace);
        }
    }
}
