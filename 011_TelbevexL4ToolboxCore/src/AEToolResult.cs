namespace Telbevex.L4.Toolbox.Core;

using Telbevex.Base;

/// <summary>
/// Uniform result envelope for all AE tools. <see cref="TrafficRouterCallInfo"/> is auto-stamped
/// by the dispatcher and always returned, success or failure. <see cref="UserMessage"/> is
/// formatted by the tool or dispatcher for direct display in a notification or modal.
/// Generic over <typeparamref name="T"/>:
/// - <c>AEToolResult&lt;Project&gt;</c> for lookups
/// - <c>AEToolResult&lt;int&gt;</c> for affected-row counts
/// - <c>AEToolResult&lt;System.Data.DataTable&gt;</c> for SELECTs requiring a grid summary
/// - <c>AEToolResult&lt;Unit&gt;</c> for write / destructive paths
/// </summary>
public sealed record AEToolResult<T>(
    bool Success,
    T? Value,
    TrafficRouterCallInfo Callinfo,
    string? UserMessage = null)
{
    /// <summary>
    /// UserMessage stays null on success, so the dispatcher has no error text to show.
    /// </summary>
    public static AEToolResult<T> Ok(T value, TrafficRouterCallInfo callinfo)
        => new(true, value, callinfo, null);

    /// <summary>
    /// Value is default, which is null for reference types and zero for ints, so callers must check
    /// Success first.
    /// </summary>
    public static AEToolResult<T> Failure(TrafficRouterCallInfo callinfo, string? userMessage = null)
        => new(false, default, callinfo, userMessage);
}
