/*
 * Fetches the activity instances whose "e" bitmask has every bit of mask 22 set, and turns the
 * returned rows into ActivityInstance objects. ExecuteAsync takes the API pipeline from the tool
 * context and builds one object query for the ActivityInstance type, sorted by id. It posts the
 * query with the pipeline's current user, project and team ids against the V6 database target.
 * ApiShim.ThrowIfFaulted receives the reply status before any row is read. The rows are then
 * mapped field by field into an Ok result tagged with the tool id.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Activities;

/// <summary>
/// Carries no fields, so every call sends the same fixed query.
/// </summary>
public sealed record GetActivitiesWithAlertsInput;

/// <summary>
/// Queries activity instances (ObjTypeId=611) whose "e" bitmask has all of
/// the alert bits (22) set, ordered by id.
/// </summary>
public sealed class GetActivitiesWithAlertsTool : IAETool<GetActivitiesWithAlertsInput, List<ActivityInstance>>
{
    public string ToolId => "ae.activities.get-with-alerts";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];

    public string BusyLabel(GetActivitiesWithAlertsInput _) => "Loading activities with alerts...";

    public async Task<AEToolResult<List<ActivityInstance>>> ExecuteAsync(
        GetActivitiesWithAlertsInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        // With AllSet, a row passes only when all bits of Mask are set in its "e" value, and
        // ordering by id keeps results in a stable order across calls.
        var reqQuery = new Telbevex_L3_Operations_ObjQueryInput
        {
            ObjTypeId = (int)ObjTypes.ActivityInstance,
            Filter = new Telbevex_L0_Storage_MSSQL_Model_RowFilter
            {
                OrderBy = "id",
                Bitmask = new Dictionary<string, Telbevex_L0_Storage_MSSQL_Model_BitmaskPredicate>
                {
                    ["e"] = new Telbevex_L0_Storage_MSSQL_Model_BitmaskPredicate
                    {
                        Mask = 22,
                        Op = Telbevex_L0_Storage_MSSQL_Model_BitmaskOp.AllSet,
                    },
                },
            },
        };

        var tt = await (await pipe.ApiAsync()).Obj_Query_POSTAsync(
            pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6, reqQuery);
        ApiShim.ThrowIfFaulted(tt?.Item1, "Primitives/Obj/Query (ActivitiesWithAlerts)");
        var items = new List<ActivityInstance>();
        // A null reply or null row list gives an empty list rather than an error, and null rows
        // are skipped.
        if (tt?.Item2 is not null)
            foreach (var dto in tt.Item2)
            {
                if (dto is null) continue;
                // The object's class comes from the type id the row reports, so if that id maps to
                // another class the ActivityInstance casts below throw.
                var obj = Obj.ObjFromType((ObjTypes)dto.A);
                obj.id = dto.Id;
                ((ActivityInstance)obj).B = (ActivityRuleset.Category)dto.B;
                ((ActivityInstance)obj).C = (ActivityInstance.State)dto.C;
                // A null D is stored as an empty string.
                obj.D = dto.D ?? string.Empty;
                obj.E = dto.E;
                items.Add((ActivityInstance)obj);
            }
        return AEToolResult<List<ActivityInstance>>.Ok(items,
            new TrafficRouterCallInfo(ToolId));
    }
}
