/*
 * Loads the dashboard's inbox buckets through the AE Activity Inboxes endpoint, sending the pipe's
 * user, project and team together with the caller's filters. After a fault check, each returned
 * inbox becomes an spGetInboxes_Inbox that keeps its state index and total count. Its activity
 * rows are mapped by ToActivityInstance, which drops rows of any other object type. When the
 * planned due date is present, it is also written into the matching system attribute.
 */
using Telbevex.Base.DataResults;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using ActivityInstance = Telbevex.Base.Objects.ActivityInstance;

namespace Telbevex.L4.Toolbox.AE.Tools.Dashboards;

/// <summary>
/// Input for loading inbox buckets.
/// </summary>
public sealed record LoadInboxesInput(
    int        ProjectId,
    int        TeamAEId,
    bool       LimitToTeam,
    bool       LimitToUser,
    List<int>  VisibleActivityStates,
    string     TempTableRef,
    int        AlertIndex,
    int        MaxCount);

/// <summary>
/// Loads inbox buckets for the dashboard's left column.
/// Returns one <see cref="spGetInboxes_Inbox"/> per inbox returned by the API.
/// </summary>
public sealed class LoadInboxesTool : IAETool<LoadInboxesInput, List<spGetInboxes_Inbox>>
{
    /// <summary>
    /// The ToolId is also carried in the TrafficRouterCallInfo attached to both success results.
    /// </summary>
    public string         ToolId          => "ae.dashboards.inboxes.load";
    public ToolKind       Kind            => ToolKind.Read;
    public bool           IsIdempotent    => true;
    public Type[] RequiresPipelines => [typeof(Telbevex.Api.ActivityExchange.Session.AeApiPipeline)];
    public string         BusyLabel(LoadInboxesInput _) => "Loading inboxes...";

    public async Task<AEToolResult<List<spGetInboxes_Inbox>>> ExecuteAsync(
        LoadInboxesInput input, ToolContext ctx, CancellationToken ct)
    {
        // The request's user, project and team come from the pipe; the input's ProjectId is not
        // passed on.
        var pipe = ctx.Services.Get<Telbevex.Api.ActivityExchange.Session.AeApiPipeline>().Pipe;

        // A null temp table or a null state list is sent as empty instead of null.
        var r    = await (await pipe.ApiAsync()).Activity_Inboxes_POSTAsync(
                       pipe.currentUser.id,
                       pipe.proj_id,
                       pipe.teamTelbevex_id,
                       input.TeamAEId,
                       input.LimitToTeam,
                       input.LimitToUser,
                       input.TempTableRef ?? "",
                       input.AlertIndex,
                       input.MaxCount,
                       Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
                       input.VisibleActivityStates ?? []);
        // The fault check happens before the payload is read.
        ApiShim.ThrowIfFaulted(r?.Item1, "AE/Activity/Inboxes");

        // A missing inbox collection returns an empty list as success, not an error.
        var rows = new List<spGetInboxes_Inbox>();
        if (r?.Item2?.Inboxes is null)
            return AEToolResult<List<spGetInboxes_Inbox>>.Ok(rows,
                new Telbevex.Base.TrafficRouterCallInfo(ToolId));

        foreach (var inbRow in r.Item2.Inboxes)
        {
            // A null activity list becomes empty, and because rows of other object types are
            // dropped, Activities can hold fewer entries than the API sent for the inbox.
            var activities = new List<ActivityInstance>();
            if (inbRow.Activities is not null)
            {
                foreach (var actRow in inbRow.Activities)
                {
                    var ai = ToActivityInstance(actRow);
                    if (ai is not null) activities.Add(ai);
                }
            }
            rows.Add(new spGetInboxes_Inbox
            {
                ActivityStateForAppScopeIndex = inbRow.ActivityStateForAppScopeIndex,
                TotalCount = inbRow.TotalCount,
                Activities = activities,
            });
        }

        return AEToolResult<List<spGetInboxes_Inbox>>.Ok(rows,
            new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }

    // Maps one inbox row to an activity instance.
    // Returns null if the row is of another object type (caller skips it).
    private static ActivityInstance? ToActivityInstance(
        Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L3_Operations_AE_ActivityInboxActivityRow row)
    {
        // Only rows whose A equals this value become activities.
        const int objTypeId = (int)ObjTypes.ActivityInstance;
        const int dueDatePlannedAttId = ActivityInstance.DueDateAttId;
        if (row.A != objTypeId) return null;

        // B and C are plain casts from integers, so a value the enums lack is kept as a raw number
        // rather than rejected.
        var ai = new ActivityInstance
        {
            id                     = row.Id,
            B                      = (ActivityRuleset.Category)row.B,
            C                      = (ActivityInstance.State)row.C,
            D                      = row.D ?? "",
            E                      = row.E,
            LastModifiedDateTicks  = row.LastModifiedTicks,
            LastUserDrivenEvent_id = row.LastUdeId,
            DueDate_planned        = row.DueDatePlannedTicks,
        };

        // The planned due-date ticks are stored twice: in DueDate_planned above and, as a Date
        // DataRec holding the ticks as a string, in the due-date system attribute.
        if (row.DueDatePlannedTicks is { } ttl)
        {
            // If the instance has no system attribute with that id, the DataRec is simply not set
            // and the activity is still returned.
            var dateAtt = ai.SystemAtts.FirstOrDefault(a => a.id == dueDatePlannedAttId);
            if (dateAtt is not null)
                dateAtt.DataRec = new DataRec(dueDatePlannedAttId, ai.id,
                    DataAtt.DataTypes.Date, ttl.ToString());
        }

        return ai;
    }
}
