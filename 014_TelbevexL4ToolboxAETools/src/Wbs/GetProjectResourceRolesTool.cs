/*
 * Lists the resource roles attached to a project as a read-only, idempotent tool. ExecuteAsync
 * asks the session's Activity Exchange API for the project's direct child relations of the
 * project-to-resource-role type, then dedupes and orders the child ids. It fetches each child
 * object in turn, and children that convert to ResourceRole get their system attributes loaded
 * onto them. They are returned in that order, and other children are dropped. Each call's status
 * is checked before its payload is used.
 */
using System.Runtime.CompilerServices;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

/// <summary>
/// Tool: <c>ae.wbs.get-project-resource-roles</c>. Projenin direkt child
/// Rel'lerini okur, ResourceRole tipli child'ları system att'larıyla
/// birlikte döner.
/// </summary>
public sealed class GetProjectResourceRolesTool
    : IAETool<GetProjectResourceRolesInput, List<ResourceRole>>
{
    public string ToolId => "ae.wbs.get-project-resource-roles";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };
    public string[] Tags => new[] { "composite" };

    public string BusyLabel(GetProjectResourceRolesInput a) => "Loading resource roles...";

    public async Task<AEToolResult<List<ResourceRole>>> ExecuteAsync(
        GetProjectResourceRolesInput input, ToolContext ctx, CancellationToken ct)
    {
        // A non-positive ProjectId yields an empty successful result without touching the pipeline
        // or the API.
        if (input.ProjectId <= 0)
            return AEToolResult<List<ResourceRole>>.Ok(new List<ResourceRole>(), new TrafficRouterCallInfo(ToolId));

        // The session's user, project and team ids go on every call below, separately from
        // input.ProjectId, which only selects the parent.
        PipelineActivityExchange pipe   = ctx.Services.Get<AeApiPipeline>().Pipe;
        ActivityExchangeApiClient api  = await pipe.ApiAsync();

        // 1) ChildrenByParentBatch — proj'un direkt child Rel'leri (Rel_Type=112).
        Telbevex_Api_ActivityExchange_Infrastructure_Tuples_Tuple2_TrafficRouterCallInfo_GenericRelList? rels
            = await api.Rel_ChildrenByParentBatch_POSTAsync(
                pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
                new Telbevex_L3_Operations_RelGetChildrenByParentInput
                {
                    ParentIds = [input.ProjectId],
                    RelTypeId = (int)Telbevex.Base.Rel.RelTypes.Project_ResourceRole,
                });
        ApiShim.ThrowIfFaulted(rels?.Item1, "Primitives/Rel/ChildrenByParentBatch");

        // Sıralama: Rel.Sequence ASC, sonra child.ID ASC tie-break.
        // idC<=0 olan Rel'ler filter edilir.
        List<int> ordered = ApiShim.ToLegacyRels(rels?.Item2)
            .Where(r => r.idC > 0)
            .GroupBy(r => r.idC)
            .OrderBy(g => g.Min(r => r.Seq))
            .ThenBy(g => g.Key)
            .Select(g => g.Key)
            .ToList();

        // GroupBy collapses duplicate child ids, so relations (7, Seq 2), (5, Seq 2), (7, Seq 0)
        // give [7, 5]: 7 ranks by its smallest Seq, 0.
        if (ordered.Count == 0)
            return AEToolResult<List<ResourceRole>>.Ok(new List<ResourceRole>(), new TrafficRouterCallInfo(ToolId));

        // 2) Per-child fetch — sadece ResourceRole obj tipli olanları emit et.
        var result = new List<ResourceRole>();
        // Calls run one after another, so N children cost up to 2N round trips, and if
        // ThrowIfFaulted throws midway the roles gathered so far are discarded.
        foreach (int childId in ordered)
        {
            Telbevex_Api_ActivityExchange_Infrastructure_Tuples_Tuple2_TrafficRouterCallInfo_GenericObj? generic
                = await api.PrimitivesObj_Get_GETAsync(
                    childId, pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
            ApiShim.ThrowIfFaulted(generic?.Item1, "Primitives/Obj/Get");

            Obj? obj = ApiShim.ToLegacyObjFromGeneric(generic?.Item2);
            // A null conversion or any other object type is skipped without fetching attributes.
            if (obj is not ResourceRole rr) continue;

            Telbevex_Api_ActivityExchange_Infrastructure_Tuples_Tuple2_TrafficRouterCallInfo_SystemAttList? sysResult
                = await api.Data_GetSystemAtts_GETAsync(
                    childId, (int)ObjTypes.ResourceRole, pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
                    Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
            ApiShim.ThrowIfFaulted(sysResult?.Item1, "Primitives/Data/GetSystemAtts");
            // The attributes are written onto rr in place, so the returned role already carries
            // them.
            ApiShim.PopulateSystemAttsFromGeneric(rr, sysResult?.Item2);

            result.Add(rr);
        }

        return AEToolResult<List<ResourceRole>>.Ok(result, new TrafficRouterCallInfo(ToolId));
    }
}
