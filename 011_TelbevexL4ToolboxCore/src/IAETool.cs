namespace Telbevex.L4.Toolbox.Core;

using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// One AE maintenance operation. Generic over input and output DTOs. The <see cref="ToolDispatcher"/>
/// wraps every Execute with busy state, dispatcher + CallInfo logging, error toasting, and
/// post-invalidation notification — tools own only their actual work.
///
/// Tools are condition-free: residual conditions (network down, missing DB permission) become an
/// Error category inside the returned <see cref="TrafficRouterCallInfo"/>, not an exception.
/// </summary>
public interface IAETool<TIn, TOut>
{
    /// <summary>
    /// Used as the log key and confirm id. The dispatcher appends "#invalidation" to it for
    /// refresh-failure logs.
    /// </summary>
    string ToolId { get; }
    ToolKind Kind { get; }
    bool IsIdempotent { get; }

    /// <summary>
    /// Called before ExecuteAsync only when the caller passed a busy host.
    /// </summary>
    string BusyLabel(TIn input);

    /// <summary>
    /// Exceptions are still caught by the dispatcher, logged, toasted unless silent, and turned
    /// into a Failure.
    /// </summary>
    Task<AEToolResult<TOut>> ExecuteAsync(TIn input, ToolContext ctx, CancellationToken ct);

    /// <summary>
    /// Required pipelines for this tool. Dispatcher verifies all are registered before Execute.
    /// </summary>
    Type[] RequiresPipelines => Array.Empty<Type>();

    /// <summary>If true, dispatcher fires PivotTable-refresh post-invalidation on success.</summary>
    bool InvalidatesPivotTable => false;

    /// <summary>Optional free-form tags. Non-domain free text only - reasons, such as reactivation reasons.</summary>
    string[] Tags => Array.Empty<string>();

    /// <summary>Confirm prompt shown to the user for Kind==Destructive. Null = no prompt.</summary>
    string? ConfirmPrompt(TIn input) => null;
}
