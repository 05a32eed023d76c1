/*
 * Fetches scopes-tree rows for a parent id and context through the activity-exchange API and
 * reshapes them into the legacy Tier1 list. ExecuteAsync sends the input values with the user,
 * project and team ids held by the pipeline taken from the tool context. After the fault check,
 * each row's object is rebuilt and given its system attributes. That object is then paired with
 * the row's rebuilt relation and child flag.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Scopes;

public sealed record GetScopesTreeInput(int ParentId, int Context);

/// <summary>
/// Composite tool that invokes the server-wrapper API for the scopes tree
/// and returns the legacy <c>List&lt;Tier1&gt;</c> shape, rebuilding each row's <c>o1</c>
/// via <see cref="ApiShim.ToLegacyObjFromGeneric"/>.
/// </summary>
public sealed class GetScopesTreeTool : IAETool<GetScopesTreeInput, List<Telbevex.Base.CompositeObjects.Tier1>>
{
    public string ToolId => "ae.scopes.get-scopes-tree";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };
    public string[] Tags => new[] { "composite" };

    public string BusyLabel(GetScopesTreeInput _) => "Loading scopes tree...";

    public async Task<AEToolResult<List<Telbevex.Base.CompositeObjects.Tier1>>> ExecuteAsync(
        GetScopesTreeInput input, ToolContext ctx, CancellationToken ct)
    {
        PipelineActivityExchange pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        ActivityExchangeApiClient api = await pipe.ApiAsync();

        var tuple = await api.Scopes_Tree_GETAsync(
            input.ParentId,
            input.Context,
            untrusted_user_id: pipe.currentUser.id,
            proj_id: pipe.proj_id,
            teamTelbevex_id: pipe.teamTelbevex_id,
            target: Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);

        ApiShim.ThrowIfFaulted(tuple?.Item1, "AE/Scopes/Tree");

        // The list is created before the null check, so a missing Rows collection returns an empty
        // list rather than null.
        var result = new List<Telbevex.Base.CompositeObjects.Tier1>();
        var output = tuple?.Item2;
        if (output?.Rows is null)
            return AEToolResult<List<Telbevex.Base.CompositeObjects.Tier1>>.Ok(result, new Telbevex.Base.TrafficRouterCallInfo(ToolId));

        foreach (Telbevex_L3_Operations_AE_ScopesTreeRow row in output.Rows)
        {
            Telbevex.Base.Objects.Obj? o1 = ApiShim.ToLegacyObjFromGeneric(row.Obj);
            // Rows whose object can't be rebuilt are dropped silently. For example, 5 rows with
            // one unconvertible object give 4 Tier1 entries, so the result count can be lower than
            // Rows.
            if (o1 is null) continue;

            ApiShim.PopulateSystemAttsFromGeneric(o1, row.Obj?.SystemAtts);

            // rel0 is rebuilt from row.Rel on its own, so a row keeps its entry whenever its
            // object converts, whatever its relation holds.
            result.Add(new Telbevex.Base.CompositeObjects.Tier1
            {
                rel0        = ApiShim.ToLegacyRelFromGeneric(row.Rel),
                o1          = o1,
                hasChildren = row.HasChildren,
            });
        }

        return AEToolResult<List<Telbevex.Base.CompositeObjects.Tier1>>.Ok(result, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
