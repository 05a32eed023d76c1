/*
 * Books actual hours against one activity instance. ExecuteAsync takes the API client and session
 * ids from the pipeline, copies each input line into the generated API line type, and wraps the
 * lines with the instance id and total hours. It sends them in a single POST. A faulted response
 * is passed to ApiShim.ThrowIfFaulted; otherwise the result is the count of booking event ids
 * returned.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

/// <summary>
/// Book actual hours — posts the per-assignment timesheet lines of an activity instance.
/// Returns the number of booking events created.
/// </summary>
public sealed class BookActualHoursTool : IAETool<BookActualHoursToolInput, int>
{
    /// <summary>Catalog id.</summary>
    public string ToolId => "ae.evms.book-actual-hours";

    /// <summary>Action tool — one POST, no follow-up read.</summary>
    public ToolKind Kind => ToolKind.Write;

    /// <summary>Not idempotent.</summary>
    public bool IsIdempotent => false;

    /// <summary>Pipeline the tool reaches for.</summary>
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];

    /// <inheritdoc />
    public string BusyLabel(BookActualHoursToolInput _) => "Booking actual hours...";

    /// <summary>Records the per-assignment lines via <c>evms_BookActualHours_POST</c>.</summary>
    public async Task<AEToolResult<int>> ExecuteAsync(
        BookActualHoursToolInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        // The pipeline supplies both the client and the current user, project and team ids used in
        // the request below.
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var api = await pipe.ApiAsync();

        var lines = new List<Telbevex_L3_Operations_AE_BookActualHoursLine>();
        // A null Lines list is treated as empty, so the POST is still sent, with no lines.
        foreach (var l in input.Lines ?? Array.Empty<BookActualHoursLineInput>())
        {
            lines.Add(new Telbevex_L3_Operations_AE_BookActualHoursLine
            {
                AssignmentId = l.AssignmentId,
                Hours = l.Hours,
                PreviousHours = l.PreviousHours,
            });
        }

        // TotalHours is passed through as given; it is not checked against the sum of the line
        // hours.
        var body = new Telbevex_L3_Operations_AE_BookActualHoursInput
        {
            UserTelbevexId = pipe.currentUser.id,
            ActivityInstanceId = input.ActivityInstanceId,
            Lines = lines,
            TotalHours = input.TotalHours,
        };

        // The current user id goes both in the call arguments and in the body.
        var resp = await api.Evms_BookActualHours_POSTAsync(
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
            body);
        ApiShim.ThrowIfFaulted(resp?.Item1, "AE/Evms/BookActualHours");
        // A missing response, body or id list yields 0; for example, three returned ids give 3.
        var booked = resp?.Item2?.BookingEventIds?.Count ?? 0;
        return AEToolResult<int>.Ok(booked, new TrafficRouterCallInfo(ToolId));
    }
}
