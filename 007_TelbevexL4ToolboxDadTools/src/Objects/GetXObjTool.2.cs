/*
 * Fetches one XObj by calling the DAD object get endpoint through the session's DadApiPipeline and
 * converting the response with DadWrapperProjections.ToLegacyXObj. A zero or negative id returns a
 * successful null result and makes no API call.
 */
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Base.External;

namespace Telbevex.L4.Toolbox.Dad.Tools.Objects
{
    /// <summary>
    /// Loads a single XObj header via the DAD object get operation.
    /// </summary>
    public sealed class GetXObjTool : IAETool<GetXObjInput, XObj?>
    {
        /// <inheritdoc />
        public string ToolId => "dad.obj.get";

        /// <inheritdoc />
        public ToolKind Kind => ToolKind.Read;

        /// <inheritdoc />
        public bool IsIdempotent => true;

        /// <inheritdoc />
        public Type[] RequiresPipelines => new[] { typeof(DadApiPipeline) };

        /// <inheritdoc />
        public string[] Tags => new[] { "dad", "obj" };

        /// <inheritdoc />
        public string? BusyLabel(GetXObjInput input) => "Loading...";

        /// <inheritdoc />
        public async Task<AEToolResult<XObj?>> ExecuteAsync(
            GetXObjInput input, ToolContext ctx, CancellationToken ct)
        {
            // An id such as 0 or -3 never reaches the server, so the caller gets Ok(null) rather
            // than a failure.
            if (input.XObjId <= 0)
            {
                return AEToolResult<XObj?>.Ok(null, new TrafficRouterCallInfo(ToolId));
            }

            // The pipeline's Pipe supplies both the API client and the user, project and team ids
            // sent with the request below.
            var pipe = ctx.Services.Get<DadApiPipeline>().Pipe;
            var api  = await pipe.ApiAsync().ConfigureAwait(false);

            var raw = await api.DADObj_Get_GETAsync(
                untrusted_user_id:  pipe.currentUser.id,
                proj_id:  pipe.proj_id,
                teamTelbevex_id:  pipe.teamTelbevex_id,
                xObjId:    input.XObjId,
                target:  Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.DB_NONE).ConfigureAwait(false);

            // The status half of the response tuple is checked before the payload is read. If the
            // response itself is null, both raw?.Item1 and raw?.Item2 evaluate to null.
            ApiShim.ThrowIfFaulted(raw?.Item1, operationLabel: "DAD/Obj/Get");
            var output = raw?.Item2;

            var value = DadWrapperProjections.ToLegacyXObj(output);

            // Every return path is tagged with a call-info record built from this tool's ToolId.
            return AEToolResult<XObj?>.Ok(value, new TrafficRouterCallInfo(ToolId));
        }
    }
}
