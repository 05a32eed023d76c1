/*
 * Builds a harness that runs tools through a ToolDispatcher whose host callbacks all come back to
 * the harness. The harness acts as notification sink, diagnostics, confirmer and
 * pivot-invalidation handler, writing toasts, exceptions, prompts and invalidations to Log as
 * text. Three pipelines, one per database target, point at a local ToolApiHost. A test scripts
 * replies with Answer, runs a tool with Run, then reads Requests or Only. TestScope supplies the
 * scope the tools read, as settable values with fixed starting ids.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.L4.Toolbox.Core;
using Telbevex.Tests.TelbevexTools;
using Xunit;

namespace Telbevex.Tests.AeTools;

/// <summary>
/// The 014 tools as the desktop joins them: a ToolDispatcher (011) over ToolServices holding 017
/// pipelines (simulator-key scheme, as in Session/PipelineChainTests) whose client calls the
/// ToolApiHost listener on 127.0.0.1.
/// </summary>
public sealed class AeHarness : IDisposable, INotificationSink, IToolDiagnostics, IDestructiveActionConfirm, IPostInvalidationHandler
{
    /// <summary>
    /// The host is created by the field initialiser, which runs before the constructor body, so its
    /// BaseUrl is ready when the pipelines are built.
    /// </summary>
    public readonly ToolApiHost Api = new();
    public List<ToolApiHost.Sent> Requests => Api.Requests;
    public readonly List<string> Log = new();
    /// <summary>
    /// AskAsync returns this value, so setting it to false makes every confirmation prompt answer
    /// no.
    /// </summary>
    public bool ConfirmAnswer = true;
    public readonly ToolServices Services = new();
    public readonly ToolDispatcher Dispatcher;
    public readonly PipelineActivityExchange Ae, Master, World;
    public readonly TestScope Scope = new();

    /// <summary>
    /// With withPipelines false, the three pipelines are still built but left out of Services, and
    /// only the scope is registered.
    /// </summary>
    public AeHarness(bool withPipelines = true)
    {
        Ae = Pipe(Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6, Api.BaseUrl);
        Master = Pipe(Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange, Api.BaseUrl);
        World = Pipe(Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6Dad, Api.BaseUrl);
        if (withPipelines)
        {
            // Ae and World are registered wrapped in AeApiPipeline and DadApiPipeline, while
            // Master is registered as it is.
            Services.Register(new AeApiPipeline(Ae));
            Services.Register(Master);
            Services.Register(new DadApiPipeline(World));
        }
        Services.Register<IScopeContext>(Scope);
        // The harness fills four of the five dispatcher arguments, so every callback from a tool
        // run lands in this class.
        Dispatcher = new ToolDispatcher(this, this, Services, this, this);
    }

    private static PipelineActivityExchange Pipe(Telbevex_Api_ActivityExchange_Infrastructure_DbTarget target, string baseUrl)
    {
        // The pipeline gets user 5 and the values 7 and 9, the same numbers TestScope starts with
        // for its user, project and Telbevex team. Its simulator-key login is aimed at the local
        // host.
        var pipe = new PipelineActivityExchange(target, PipelineBase.AuthMethods.AzureB2CWithMSAL, PipelineBase.ConnMethods.API,
            false, null, new User { id = 5 }, 7, 9) { AuthApi = baseUrl, SimulatorApiKey = "sim" };
        // The async initialisation is blocked on here, because a constructor cannot await it.
        pipe.InitialiseForSimulatorKeyAsync().GetAwaiter().GetResult();
        return pipe;
    }

    /// <summary>Answer for <c>/api/{route}</c>: <c>{"item1":{},"item2":payload}</c>.</summary>
    public void Answer(string route, string payloadJson, string callinfoJson = "{}") =>
        Api.Reply("api/" + route, 200, $"{{\"item1\":{callinfoJson},\"item2\":{payloadJson}}}");

    /// <summary>
    /// The route is given without the api/ prefix, as with Answer, and the prefix is added before
    /// the lookup.
    /// </summary>
    public ToolApiHost.Sent Only(string route) => Api.Only("api/" + route);

    public Task<AEToolResult<TOut?>> Run<TIn, TOut>(IAETool<TIn, TOut> tool, TIn input) => Dispatcher.Execute(tool, input);

    public void Dispose() => Api.Dispose();

    /// <summary>
    /// The caption is left out of the Log line, so assertions match on the category and content
    /// alone.
    /// </summary>
    public void Notify(string caption, string content, NotificationCategory category) => Log.Add($"toast {category} {content}");
    /// <summary>
    /// Start and result logging do nothing, and only exceptions are written to Log.
    /// </summary>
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
    /// <summary>
    /// Each TestScope makes its own new temporary subdirectory when it is constructed.
    /// </summary>
    public string TempDirectory { get; } = Directory.CreateTempSubdirectory("aetools").FullName;
    public GenericParams DadParams { get; set; } = new GenericParams();
}
