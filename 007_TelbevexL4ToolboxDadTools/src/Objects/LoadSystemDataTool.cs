/*
 * Reads the system-side attribute rows of one XObj by calling Obj_SystemAtts_GET and projecting
 * its Atts collection into DataAtt items. The steps run in a fixed order. The tool resolves the
 * DadApiPipeline from the context's services and awaits its API client. It then calls the endpoint
 * with the session's user, project and team ids and passes the status to ApiShim.ThrowIfFaulted.
 * Only then does it convert the payload. A zero or negative id returns an empty list without any
 * API call.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Shims;
using Telbevex.Api.ActivityExchange.Client.Generated;

namespace Telbevex.L4.Toolbox.Dad.Tools.Objects
{
    /// <summary>
    /// Loads the <b>system</b>-side attribute rows for an XObj via
    /// <c>Obj/SystemAtts_GET</c>.
    ///
    /// This tool projects to <see cref="List{T}"/> of <see cref="DataAtt"/>.
    /// </summary>
    public sealed record LoadSystemDataInput(int XObjId);

    /// <summary>Tool implementation. Read-only, idempotent.</summary>
    public sealed class LoadSystemDataTool : IAETool<LoadSystemDataInput, List<DataAtt>>
    {
        /// <inheritdoc />
        public string ToolId => "dad.obj.system-atts";

        /// <inheritdoc />
        public ToolKind Kind => ToolKind.Read;

        /// <inheritdoc />
        public bool IsIdempotent => true;

        /// <inheritdoc />
        public Type[] RequiresPipelines => new[] { typeof(DadApiPipeline) };

        /// <inheritdoc />
        public string[] Tags => new[] { "dad", "obj", "data" };

        /// <inheritdoc />
        public string? BusyLabel(LoadSystemDataInput input) => "Loading...";

        /// <inheritdoc />
        public async Task<AEToolResult<List<DataAtt>>> ExecuteAsync(
            LoadSystemDataInput input, ToolContext ctx, CancellationToken ct)
        {
            // An id of 0 or less yields a new empty list, so this path never touches the services
            // or the network.
            if (input.XObjId <= 0)
            {
                return AEToolResult<List<DataAtt>>.Ok(new List<DataAtt>(), new TrafficRouterCallInfo(ToolId));
            }

            // The pipeline is looked up per call, so the session values used below are whatever
            // the pipeline holds at the time of execution.
            var pipe = ctx.Services.Get<DadApiPipeline>().Pipe;
            var api  = await pipe.ApiAsync().ConfigureAwait(false);

            var raw = await api.Obj_SystemAtts_GETAsync(
                untrusted_user_id:  pipe.currentUser.id,
                proj_id:  pipe.proj_id,
                teamTelbevex_id:  pipe.teamTelbevex_id,
                xObjId:    input.XObjId,
                target:  Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.DB_NONE).ConfigureAwait(false);

            // The status is checked before the payload is touched, under the label
            // "DAD/Obj/SystemAtts". A null response makes both tuple reads null.
            ApiShim.ThrowIfFaulted(raw?.Item1, operationLabel: "DAD/Obj/SystemAtts");
            var output = raw?.Item2;

            // The rows and the requesting XObjId go together into the same projection used for
            // summary rows.
            var atts = DadWrapperProjections.ToLegacyDataAtts(output?.Atts, input.XObjId);

            return AEToolResult<List<DataAtt>>.Ok(atts, new TrafficRouterCallInfo(ToolId));
        }
    }
}
