/*
 * Copies a qualification type through the activity-exchange API and turns the response into a
 * legacy user qualification type object. ExecuteAsync takes the pipeline from the tool context's
 * services and gets the API client from it. It then posts the pipeline's current user, project and
 * team ids along with the input's id and display name. The fault part of the response is checked
 * before the output is read. A missing output, or a conversion that yields another type, still
 * ends in a successful result carrying null.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Scopes;

/// <summary>
/// Composite tool that invokes the server-wrapper API and returns a materialized <see cref="Telbevex.Base.Objects.UserQualificationType"/>
/// rebuilt from <c>QualificationTypeAECopyOutput.QualificationType</c> via <see cref="ApiShim.ToLegacyObjFromSimple"/>
/// and <see cref="ApiShim.PopulateSystemAttsFromSimple"/>.
/// </summary>
public sealed class GetAECopyFromTelbevexTool : IAETool<GetAECopyFromTelbevexInput, Telbevex.Base.Objects.UserQualificationType>
{
    public string ToolId => "ae.scopes.get-ae-copy-from-telbevex";
    public ToolKind Kind => ToolKind.Write;
    public bool IsIdempotent => false;
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };
    public string[] Tags => new[] { "composite" };

    public string BusyLabel(GetAECopyFromTelbevexInput _) => "Loading qualification type...";

    public async Task<AEToolResult<Telbevex.Base.Objects.UserQualificationType>> ExecuteAsync(
        GetAECopyFromTelbevexInput input, ToolContext ctx, CancellationToken ct)
    {
        PipelineActivityExchange pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        ActivityExchangeApiClient api = await pipe.ApiAsync();

        // A null DisplayName is sent as an empty string, and the target is fixed at V6 whatever
        // the caller wants.
        var tuple = await api.QualificationType_AECopyFromTelbevex_POSTAsync(
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            input.TelbevexId,
            input.DisplayName ?? string.Empty,
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);

        ApiShim.ThrowIfFaulted(tuple?.Item1, "AE/QualificationType/AECopyFromTelbevex");

        Telbevex_L3_Operations_AE_QualificationTypeAECopyOutput? output = tuple?.Item2;
        // A null tuple and a null QualificationType both reach this branch, so a success carrying
        // null means nothing came back, not that the call failed.
        if (output?.QualificationType is null)
            return AEToolResult<Telbevex.Base.Objects.UserQualificationType>.Ok(null, new Telbevex.Base.TrafficRouterCallInfo(ToolId));

        // `as` yields null when the rebuilt object is some other Obj type; system attributes are
        // then skipped and null is returned as a success.
        var legacyObj = ApiShim.ToLegacyObjFromSimple(output.QualificationType) as Telbevex.Base.Objects.UserQualificationType;
        if (legacyObj is not null)
            ApiShim.PopulateSystemAttsFromSimple(legacyObj, output.SystemAtts);

        return AEToolResult<Telbevex.Base.Objects.UserQualificationType>.Ok(legacyObj, new Telbevex.Base.TrafficRouterCallInfo(ToolId));
    }
}
