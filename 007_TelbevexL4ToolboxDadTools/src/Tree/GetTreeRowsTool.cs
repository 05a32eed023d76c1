/*
 * Loads the child rows of one node in a DAD tree and converts the API's row objects into
 * DADTree_Row values. ExecuteAsync gets the client from the DAD pipeline and sends a GET with the
 * pipe's user, project and team ids plus the requested context, layer and parent id. It checks the
 * status in Item1 of the response, then copies each row from Item2.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.DataResults.DAD;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Dad.Tools.Tree;

/// <summary>
/// Expands a tree node: returns the children rows at the requested
/// <see cref="Contexts"/> + layer + parent.
/// </summary>
public sealed record GetTreeRowsInput(Contexts Context, int LayerId, int ParentViewOrFolderId);

public sealed class GetTreeRowsTool : IAETool<GetTreeRowsInput, List<DADTree_Row>>
{
    public string ToolId => "dad.tree.expand";

    public ToolKind Kind => ToolKind.Read;

    public bool IsIdempotent => true;

    public Type[] RequiresPipelines => new[] { typeof(DadApiPipeline) };

    public string[] Tags => new[] { "dad", "tree" };

    public string BusyLabel(GetTreeRowsInput _) => "Loading...";

    public async Task<AEToolResult<List<DADTree_Row>>> ExecuteAsync(
        GetTreeRowsInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        PipelineActivityExchange pipe = ctx.Services.Get<DadApiPipeline>().Pipe;
        Api.ActivityExchange.Client.Generated.ActivityExchangeApiClient api = await pipe.ApiAsync();

        // The Contexts value is sent as its integer, and the database target is fixed at DB_NONE.
        var response = await api.Tree_Expand_GETAsync(
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            (int)input.Context,
            input.LayerId,
            input.ParentViewOrFolderId,
            Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.DB_NONE);
        ApiShim.ThrowIfFaulted(response?.Item1, "DAD/Tree/Expand");

        // A null Item2 or null Rows leaves this list empty, so the result holds a list rather than
        // null whenever the fault check passes.
        var rows = new List<DADTree_Row>();
        var dtoRows = response?.Item2?.Rows;
        if (dtoRows != null)
        {
            foreach (var r in dtoRows)
            {
                // A is set to the same object type for every row, B and C take the row's type and
                // subtype, and a null Description becomes an empty string.
                rows.Add(new DADTree_Row
                {
                    id = r.Id,
                    A = Base.Objects.ObjTypes.DADXObj,
                    B = r.IdType,
                    C = r.IdSubType,
                    D = r.Description ?? string.Empty,
                    HasChildren = r.HasChildren,
                });
            }
        }
        return AEToolResult<List<DADTree_Row>>.Ok(rows, new TrafficRouterCallInfo(ToolId));
    }
}
