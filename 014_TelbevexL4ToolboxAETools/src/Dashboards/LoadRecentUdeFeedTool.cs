using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;

namespace Telbevex.L4.Toolbox.AE.Tools.Dashboards;
/// <summary>
/// Tool input for <see cref="LoadRecentUdeFeedTool"/>.
/// </summary>
/// <param name="TempTableRef">Optional temp-table reference.</param>
/// <param name="MaxCount">Maximum number of UDE events to return.</param>
/// <param name="TeamAEId">Optional AE team id; 0 = every AE team.</param>
/// <param name="FilterToActionable">When true, restrict to events with at least one actionable activity.</param>
public sealed record LoadRecentUdeFeedInput(
    string TempTableRef,
    int MaxCount,
    int TeamAEId,
    bool FilterToActionable = false);

/// <summary>
/// Tool output for <see cref="LoadRecentUdeFeedTool"/>. One element per UDE event in feed order.
/// </summary>
/// <param name="UdeId">Unique user → activity event id.</param>
/// <param name="UserTelbevexId">Telbevex user id who generated the event.</param>
/// <param name="Username">User account name.</param>
/// <param name="ChangeDateTime">Timestamp of the change.</param>
/// <param name="ChangeTicks">Raw <c>DateTime.Ticks</c> of the change.</param>
/// <param name="TeamAeId">AE team id referenced by the event.</param>
/// <param name="TeamAeName">AE team display name.</param>
/// <param name="Comment">Comment attached to the change, if any.</param>
/// <param name="StateBefore">State before the change, if any.</param>
/// <param name="StateAfter">State after the change, if any.</param>
/// <param name="SystemComment">System comment attached to the change, if any.</param>
/// <param name="ActivityCount">Total activities referenced by the event.</param>
/// <param name="ActivityCountInScope">Activities within the caller's team scope.</param>
/// <param name="ActionableCount">Activities the caller is permitted to act on.</param>
/// <param name="ActivityId">Singleton activity id, if <see cref="ActivityCount"/> == 1.</param>
/// <param name="ActivityName">Singleton activity name, if <see cref="ActivityCount"/> == 1.</param>
/// <param name="IsRead">True if the authenticated viewer already marked this event read.</param>
public sealed record RecentUdeFeedItem(
    int UdeId,
    int UserTelbevexId,
    string Username,
    DateTime? ChangeDateTime,
    long? ChangeTicks,
    int? TeamAeId,
    string? TeamAeName,
    string? Comment,
    string? StateBefore,
    string? StateAfter,
    string? SystemComment,
    int ActivityCount,
    int ActivityCountInScope,
    int ActionableCount,
    int? ActivityId,
    string? ActivityName,
    bool IsRead);

/// <summary>
/// Loads the recent activity feed via <c>Ude_Feed_GET</c>.
/// </summary>
public sealed class LoadRecentUdeFeedTool : IAETool<LoadRecentUdeFeedInput, List<RecentUdeFeedItem>>
{
    /// <inheritdoc />
    public string ToolId => "ae.dashboards.recent-ude-feed.load";
    /// <inheritdoc />
    public ToolKind Kind => ToolKind.Read;
    /// <inheritdoc />
    public bool IsIdempotent => true;
    /// <inheritdoc />
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];

    /// <inheritdoc />
    public string BusyLabel(LoadRecentUdeFeedInput _) => "Loading recent activity...";

    /// <inheritdoc />
    public async Task<AEToolResult<List<RecentUdeFeedItem>>> ExecuteAsync(LoadRecentUdeFeedInput input, ToolContext ctx, CancellationToken ct)
    {
        // The session pipeline supplies the user, project and team ids that scope the feed to the
        // caller.
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();

        // TeamAEId of 0 asks for every AE team; MaxCount is passed through unchecked, so any cap
        // or range rule is applied by the service.
        var call = await api.Ude_Feed_GETAsync(
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            teamAe: input.TeamAEId,
            tempTableRef: input.TempTableRef ?? string.Empty,
            maxCount: input.MaxCount,
            onlyActionable: input.FilterToActionable,
            target: Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
        // Faults throw before mapping, so a failed call never comes back as an empty feed.
        Shims.ApiShim.ThrowIfFaulted(call?.Item1, "AE/Ude/Feed");

        var items = new List<RecentUdeFeedItem>();
        // A missing payload or event list is treated as no recent activity: success with an empty
        // list, not an error.
        if (call?.Item2?.Events is null) return AEToolResult<List<RecentUdeFeedItem>>.Ok(items, new Telbevex.Base.TrafficRouterCallInfo(ToolId));

        // Items keep the service's feed order; nothing here sorts, deduplicates or trims to
        // MaxCount.
        foreach (var e in call.Item2.Events)
        {
            items.Add(new RecentUdeFeedItem(
                e.UdeId,
                e.UserTelbevexId,
                e.Username,
                e.ChangeDateTime?.DateTime,
                e.ChangeTicks,
                e.TeamAeId,
                e.TeamAeName,
                e.Comment,
                e.StateBefore,
                e.StateAfter,
                e.SystemComment,
                e.ActivityCount,
                e.ActivityCountInScope,
                e.ActionableCount,
                e.ActivityId,
                e.ActivityName,
                e.IsRead));
        }

        return AEToolResult<List<RecentUdeFeedItem>>.Ok(items, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
