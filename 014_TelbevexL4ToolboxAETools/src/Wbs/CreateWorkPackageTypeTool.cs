/*
 * Creates a work package type with a single API call. The input is mapped onto the request, which
 * is sent with the pipeline's user, project and team ids. The fault check runs before the new
 * type's id is read from the response.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

/// <summary>
/// Creates a work package type under a project and optionally under a parent WBS folder.
/// Non-positive project or parent ids are sent as absent.
/// </summary>
public sealed class CreateWorkPackageTypeTool : IAETool<CreateWorkPackageTypeInput, int>
{
  public string     ToolId            => "ae.wbs.create-work-package-type";
  public ToolKind   Kind              => ToolKind.Write;
  public bool       IsIdempotent      => false;
  public Type[]     RequiresPipelines => [typeof(AeApiPipeline)];
  public string[]   Tags              => ["composite"];

  public string BusyLabel(CreateWorkPackageTypeInput input) => $"Creating work package type '{input.Name}'...";

  public async Task<AEToolResult<int>> ExecuteAsync(
      CreateWorkPackageTypeInput input, ToolContext ctx, CancellationToken ct)
  {
    var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
    var api  = await pipe.ApiAsync();

    // Null text becomes an empty string, and ids of zero or less become null. For example,
    // ProjectId 0 is sent as null, while ParentId 42 is sent as 42.
    var outcome = await api.WorkPackageType_Create_POSTAsync(
        pipe.currentUser.id,
        pipe.proj_id,
        pipe.teamTelbevex_id,
        Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
        new Telbevex_L3_Operations_AE_CreateWorkPackageTypeInput
        {
          UserTelbevexId   = pipe.currentUser.id,
          Name        = input.Name ?? string.Empty,
          Description = input.Description ?? string.Empty,
          ProjectObjId = input.ProjectId > 0 ? input.ProjectId : null,
          ParentId     = input.ParentId > 0 ? input.ParentId : null,
        });
    ApiShim.ThrowIfFaulted(outcome?.Item1, "AE/WorkPackageType/Create");
    // When the response or its payload is null, 0 is returned as the id.
    return AEToolResult<int>.Ok(outcome?.Item2?.WorkPackageTypeId ?? 0,
                                new Telbevex.Base.TrafficRouterCallInfo(ToolId));
  }
}
