using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;

namespace Telbevex.L4.Toolbox.Dad.Tools.Objects;

/// <summary>Input for <see cref="GetLastModifiedTool"/>.</summary>
/// <param name="XObjId">Database id of the X_Obj the engine managed.</param>
public sealed record GetLastModifiedInput(int XObjId);

/// <summary>Read — fetches the X_Obj's last-modified UTC timestamp.</summary>
/// <remarks>
/// <para>Wraps <c>ObjsApi.Obj_LastModified_GET</c> and unwraps the
/// <c>Telbevex_L3_Operations_Dad_GetXObjLastModifiedOutput</c> envelope to a plain
/// <see cref="DateTime"/>, or <c>null</c> when no timestamp is returned.</para>
/// </remarks>
public sealed class GetLastModifiedTool : IAETool<GetLastModifiedInput, DateTime?>
{
    /// <summary>The logical tool id.</summary>
    public string ToolId => "dad.obj.last-modified";
    /// <summary>Read-kind tool.</summary>
    public ToolKind Kind => ToolKind.Read;
    /// <summary>True — reading is read-only and side-effect free.</summary>
    public bool IsIdempotent => true;
    /// <summary>Requires the DAD pipeline.</summary>
    public Type[] RequiresPipelines => new[] { typeof(DadApiPipeline) };
    /// <summary>Tags applied to this tool.</summary>
    public string[] Tags => new[] { "dad", "obj" };

    /// <inheritdoc />
    public string BusyLabel(GetLastModifiedInput _) => "Loading...";

    /// <inheritdoc />
    public async Task<AEToolResult<DateTime?>> ExecuteAsync(
        GetLastModifiedInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        // The call is scoped by the pipeline's current user, project and team ids, so the same
        // XObjId can answer differently per pipeline session.
        PipelineActivityExchange pipe = ctx.Services.Get<DadApiPipeline>().Pipe;
        Telbevex_Api_ActivityExchange_Infrastructure_Tuples_Tuple2_TrafficRouterCallInfo_GetXObjLastModifiedOutput? last =
            await (await pipe.ApiAsync()).Obj_LastModified_GETAsync(
                pipe.currentUser.id,
                pipe.proj_id,
                pipe.teamTelbevex_id,
                input.XObjId);
        // Faults are thrown before the timestamp is read, so a null result below means no
        // timestamp was returned, not a failed call.
        ApiShim.ThrowIfFaulted(last?.Item1, "DAD/Obj/LastModified");

        // DateTime strips the offset, giving Unspecified kind; the name promises UTC, but the
        // value is only UTC if the server sends a zero offset.
        DateTime? lastModified = last?.Item2?.LastModifiedUtc?.DateTime;
        return AEToolResult<DateTime?>.Ok(lastModified, new TrafficRouterCallInfo(ToolId));
    }
}
