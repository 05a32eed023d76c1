using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Telbevex.Tools.Admin;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Objects;

/// <summary>Input carrying the identifier of the generic object to load.</summary>
/// <param name="Id">The identifier of the generic object to load.</param>
public sealed record TelbevexLoadObjInput(int Id);

/// <summary>
///     Load a generic Telbevex object (Obj) by id.
/// </summary>
public sealed class TelbevexLoadObjTool : IAETool<TelbevexLoadObjInput, Obj>
{
    /// <inheritdoc/>
    public string ToolId => "telbevex.obj.load";
    /// <inheritdoc/>
    public ToolKind Kind => ToolKind.Read;
    /// <inheritdoc/>
    public bool IsIdempotent => true;
    /// <inheritdoc/>
    public Type[] RequiresPipelines => [typeof(PipelineActivityExchange)];
    /// <inheritdoc/>
    public string[] Tags => ["telbevex", "obj", "composite"];
    /// <inheritdoc/>
    public string BusyLabel(TelbevexLoadObjInput _) => "Loading...";

    /// <inheritdoc/>
    public async Task<AEToolResult<Obj>> ExecuteAsync(TelbevexLoadObjInput input, ToolContext ctx, CancellationToken ct)
    {
        var ap = ctx.Services.Get<PipelineActivityExchange>();
        var api = await ap.ApiAsync();
        // Besides the object id, the user, project and team ids from the pipeline are sent, so the
        // same id can load differently for a different session.
        var t = await api.Obj_Load_GETAsync(input.Id,
            new int?(ap.currentUser.id), new int?(ap.proj_id), new int?(ap.teamTelbevex_id),
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);
        // Any fault in the call info is thrown here, before the payload is looked at.
        ApiShim.ThrowIfFaulted(t?.Item1, "Telbevex/Obj/Load");
        var dto = t?.Item2?.Obj;
        // The null-forgiving operator only silences the compiler; when the response or its Obj is
        // missing, whatever AdminConvert.Obj returns is passed on unchecked.
        return AEToolResult<Obj>.Ok(AdminConvert.Obj(dto)!, new TrafficRouterCallInfo(ToolId));
    }
}

/// <summary>
///     Input for updating a single field of a generic object.
/// </summary>
/// <param name="Id">The identifier of the generic object.</param>
/// <param name="Field">The name of the field to update.</param>
/// <param name="Value">The new value for the field.</param>
public sealed record TelbevexUpdateObjFieldInput(int Id, string Field, int Value);
