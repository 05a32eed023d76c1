using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

/// <summary>
/// Creates a WBS folder under a parent (project or another folder).
/// The folder record is created, its 'c' field is set to the requested level, and it is
/// then linked under the parent.
/// </summary>
public sealed class CreateWbsFolderTool : IAETool<CreateWbsFolderInput, int>
{
  /// <summary>
  /// ToolId is the name this tool is known by elsewhere, so renaming it changes what the returned
  /// call info carries.
  /// </summary>
  public string     ToolId           => "ae.wbs.create-folder";
  public ToolKind   Kind             => ToolKind.Write;
  /// <summary>
  /// Not idempotent: every run creates a new folder record and a new link, so retrying after a
  /// partial failure leaves duplicates.
  /// </summary>
  public bool       IsIdempotent     => false;
  public Type[]     RequiresPipelines => [typeof(AeApiPipeline)];
  public bool       InvalidatesPivotTable => true;
  public string[]   Tags             => ["composite", "create+link"];

  public string BusyLabel(CreateWbsFolderInput input) => $"Creating folder '{input.Name}'...";

  public async Task<AEToolResult<int>> ExecuteAsync(
      CreateWbsFolderInput input, ToolContext ctx, CancellationToken ct)
  {
    var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
    var api  = await pipe.ApiAsync();

    // Object type 606 = WBS folder.
    const int wbsFolderType = (int)Telbevex.Base.Objects.ObjTypes.Folder;
    // The folder is created with level 0 in C, and step 2 then writes input.Level into 'c'.
    int folderKind = 15;

    // Step 1 — create the folder record.
    var created = await api.Obj_CreateWithAtts_POSTAsync(
        pipe.currentUser.id,
        pipe.proj_id,
        pipe.teamTelbevex_id,
        Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
        new Telbevex_L3_Operations_ObjCreateWithAttsInput
        {
          UserTelbevexId = pipe.currentUser.id,
          ObjTypeId = wbsFolderType,
          B = folderKind,
          C = 0,
          D = input.Name ?? "Unnamed Folder",
          E = 0,
          Atts = [],
        });
    // If the create call faults nothing is linked. Steps 2 and 3 are checked as well, and a
    // failure there throws instead of returning the new id.
    ApiShim.ThrowIfFaulted(created?.Item1, "Primitives/Obj/CreateWithAtts (Folder)");
    // If the reply has no record, createdId falls back to 0, and steps 2 and 3 would then target
    // id 0.
    var createdId = created?.Item2?.Id ?? 0;

    // Step 2 — set 'c' so the level persists.
    var updated = await api.PrimitivesObj_UpdateField_POSTAsync(
        pipe.currentUser.id,
        pipe.proj_id,
        pipe.teamTelbevex_id,
        Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
        new Telbevex_L3_Operations_ObjUpdateFieldInput
        {
          Id = createdId,
          Updates =
          [
            new Telbevex_L0_Storage_MSSQL_Model_ColumnUpdate { Column = "c", Value = input.Level },
          ],
        });
    ApiShim.ThrowIfFaulted(updated?.Item1, "Primitives/Obj/UpdateField (Folder)");

    // Step 3 - link folder under parent.
    var linked = await api.PrimitivesRel_Create_POSTAsync(
        pipe.currentUser.id,
        pipe.proj_id,
        pipe.teamTelbevex_id,
        Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
        new Telbevex_L3_Operations_RelCreateInput
        {
          UserTelbevexId = pipe.currentUser.id,
          ParentId  = input.ParentId,
          ChildId   = createdId,
          RelTypeId = (int)Telbevex.Base.Rel.RelTypes.WBSViewFolders,
          RelTypeB  = 0,
          RelTypeC  = 0,
          Seq       = 0,
        });
    ApiShim.ThrowIfFaulted(linked?.Item1, "Primitives/Rel/Create (Folder)");
    // The new folder's id is returned once the level update and link have both succeeded.
    return AEToolResult<int>.Ok(createdId, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
  }
}
