using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.L4.Toolbox.Core;
using Xunit;

namespace Telbevex.Tests.AeTools;

/// <summary>
/// The 014 tools as the desktop joins them: a ToolDispatcher (011) over ToolServices holding 017
/// pipelines (simulator-key scheme, as in Session/PipelineChainTests) whose client calls an
/// HttpListener on 127.0.0.1. The listener answers each path with the JSON set for it and records
/// every request.
/// </summary>
public sealed class AeHarness : IDisposable, INotificationSink, IToolDiagnostics, IDestructiveActionConfirm, IPostInvalidationHandler
{
    public sealed record Seen(string Method, string Path, string Query, string? DbTarget, string Body);

    private readonly HttpListener listener = new();
    public readonly ConcurrentDictionary<string, string> Answers = new();
    public readonly ConcurrentQueue<Seen> Requests = new();
    public readonly List<string> Log = new();
    public bool ConfirmAnswer = true;
    public readonly ToolServices Services = new();
    public readonly ToolDispatcher Dispatcher;
    public readonly PipelineActivityExchange Ae, Master, World;
    public readonly TestScope Scope = new();

    public AeHarness(bool withPipelines = true)
    {
        AppPaths.AppRootDirectory_set(Path.Combine(Path.GetTempPath(), "telbevex-tests"));
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string baseUrl = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(baseUrl);
        listener.Start();
        _ = Serve();

        Ae = Pipe(Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6, baseUrl);
        Master = Pipe(Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange, baseUrl);
        World = Pipe(Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6Dad, baseUrl);
        if (withPipelines)
        {
            Services.Register(new AeApiPipeline(Ae));
            Services.Register(Master);
            Services.Register(new DadApiPipeline(World));
        }
        Services.Register<IScopeContext>(Scope);
        Dispatcher = new ToolDispatcher(this, this, Services, this, this);
    }

    private static PipelineActivityExchange Pipe(Telbevex_Api_ActivityExchange_Infrastructure_DbTarget target, string baseUrl)
    {
        var pipe = new PipelineActivityExchange(target, PipelineBase.AuthMethods.AzureB2CWithMSAL, PipelineBase.ConnMethods.API,
            false, null, new User { id = 5 }, 7, 9) { AuthApi = baseUrl, SimulatorApiKey = "sim" };
        pipe.InitialiseForSimulatorKeyAsync().GetAwaiter().GetResult();
        return pipe;
    }

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await listener.GetContextAsync(); } catch { return; }
            using var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8);
            string path = ctx.Request.Url!.AbsolutePath;
            Requests.Enqueue(new Seen(ctx.Request.HttpMethod, path, ctx.Request.Url.Query, ctx.Request.Headers["X-DB-Target"], await reader.ReadToEndAsync()));
            bool known = Answers.TryGetValue(path, out var json);
            ctx.Response.StatusCode = known ? 200 : 404;
            ctx.Response.ContentType = "application/json";
            var bytes = Encoding.UTF8.GetBytes(json ?? "{}");
            await ctx.Response.OutputStream.WriteAsync(bytes);
            ctx.Response.Close();
        }
    }

    /// <summary>Answer for <c>/api/{route}</c>: <c>{"item1":{},"item2":payload}</c>.</summary>
    public void Answer(string route, string payloadJson, string callinfoJson = "{}") =>
        Answers["/api/" + route] = $"{{\"item1\":{callinfoJson},\"item2\":{payloadJson}}}";

    public Seen Only(string route) => Assert.Single(Requests, r => r.Path == "/api/" + route);

    public Task<AEToolResult<TOut?>> Run<TIn, TOut>(IAETool<TIn, TOut> tool, TIn input) => Dispatcher.Execute(tool, input);

    public void Dispose() => listener.Close();

    public void Notify(string caption, string content, NotificationCategory category) => Log.Add($"toast {category} {content}");
    public void LogStart(string toolId, string correlationId) { }
    public void LogResult(string toolId, string correlationId, TimeSpan elapsed, TrafficRouterCallInfo callinfo) { }
    public void LogException(string toolId, string correlationId, TimeSpan elapsed, Exception ex) => Log.Add($"exception {ex.Message}");
    public Task<bool> AskAsync(string toolId, string prompt) { Log.Add($"ask {prompt}"); return Task.FromResult(ConfirmAnswer); }
    public Task OnPivotTableInvalidatedAsync(string sourceToolId) { Log.Add($"invalidate {sourceToolId}"); return Task.CompletedTask; }
}

/// <summary>The host's scope (the desktop's DesktopScopeContext), as plain settable values.</summary>
public sealed class TestScope : IScopeContext
{
    public Project Project { get; set; } = new Project { id = 7 };
    public Team? TeamAE { get; set; } = new Team { id = 31 };
    public Team TeamTelbevex { get; set; } = new Team { id = 9 };
    public User CurrentUser { get; set; } = new User { id = 5 };
    public TelbevexConstants.TelbevexRoles CurrentRole { get; set; } = TelbevexConstants.TelbevexRoles.PC;
    public PivotTree? ScopedToPivotTree { get; set; }
    public PivotTreeFilter? CurrentPivotTreeFilter { get; set; }
    public List<PivotNode_VM> ScopedToPivotTreeNodes { get; } = new();
    public ClientAssetProjectTeamUser? Captu { get; set; }
    public Project? ProjectAE { get; set; }
    public string TempDirectory { get; } = Directory.CreateTempSubdirectory("aetools").FullName;
    public GenericParams DadParams { get; set; } = new GenericParams();
}
