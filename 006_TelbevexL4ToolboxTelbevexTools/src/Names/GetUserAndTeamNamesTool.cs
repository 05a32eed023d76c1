/*
 * Looks up display names for a list of object ids in one API call and returns them as id/name
 * pairs. Empty input returns at once. Otherwise ExecuteAsync takes the user, project and team ids
 * from the session pipeline, posts the id list, checks the reply's status part and copies each
 * returned row.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.Api.ActivityExchange.Session;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Names;

public sealed record GetUserAndTeamNamesInput(List<int> ObjIds);

/// <summary>
/// Composite replacement for DD_GetUserAndTeamNames.
/// </summary>
public sealed class GetUserAndTeamNamesTool : IAETool<GetUserAndTeamNamesInput, List<Tuple2_IntString>> {
    public string ToolId => "telbevex.obj.user-and-team-names";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(PipelineActivityExchange)];
    public string[] Tags => ["telbevex", "obj", "composite"];
    public string BusyLabel(GetUserAndTeamNamesInput _) => "Loading names...";

    public async Task<AEToolResult<List<Tuple2_IntString>>> ExecuteAsync(
        GetUserAndTeamNamesInput input, ToolContext ctx, CancellationToken ct)
    {
        var results = new List<Tuple2_IntString>();

        // A null or empty id list returns an empty success without resolving the pipeline or
        // calling the API.
        if (input.ObjIds is null || input.ObjIds.Count == 0)
            return AEToolResult<List<Tuple2_IntString>>.Ok(results, new(ToolId));

        var pipe = ctx.Services.Get<PipelineActivityExchange>();
        var api  = await pipe.ApiAsync();

        var result = await api.Obj_Names_POSTAsync(
            untrusted_user_id: pipe.currentUser.id,
            proj_id: pipe.proj_id,
            teamTelbevex_id: pipe.teamTelbevex_id,
            target: Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange,
            body: new Telbevex_L3_Operations_Telbevex_TelbevexGetObjNamesInput { ObjIds = input.ObjIds });

        // The status part is checked before any rows are read.
        ApiShim.ThrowIfFaulted(result?.Item1, "Obj/Names");

        // Pairs are built from the returned rows in their order, so ids the API does not return
        // are absent. A missing reply or Rows gives an empty list, and a null name becomes an
        // empty string, e.g. row (7, null) becomes (7, "").
        foreach (var row in result?.Item2?.Rows ?? [])
            results.Add(new(row.Id, row.Name ?? string.Empty));

        return AEToolResult<List<Tuple2_IntString>>.Ok(results, new(ToolId));
    }
}
