/*
 * Sends a model generation request to the Activity Exchange API and maps the reply into a
 * tool-level result. ExecuteAsync takes the AeApiPipeline from the tool context and passes the
 * current user, project and team ids along with the caller's plan, dry-run flag and replace flag.
 * The reply is checked for a fault before any field is read. Lists from the reply become non-null
 * lists, and the result is wrapped as a success tagged with the tool id.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Model;

/// <summary>
/// Plan is forwarded unchanged, and DryRun and Replace go straight through as the request's flags.
/// </summary>
public sealed record GenerateModelInput(
    Telbevex_L3_Operations_AE_Model_GenerateModelPlan Plan, bool DryRun, bool Replace);

public sealed record GenerateModelCount(string Name, int Count);

public sealed record GenerateModelResult(
    bool DryRun,
    string ModelName,
    string FileName,
    List<GenerateModelCount> PlacedByRole,
    List<GenerateModelCount> SkippedByType,
    int Unplaced,
    int ElementTotal,
    long Bytes,
    List<string> SampleNames,
    int BlobFileId,
    int ModelsFolderId,
    int ReplacedElements,
    List<string> Notes);

/// <summary>
/// Generate a new AE model from the project's exchanges. Delegates to
/// <c>ActivityExchangeApiClient.Model_Generate_POSTAsync</c>.
/// </summary>
public sealed class GenerateModelTool : IAETool<GenerateModelInput, GenerateModelResult>
{
    public string ToolId => "ae.model.generate";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => false;
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];

    public string? BusyLabel(GenerateModelInput input) =>
        input.DryRun ? "Checking the model…" : "Generating the model…";

    public async Task<AEToolResult<GenerateModelResult>> ExecuteAsync(
        GenerateModelInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipeline = ctx.Services.Get<AeApiPipeline>().Pipe;
        // The client comes from awaiting ApiAsync first, and the database target is fixed at V6
        // for every call.
        var output = await (await pipeline.ApiAsync()).Model_Generate_POSTAsync(
            pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id,
            input.DryRun, input.Replace, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
            input.Plan, ct);
        ApiShim.ThrowIfFaulted(output?.Item1, "AE/Model/Generate");
        // A null reply or a missing payload throws here, so the mapping below never dereferences a
        // null o.
        var o = output?.Item2 ?? throw new InvalidOperationException("AE/Model/Generate returned no result.");
        var result = new GenerateModelResult(
            o.DryRun,
            o.ModelName,
            o.FileName,
            Counts(o.PlacedByRole),
            Counts(o.SkippedByType),
            o.Unplaced,
            o.ElementTotal,
            o.Bytes,
            o.SampleNames?.ToList() ?? new List<string>(),
            o.BlobFileId,
            o.ModelsFolderId,
            o.ReplacedElements,
            o.Notes?.ToList() ?? new List<string>());
        return AEToolResult<GenerateModelResult>.Ok(result, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }

    /// <summary>
    /// A null sequence yields an empty list, so a reply with no skipped types gives an empty
    /// SkippedByType.
    /// </summary>
    private static List<GenerateModelCount> Counts(IEnumerable<Telbevex_L3_Operations_AE_Model_ModelCount>? c) =>
        c?.Select(x => new GenerateModelCount(x.Name, x.Count)).ToList() ?? new List<GenerateModelCount>();
}
