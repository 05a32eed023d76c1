/*
 * Reads the DAD category id and the server and database names from the version endpoint and
 * returns them as a three-item tuple. ExecuteAsync gets the client from the DAD pipeline, sends a
 * GET with the pipe's user, project and team ids, and checks Item1 of the response before reading
 * Item2.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Dad.Tools.Version;

/// <summary>
/// Output shape <see cref="Tuple3_IntStringString"/>: <c>Item1 = DAD category id</c>,
/// <c>Item2 = server name</c>, <c>Item3 = database name</c>.
/// </summary>
public sealed class GetVersionServerDatabaseTool : IAETool<GetVersionServerDatabaseInput, Tuple3_IntStringString>
{
    public string ToolId => "dad.version.get";

    public ToolKind Kind => ToolKind.Read;

    public bool IsIdempotent => true;

    public Type[] RequiresPipelines => new[] { typeof(DadApiPipeline) };

    public string[] Tags => new[] { "dad", "version" };

    public string BusyLabel(GetVersionServerDatabaseInput _) => "Loading...";

    public async Task<AEToolResult<Tuple3_IntStringString>> ExecuteAsync(
        GetVersionServerDatabaseInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        PipelineActivityExchange pipe = ctx.Services.Get<DadApiPipeline>().Pipe;
        Api.ActivityExchange.Client.Generated.ActivityExchangeApiClient api = await pipe.ApiAsync();

        var result = await api.Version_Get_GETAsync(
            pipe.currentUser.id,
            pipe.proj_id,
            pipe.teamTelbevex_id,
            Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.DB_NONE);
        ApiShim.ThrowIfFaulted(result?.Item1, "DAD/Version");

        // If Item2 or any of its fields is null, the tuple falls back to 0 for the category id and
        // to empty strings for the names. For example, a response with only Server set yields (0,
        // server, "").
        var info = result?.Item2;
        return AEToolResult<Tuple3_IntStringString>.Ok(
            new Tuple3_IntStringString(
                info?.DadCategoryId ?? 0,
                info?.Server ?? string.Empty,
                info?.Database ?? string.Empty),
            new TrafficRouterCallInfo(ToolId));
    }
}
