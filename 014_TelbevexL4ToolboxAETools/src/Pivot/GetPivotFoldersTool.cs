/*
 * Reads the pivot-tree folder rows for one level of a temp-table chunk from the Activity Exchange
 * API and copies them into the legacy folder row shape. ExecuteAsync resolves the AeApiPipeline
 * and posts the request, scoped by the pipeline's user, project and team. It then checks the
 * status and maps each returned folder to one row, keeping the server's order.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.DataResults;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Pivot;

/// <summary>
/// AE: refresh the client-driven pivot-tree folder rows — the legacy <c>db.spPivot_Folders2</c>. Like
/// <see cref="GetPivotActivitiesTool"/>, this runs against the caller-owned temp-table chunk named by
/// <see cref="GetPivotFoldersInput.TempTableRef"/>. Eventless.
/// </summary>
public sealed class GetPivotFoldersTool : IAETool<GetPivotFoldersInput, List<spPivot_Folders2_Row>>
{
    public string ToolId => "ae.pivot.get-folders";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public System.Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };
    public string BusyLabel(GetPivotFoldersInput a) => "Loading pivot folders...";

    public async Task<AEToolResult<List<spPivot_Folders2_Row>>> ExecuteAsync(
        GetPivotFoldersInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        // The legacy int flags become booleans by a non-zero test: an IsFinalLevel of 1 or 2 sends
        // true and 0 sends false. A null TempTableRef is sent as an empty string.
        var c = await (await pipe.ApiAsync()).Pivot_Folders_POSTAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, DbTarget.V6,
            new Telbevex_L3_Operations_AE_PivotGetFoldersInput
            {
                TempTableRef = input.TempTableRef ?? string.Empty,
                Level = input.Level,
                IsFinalLevel = input.IsFinalLevel != 0,
                SortOnPivotTree = input.SortOnPivotTree != 0,
            });
        ApiShim.ThrowIfFaulted(c?.Item1, "AE/Pivot/Folders");

        var rows = new List<spPivot_Folders2_Row>();
        // A missing payload or folder list yields an empty list rather than an error, and no
        // returned folder is filtered out.
        if (c?.Item2?.Folders is { } fetched)
        {
            foreach (var r in fetched)
            {
                // The folder's AttribValue lands in the row's D column.
                rows.Add(new spPivot_Folders2_Row
                {
                    D = r.AttribValue,
                    Ruleset_id = r.RulesetId,
                    Ruleset_b = r.RulesetB,
                    Seq = r.Seq,
                    Level = r.Level,
                    isFinalLevel = r.IsFinalLevel,
                });
            }
        }

        return AEToolResult<List<spPivot_Folders2_Row>>.Ok(rows, new TrafficRouterCallInfo(ToolId));
    }
}
