namespace Telbevex.L4.Toolbox.Core;

/// <summary>
/// Per-call context passed to <see cref="IAETool{TIn,TOut}.ExecuteAsync"/> by the dispatcher.
/// Tools receive what they need (Services for variable dependencies like AeConnection / EntityDad;
/// BusyHost for status updates) and stay ignorant of dispatcher internals.
/// Construct with object initializer: <c>new ToolContext { Busy = ..., CorrelationId = ..., Services = ... }</c>.
/// </summary>
public sealed class ToolContext
{
    /// <summary>
    /// Null when the dispatcher caller passed no busy host, so tools must null-check before use.
    /// </summary>
    public required IBusyHost Busy { get; init; }
    /// <summary>
    /// Same 32-hex-digit guid the dispatcher logs, so tool logs can be joined to dispatcher
    /// entries.
    /// </summary>
    public required string CorrelationId { get; init; }
    public required IToolServices Services { get; init; }
}
