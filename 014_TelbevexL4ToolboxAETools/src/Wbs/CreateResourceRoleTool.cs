using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

/// <summary>
/// Input for <see cref="CreateResourceRoleTool"/>: a resource role with its rate and unit of measure,
/// optionally tied to a project and parented to <c>ParentId</c> (values of zero or less are sent as none).
/// </summary>
public sealed record CreateResourceRoleInput(
	string Name,
	double? Rate,
	string UnitOfMeasure,
	int ProjectId,
	int ParentId);

/// <summary>
/// Atomic resource-role create over the bound `AeApiPipeline`. Returns the new role id, or 0 when the
/// response carries none; a faulted call is rethrown by `ApiShim.ThrowIfFaulted`.
/// </summary>
public sealed class CreateResourceRoleTool : IAETool<CreateResourceRoleInput, int>
{
	public string ToolId => "ae.wbs.create-resource-role";
	public ToolKind Kind => ToolKind.Write;
	/// <summary>
	/// Each call creates another role, so retrying after a timeout can leave a duplicate with the
	/// same name.
	/// </summary>
	public bool IsIdempotent => false;
	public Type[]? RequiresPipelines => new[] { typeof(AeApiPipeline) };
	public string[]? Tags => new[] { "composite" };

	/// <summary>
	/// The name goes into the label as given, so a null name shows as empty quotes.
	/// </summary>
	public string BusyLabel(CreateResourceRoleInput input) => $"Creating resource role '{input.Name}'...";

	public async Task<AEToolResult<int>> ExecuteAsync(CreateResourceRoleInput input, ToolContext ctx, CancellationToken ct)
	{
		// The session keys are read from the pipeline; the project sent in the body is separate
		// and comes from the input.
		var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
		var api = await pipe.ApiAsync();
		var out_ = await api.ResourceRole_Create_POSTAsync(
			untrusted_user_id: pipe.currentUser.id,
			proj_id: pipe.proj_id,
			teamTelbevex_id: pipe.teamTelbevex_id,
			target: Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
			input: new Telbevex_L3_Operations_AE_CreateResourceRoleInput
			{
				UserTelbevexId    = pipe.currentUser.id,
				Name         = input.Name ?? string.Empty,
				Rate         = input.Rate,
				UnitOfMeasure = input.UnitOfMeasure ?? string.Empty,
				ProjectObjId = input.ProjectId > 0 ? input.ProjectId : null,
				ParentId     = input.ParentId > 0 ? input.ParentId : null,
			});
		// This throws on a faulted status before the id is read, so 0 below means only that no id
		// came back.
		ApiShim.ThrowIfFaulted(out_?.Item1, "AE/ResourceRole/Create");
		return AEToolResult<int>.Ok(out_?.Item2?.ResourceRoleId ?? 0, new(ToolId));
	}
}
