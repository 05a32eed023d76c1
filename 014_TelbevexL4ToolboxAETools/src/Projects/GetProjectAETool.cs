using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Projects
{
    /// <summary>
    /// Input for <see cref="GetProjectAETool"/>: reads the pipeline's current project.
    /// No parameters — the identity is on the pipeline.
    /// </summary>
    public sealed record GetProjectAEInput;

    /// <summary>
    /// Reads the user's current project through the generated REST client. Projects are
    /// <c>ObjTypeId</c> 601: load via <c>Obj/Query</c>, then merge the <c>SystemAtts</c>
    /// of the loaded project.
    /// </summary>
    public sealed class GetProjectAETool : IAETool<GetProjectAEInput, Project>
    {
        /// <inheritdoc />
        public string ToolId => "ae.projects.get-current";
        /// <inheritdoc />
        public ToolKind Kind => ToolKind.Read;
        /// <inheritdoc />
        public bool IsIdempotent => true;
        /// <inheritdoc />
        public Type[] RequiresPipelines => new Type[] { typeof(AeApiPipeline) };
        /// <inheritdoc />
        public string? BusyLabel(GetProjectAEInput input) => "Loading project...";

        /// <inheritdoc />
        public async Task<AEToolResult<Project>> ExecuteAsync(GetProjectAEInput input, ToolContext ctx, CancellationToken ct)
        {
            var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
            var api = await pipe.ApiAsync();

            // Top = 1 limits the query to a single row of type 601; the current project is taken
            // from the pipeline's proj_id rather than from a filter here.
            var result = await api.Obj_Query_POSTAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
                new Telbevex_L3_Operations_ObjQueryInput { ObjTypeId = (int)ObjTypes.Project, Filter = new Telbevex_L0_Storage_MSSQL_Model_RowFilter { Top = 1 } });
            ApiShim.ThrowIfFaulted(result?.Item1, "Primitives/Obj/Query (ProjectAE)");

            var rows = result?.Item2;
            // An absent or empty row list yields null, so the first row is read only when at least
            // one exists.
            var gen = rows is not null && rows.Count > 0 ? rows.First() : null;
            if (gen is null) return AEToolResult<Project>.Ok(null, new TrafficRouterCallInfo(ToolId));

            // The cast returns null when the converted object is not a Project, and that case
            // returns a successful null result instead of throwing.
            var p = ApiShim.ToLegacyObjFromGeneric(gen) as Project;
            if (p is null) return AEToolResult<Project>.Ok(null, new TrafficRouterCallInfo(ToolId));

            // Merge the project's system attributes as legacy DataAtts.
            var atts = await api.Data_GetSystemAtts_GETAsync(p.id, (int)ObjTypes.Project, pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
            // A fault on the attribute read throws after the project has loaded, so no partly
            // populated project is ever returned.
            ApiShim.ThrowIfFaulted(atts?.Item1, "Primitives/Data/GetSystemAtts (ProjectAE)");
            // The same type id 601 used for the query is passed to the conversion so the
            // attributes map against the project type.
            ApiShim.PopulateSystemAtts(p, ApiShim.ToLegacyDataAttsFromSystemAtts(atts?.Item2, (int)ObjTypes.Project));
            return AEToolResult<Project>.Ok(p, new TrafficRouterCallInfo(ToolId));
        }
    }
}
