/*
 * Fetches work packages by id from the ActivityExchange API and turns each returned row into a
 * legacy WorkPackage with its system attributes filled in. A null or empty id list returns an
 * empty list without touching the pipeline. Otherwise all ids go in one request, the status is
 * checked, and rows are converted in response order.
 */
using System.Collections.Generic;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;
public sealed record GetLoadedWorkPackagesInput(List<int> Ids);
public sealed class GetLoadedWorkPackagesTool: IAETool<GetLoadedWorkPackagesInput, List<WorkPackage>>
{
    public string ToolId => "ae.wbs.get-loaded-work-packages";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public System.Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };
    public string[] Tags => new[] { "composite" };
    public string BusyLabel(GetLoadedWorkPackagesInput _) => "Loading work packages...";
    public async System.Threading.Tasks.Task<AEToolResult<List<WorkPackage>>> ExecuteAsync(
        GetLoadedWorkPackagesInput input,
        ToolContext ctx,
        System.Threading.CancellationToken ct)
    {
        var result = new List<WorkPackage>();
        // This skips the service lookup and the network call, but the caller still receives a
        // non-null, empty list.
        if (input.Ids == null || input.Ids.Count == 0)
            return AEToolResult<List<WorkPackage>>.Ok(result, new TrafficRouterCallInfo(ToolId));
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var response = await (await pipe.ApiAsync()).Wbs_WorkPackagesLoaded_POSTAsync(
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
            input.Ids);
        Telbevex.L4.Toolbox.Shims.ApiShim.ThrowIfFaulted(response?.Item1, "AE/Wbs/WorkPackages/Loaded");
        // A missing payload or missing rows gives an empty list rather than a failure, provided
        // the status check passed.
        if (response?.Item2?.Rows != null)
        {
            foreach (Telbevex_L3_Operations_AE_WorkPackageLoadedRow row in response.Item2.Rows)
            {
                // Rows whose conversion is not a WorkPackage are dropped without notice. For
                // example, three rows with one that fails to convert give two packages.
                if (Telbevex.L4.Toolbox.Shims.ApiShim.ToLegacyObjFromSimple(row.WorkPackage) is WorkPackage wpLegacy)
                {
                    // System attributes arrive beside the package data in each row, so they are
                    // copied onto the converted object before it is added.
                    Telbevex.L4.Toolbox.Shims.ApiShim.PopulateSystemAttsFromSimple((Telbevex.Base.Objects.Obj)wpLegacy, row.SystemAtts);
                    result.Add(wpLegacy);
                }
            }
        }
        return AEToolResult<List<WorkPackage>>.Ok(result, new TrafficRouterCallInfo(ToolId));
    }
}
