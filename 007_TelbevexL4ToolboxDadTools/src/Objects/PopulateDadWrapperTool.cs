/*
 * Loads one DAD object's wrapper data through the API and projects it into the legacy
 * DadObjectWrapper. DadApiPipeline is resolved from the context, and its pipe supplies the API
 * client and the user, project and team ids. The object id is sent as given, with no positive-id
 * guard.
 */
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;

namespace Telbevex.L4.Toolbox.Dad.Tools.Objects;

public sealed class PopulateDadWrapperTool : IAETool<PopulateDadWrapperInput, DadObjectWrapper>
{
    public string ToolId => "dad.obj.sim-wrapper";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[]? RequiresPipelines => new[] { typeof(DadApiPipeline) };
    public string[] Tags => new[] { "dad", "obj" };

    public string BusyLabel(PopulateDadWrapperInput input) => "Loading...";

    public async Task<AEToolResult<DadObjectWrapper>> ExecuteAsync(PopulateDadWrapperInput input, ToolContext ctx, CancellationToken ct)
    {
        var pipeline = ctx.Services.Get<DadApiPipeline>();
        var pipe = pipeline.Pipe;
        var api = await pipe.ApiAsync();

        var tuple = await api.Obj_DadWrapper_GETAsync(
            untrusted_user_id: pipe.currentUser.id,
            proj_id: pipe.proj_id,
            teamTelbevex_id: pipe.teamTelbevex_id,
            xOBJ_ID: input.XObjId);

        // Faults throw here, so the projection only sees output from a call that did not fault.
        ApiShim.ThrowIfFaulted(tuple?.Item1, "DAD/Obj/DadWrapper");
        var output = tuple?.Item2;
        var wrapper = DadWrapperProjections.BuildLegacyDadWrapper(output);
        // A null projection is replaced by an empty wrapper, so a call that throws nothing always
        // returns a non-null Ok value.
        return AEToolResult<DadObjectWrapper>.Ok(wrapper ?? new DadObjectWrapper(), new TrafficRouterCallInfo(ToolId));
    }
}
