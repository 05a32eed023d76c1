/*
 * Runs an HttpListener on a free loopback port, with a background loop that records every request
 * and answers it from a table keyed by path. A test queues answers with Answer or Reply before the
 * call that triggers the request, then inspects Requests or uses Only. Dispatcher builds a
 * pipeline whose AuthApi is this host's BaseUrl, so every call the tools make comes back here. The
 * host is also the notification sink and the diagnostics for that dispatcher. Toasts collects the
 * notifications, and the log hooks do nothing.
 */
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using Xunit;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using DbTarget = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget;

namespace Telbevex.Tests.TelbevexTools;

/// <summary>
/// The API on 127.0.0.1 for the HTTP tests: answers each request with the reply set for its path
/// (404 "{}" for any other), keeps what was sent, and joins a simulator-key pipeline pointed at it to a
/// ToolDispatcher, registered as the desktop's DesktopToolServices hands it out.
/// </summary>
public sealed class ToolApiHost : IDisposable, INotificationSink, IToolDiagnostics
{
    /// <summary>
    /// Query and Headers are the listener's own collections for the request, kept as the record's
    /// values.
    /// </summary>
    public sealed record Sent(string Method, string Path, string RawQuery, NameValueCollection Query,
        NameValueCollection Headers, string ContentType, string Body)
    {
        /// <summary>
        /// The NameValueCollection indexer returns null when the request did not carry the header.
        /// </summary>
        public string? DbTarget => Headers["X-DB-Target"];
        public string? SimulatorKey => Headers["X-Simulator-Key"];
    }

    private readonly HttpListener listener = new();
    /// <summary>
    /// Keys are paths without the leading slash, such as "Ude/Create". Registering the same path
    /// again replaces the earlier answer.
    /// </summary>
    private readonly Dictionary<string, (int Status, string ContentType, byte[] Body, (string Name, string Value)[] Headers)> answers = new();
    public readonly List<Sent> Requests = new();
    public readonly List<string> Toasts = new();
    public string BaseUrl { get; }

    public ToolApiHost()
    {
        AppPaths.AppRootDirectory_set(Path.Combine(Path.GetTempPath(), "telbevex-tests"));
        // Binding to port 0 makes the operating system choose a free port. The probe is stopped at
        // once so that the HttpListener can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        BaseUrl = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(BaseUrl);
        listener.Start();
        // The loop runs in the background until Dispose closes the listener. Its task is not
        // awaited.
        _ = Serve();
    }

    /// <summary>Queues the answer <c>{item1: callinfo, item2}</c> for a path such as "api/Users/Load".</summary>
    public void Answer(string path, object? item2, object? callinfo = null, int status = 200) =>
        Reply(path, status, JsonConvert.SerializeObject(new { item1 = callinfo ?? new { }, item2 }));

    public void Reply(string path, int status, string body, string contentType = "application/json") =>
        Reply(path, status, System.Text.Encoding.UTF8.GetBytes(body), contentType);

    public void Reply(string path, int status, byte[] body, string contentType, params (string Name, string Value)[] headers) =>
        answers[path] = (status, contentType, body, headers);

    /// <summary>
    /// Recorded paths keep their leading slash, so one is added here. The assertion fails unless
    /// exactly one request hit the path, and that request is returned.
    /// </summary>
    public Sent Only(string path) => Assert.Single(Requests, r => r.Path == "/" + path);

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            // Once Dispose closes the listener, GetContextAsync throws, and returning here ends
            // the loop.
            try { ctx = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            var req = ctx.Request;
            var body = await new StreamReader(req.InputStream).ReadToEndAsync();
            var path = req.Url!.AbsolutePath;
            // The serve loop adds to the list under a lock on it.
            lock (Requests)
                Requests.Add(new Sent(req.HttpMethod, path, req.Url.Query, req.QueryString, req.Headers, req.ContentType ?? "", body));
            // "/Ude/Create" is looked up as "Ude/Create". A path with no answer gets status 404
            // with body "{}" and no extra headers.
            var (status, contentType, bytes, headers) = answers.TryGetValue(path.TrimStart('/'), out var a) ? a : (404, "application/json", "{}"u8.ToArray(), []);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            foreach (var (name, value) in headers)
                ctx.Response.AddHeader(name, value);
            await ctx.Response.OutputStream.WriteAsync(bytes);
            // The response reaches the client only once it is closed.
            ctx.Response.Close();
        }
    }

    /// <summary>A signed-in (simulator key) pipeline for user 7, project 11, team 13; world tools reach it as DadApiPipeline.</summary>
    public async Task<ToolDispatcher> Dispatcher(DbTarget target = DbTarget.ActivityExchange)
    {
        // User 7, project 11 and team 13 are fixed, and SimulatorApiKey is "sim-key".
        var pipe = new PipelineActivityExchange(target, PipelineBase.AuthMethods.AzureB2CWithMSAL, PipelineBase.ConnMethods.API,
            false, null, new User { id = 7 }, 11, 13) { AuthApi = BaseUrl, SimulatorApiKey = "sim-key" };
        // The simulator-key setup has to finish before the pipeline is handed to the services.
        await pipe.InitialiseForSimulatorKeyAsync();
        // The pipeline is registered twice: once as itself and once wrapped as DadApiPipeline.
        var services = new ToolServices().Register(pipe).Register(new DadApiPipeline(pipe));
        return new ToolDispatcher(this, this, services);
    }

    /// <summary>
    /// The caption is dropped. A success toast "Done" is recorded as "Success: Done".
    /// </summary>
    public void Notify(string caption, string content, NotificationCategory category) => Toasts.Add($"{category}: {content}");
    public void LogStart(string toolId, string correlationId) { }
    public void LogResult(string toolId, string correlationId, TimeSpan elapsed, TrafficRouterCallInfo callinfo) { }
    public void LogException(string toolId, string correlationId, TimeSpan elapsed, Exception ex) { }

    public void Dispose() => listener.Close();
}
