using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

/// <summary>
/// Input for <see cref="CreateResourceAssignmentTool"/>: assigns a resource role within a ruleset,
/// with the estimated hours per unit, the estimating unit label, a sequence number and an optional
/// estimating formula.
/// </summary>
public sealed record CreateResourceAssignmentInput(
	int RulesetId,
	int RoleId,
	double? EstimatedHoursPerUnit,
	string UnitLabel,
	int Seq,
	string? EstimatingFormula = null);

/// <summary>Mirrors the `CreateResourceAssignmentOutput` codegen shape.</summary>
public sealed record CreateResourceAssignmentResult(int AssignmentId, int RelId);

/// <summary>
/// Atomic resource-assignment create over the bound `AeApiPipeline`. The user, project and team keys
/// come from the pipeline; a faulted call is rethrown by `ApiShim.ThrowIfFaulted`.
/// </summary>
public sealed class CreateResourceAssignmentTool : IAETool<CreateResourceAssignmentInput, CreateResourceAssignmentResult>
{
	public string ToolId => "ae.wbs.create-resource-assignment";
	public ToolKind Kind => ToolKind.Write;
	/// <summary>
	/// Not idempotent because each call posts a new create, so a retried call adds a second record.
	/// </summary>
	public bool IsIdempotent => false;
	public Type[]? RequiresPipelines => new[] { typeof(AeApiPipeline) };

	public string BusyLabel(CreateResourceAssignmentInput input) => "Creating resource assignment...";

	public async Task<AEToolResult<CreateResourceAssignmentResult>> ExecuteAsync(
		CreateResourceAssignmentInput input, ToolContext ctx, CancellationToken ct)
	{
		// The user, project and team keys all come from this pipeline, so the tool works only for
		// the session it is bound to.
		var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
		var api = await pipe.ApiAsync();
		var out_ = await api.ResourceAssignment_Create_POSTAsync(
			untrusted_user_id: pipe.currentUser.id,
			proj_id: pipe.proj_id,
			teamTelbevex_id: pipe.teamTelbevex_id,
			target: Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
			input: new Telbevex_L3_Operations_AE_CreateResourceAssignmentInput
			{
				UserTelbevexId           = pipe.currentUser.id,
				RulesetId           = input.RulesetId,
				ResourceRoleId      = input.RoleId,
				EstimatedHoursPerUnit = input.EstimatedHoursPerUnit,
				EstimatingUnitLabel = input.UnitLabel ?? string.Empty,
				Seq                 = input.Seq,
				EstimatingFormula   = input.EstimatingFormula,
			});
		// Item1 carries the call status and is checked before Item2 is read, so a faulted call
		// never yields a result.
		ApiShim.ThrowIfFaulted(out_?.Item1, "AE/ResourceAssignment/Create");
		// A missing response or missing ids come back as 0 rather than throwing, so callers must
		// treat 0 as no id returned.
		return AEToolResult<CreateResourceAssignmentResult>.Ok(
			new CreateResourceAssignmentResult(out_?.Item2?.ResourceAssignmentId ?? 0, out_?.Item2?.RelId ?? 0),
			new(ToolId));
	}
}
