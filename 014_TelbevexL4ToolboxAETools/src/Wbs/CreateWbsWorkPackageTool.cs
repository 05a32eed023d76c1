/*
 * Creates a work package in three calls on the same API client: a create-with-attributes call
 * makes the object, a field update writes the owner's id into column "c", and a relation call
 * links it under the given WBS folder. Each call's result is passed to ApiShim.ThrowIfFaulted
 * before the next call is made, so a later step only runs when the earlier ones report no fault.
 * Steps that have already succeeded are not undone by this method. The new object's id is
 * returned.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

/// <summary>Creates a WBS work package attached to a project or team and links it under a
/// WBS folder.</summary>
public sealed class CreateWbsWorkPackageTool : IAETool<CreateWbsWorkPackageInput, int>
{
  public string     ToolId              => "ae.wbs.create-work-package";
  public ToolKind   Kind                => ToolKind.Write;
  public bool       IsIdempotent        => false;
  public Type[]     RequiresPipelines   => [typeof(AeApiPipeline)];
  public bool       InvalidatesPivotTable => true;
  public string[]   Tags                => ["composite", "create+link"];

  public string BusyLabel(CreateWbsWorkPackageInput input) => $"Creating work package '{input.Name}'...";

  public async Task<AEToolResult<int>> ExecuteAsync(
      CreateWbsWorkPackageInput input, ToolContext ctx, CancellationToken ct)
  {
    // The pipeline supplies the current user, project and team ids that are sent with each of the
    // three calls below.
    var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
    var api  = await pipe.ApiAsync();

    // Type 616 = WorkPackage; an owner of type 607 gives B=2, otherwise B=1.
    var eventType = input.ProjectOrTeam.A == Telbevex.Base.Objects.ObjTypes.Team ? 2 : 1; // 607 → B=2 ; default B=1
    const int wpObjectType = (int)Telbevex.Base.Objects.ObjTypes.WorkPackage;

    var created = await api.Obj_CreateWithAtts_POSTAsync(
        pipe.currentUser.id,
        pipe.proj_id,
        pipe.teamTelbevex_id,
        Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
        new Telbevex_L3_Operations_ObjCreateWithAttsInput
        {
          UserTelbevexId = pipe.currentUser.id,
          ObjTypeId = wpObjectType,
          B = eventType,
          C = 0,
          D = input.Name ?? "Unnamed Work Package",
          E = 0,
          Atts = [],
        });
    ApiShim.ThrowIfFaulted(created?.Item1, "Primitives/Obj/CreateWithAtts (WorkPackage)");
    // When the create result or its object is null, the id falls back to 0, and the update and
    // link below are sent with that 0.
    var createdId = created?.Item2?.Id ?? 0;

    // The create call sends C = 0, and this update then sets "c" to the owning project or team's
    // id on the new record.
    var update = await api.PrimitivesObj_UpdateField_POSTAsync(
        pipe.currentUser.id,
        pipe.proj_id,
        pipe.teamTelbevex_id,
        Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
        new Telbevex_L3_Operations_ObjUpdateFieldInput
        {
          Id = createdId,
          Updates =
          [
            new Telbevex_L0_Storage_MSSQL_Model_ColumnUpdate { Column = "c", Value = input.ProjectOrTeam.id },
          ],
        });
    ApiShim.ThrowIfFaulted(update?.Item1, "Primitives/Obj/UpdateField (WorkPackage.C)");

    // The link uses the same relation type as WBS folders, with the chosen folder as parent and
    // the new work package as child at sequence 0.
    var rel = await api.PrimitivesRel_Create_POSTAsync(
        pipe.currentUser.id,
        pipe.proj_id,
        pipe.teamTelbevex_id,
        Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
        new Telbevex_L3_Operations_RelCreateInput
        {
          UserTelbevexId = pipe.currentUser.id,
          ParentId  = input.ParentFolderId,
          ChildId   = createdId,
          RelTypeId = (int)Telbevex.Base.Rel.RelTypes.WBSViewFolders,
          RelTypeB  = 0,
          RelTypeC  = 0,
          Seq       = 0,
        });
    ApiShim.ThrowIfFaulted(rel?.Item1, "Primitives/Rel/Create (WorkPackage -> WBS folder)");

    // The id is returned only after the create, the update and the link have all passed their
    // fault checks.
    return AEToolResult<int>.Ok(createdId, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
  }
}
