/*
 * Runs a ruleset on the server. ExecuteAsync takes the Activity Exchange pipeline and the scope
 * context from the tool context's services. It builds a run request from the ruleset id, the
 * current user and the scope's assets connection parameters, then posts it through
 * Ruleset_Run_POST against the V6 target. If the call info flags an exception, the result is a
 * failure carrying the server's messages and no error text. Otherwise the result is Ok, and its
 * Ran flag records whether a run payload came back.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;

namespace Telbevex.L4.Toolbox.AE.Tools.Activities;

/// <summary>
/// <c>ae.activities.run-ruleset</c> — a <see cref="ToolKind.Write"/> tool that runs a
/// ruleset through <c>Ruleset_Run_POST</c>, passing the scope's assets connection
/// parameters. It mutates server state, invalidates the pivot table, and is not
/// idempotent.
/// </summary>
public sealed class RunRulesetTool : IAETool<RunRulesetInput, RunRulesetResult>
{
    /// <inheritdoc />
    public string ToolId => "ae.activities.run-ruleset";

    /// <inheritdoc />
    public ToolKind Kind => ToolKind.Write;

    /// <inheritdoc />
    public bool IsIdempotent => false;

    /// <inheritdoc />
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];

    /// <inheritdoc />
    public bool InvalidatesPivotTable => true;

    /// <inheritdoc />
    public string BusyLabel(RunRulesetInput input) => $"Running '{input.RulesetDisplayName}'...";

    /// <inheritdoc />
    public async Task<AEToolResult<RunRulesetResult>> ExecuteAsync(RunRulesetInput input, ToolContext ctx, CancellationToken ct)
    {
        PipelineActivityExchange pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        IScopeContext scope = ctx.Services.Get<IScopeContext>();
        ActivityExchangeApiClient api = await pipe.ApiAsync();

        // DadParams may be null. Each assets field then falls back to an empty string, so the
        // request never carries null connection strings.
        GenericParams? assets = scope.DadParams;
        // WorldSourceKind is always sent empty, and the user id appears both in the body and in
        // the call arguments.
        Telbevex_L3_Operations_AE_RunRulesetInput request = new()
        {
            UserTelbevexId       = pipe.currentUser.id,
            RulesetId       = input.RulesetId,
            AssetsServer    = assets?.ServerName ?? string.Empty,
            AssetsDatabase  = assets?.DatabaseName ?? string.Empty,
            AssetsUser      = assets?.UserName ?? string.Empty,
            AssetsPassword  = assets?.Password ?? string.Empty,
            WorldSourceKind = string.Empty
        };
        Telbevex_Api_ActivityExchange_Infrastructure_Tuples_Tuple2_TrafficRouterCallInfo_RunRulesetOutput? outp =
            await api.Ruleset_Run_POSTAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
                Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6, request);

        // A null response or null Item1 is not treated as a failure here and goes on to the Ok
        // path.
        if (outp?.Item1?.ExceptionEncountered == true)
        {
            TrafficRouterCallInfo fail = new(ToolId) { exceptionEncountered = true };
            if (outp.Item1.Msgs is not null) foreach (string m in outp.Item1.Msgs) fail.msgs.Add(m);
            return AEToolResult<RunRulesetResult>.Failure(fail, null);
        }

        // A null response or missing payload yields Ran false and a null Summary, still reported
        // as Ok.
        RunRulesetResult result = new(Ran: outp?.Item2 is not null, Summary: outp?.Item2?.Summary);
        // The success result gets a fresh call info with no server messages.
        return AEToolResult<RunRulesetResult>.Ok(result, new TrafficRouterCallInfo(ToolId));
    }
}
