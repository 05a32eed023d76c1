using System.Collections.Generic;
using System.Linq;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Wbs
{
    /// <summary>
    /// One row of WBS work-package rollup. Context-filtered per-state counts + due/
    /// started/accepted timestamps over a WP's activities, per the caller's authority
    /// scope. <c>StateCounts</c> = all the WP's activities (the WBS dot strip);
    /// <c>ScopeStateCounts</c> = only activities the WBS record scope can show (the
    /// activity-list strip) and is null when the scope is unrestricted.
    /// </summary>
    public sealed record WbsWorkPackageRollup(int WorkPackageId, int ActivityCount, int ApprovedCount, int StartedCount, long? MinDueDateTicks, long? MaxDueDateTicks, long? StartedTicks, long? AcceptedTicks, IReadOnlyDictionary<int, int> StateCounts, IReadOnlyDictionary<int, int> ScopeStateCounts = null)
    {
        /// <summary>The state histogram for the activity strip — the scoped one when
        /// the account is restricted, else all of the WP's activities.</summary>
        public IReadOnlyDictionary<int, int> ShownStateCounts => ScopeStateCounts ?? StateCounts;

        /// <summary>Total activities shown on the activity strip — the sum of the scoped
        /// counts when restricted (may differ from <see cref="ActivityCount"/>), else
        /// the WP's full activity count.</summary>
        public int ShownActivityCount => ScopeStateCounts != null ? System.Linq.Enumerable.Sum(ScopeStateCounts.Values) : ActivityCount;
    }

    /// <summary>The immediate children of a WBS folder: its child folders (with a has-children
    /// flag each, for the expander) plus the WorkPackages attached to it with their system
    /// attributes + context-filtered rollups (activity count, per-state histogram,
    /// due/started/accepted span).
    ///
    /// The has-children test is a SERVER flag, NOT a pre-materialised child list, so callers
    /// can build each subfolder's shells lazily on expand. Carried in one reply so the whole
    /// load — folders, WP shells, rollups — is a single service round-trip.</summary>
    public sealed record WbsFolderChildren(
        List<Folder> Folders,
        Dictionary<int, bool> FolderHasChildrenById,
        List<WorkPackage> WorkPackages,
        Dictionary<int, WbsWorkPackageRollup> RollupByWorkPackageId);

    /// Composite READ tool: one call returns everything the WBS renderer needs for ONE
    /// folder level — the child folders and the WorkPackages attached to it — enriched
    /// per-WP with system attributes and a rollup, all under the caller's authority scope.
    /// Drives the lazy, on-demand level builds: each expand is its own call.
    public sealed class GetWbsFolderChildrenTool : IAETool<GetWbsFolderChildrenInput, WbsFolderChildren>
    {
        public string ToolId => "ae.wbs.get-folder-children";
        public ToolKind Kind => ToolKind.Read;
        public bool IsIdempotent => true;
        public System.Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };
        public string[] Tags => new[] { "composite" };
        public string BusyLabel(GetWbsFolderChildrenInput _) => "Loading work packages...";

        public async System.Threading.Tasks.Task<AEToolResult<WbsFolderChildren>> ExecuteAsync(GetWbsFolderChildrenInput input, ToolContext ctx, System.Threading.CancellationToken ct)
        {
            var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
            var p = await pipe.ApiAsync();

            // The read goes to the replica, so it may lag behind recent writes. That is acceptable
            // for this idempotent read tool.
            var tuple = await p.Wbs_FolderChildren_GETAsync(pipe.currentUser.id, pipe.proj_id, pipe.teamTelbevex_id,
                input.FolderId, input.Recursive, input.IncludeStateTimes, input.ScopeTable,
                Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
            // Checked before the payload is read, so a faulted reply never yields a partial
            // result. A null reply gives null to the check, and every section below then stays
            // empty.
            ApiShim.ThrowIfFaulted(tuple?.Item1, "AE/Wbs/FolderChildren");
            var payload = tuple?.Item2;

            var folders = new List<Folder>();
            var folderHasChildrenById = new Dictionary<int, bool>();
            // A missing folder list and an empty one produce the same empty result.
            if (payload?.Folders != null)
                foreach (var r in payload.Folders)
                    if (ApiShim.ToLegacyObjFromSimple(new Telbevex_L3_Operations_AE_SimpleObjRow
                        { Id = r.Id, A = r.A, B = r.B, C = r.C, D = r.D, E = r.E }) is Folder f)
                    {
                        folders.Add(f);
                        // Only rows that convert to a Folder get a flag, so every key here matches
                        // an entry in folders. A repeated id overwrites the earlier flag but still
                        // adds a second Folder.
                        folderHasChildrenById[f.id] = r.HasChildren;
                    }

            var workPackages = new List<WorkPackage>();
            if (payload?.WorkPackages != null)
                foreach (var wr in payload.WorkPackages)
                    if (ApiShim.ToLegacyObjFromSimple(wr.WorkPackage) is WorkPackage wp)
                    {
                        // System attributes are applied before the package is added, so every
                        // listed WorkPackage already carries them.
                        ApiShim.PopulateSystemAttsFromSimple(wp, wr.SystemAtts);
                        workPackages.Add(wp);
                    }

            var rollupByWorkPackageId = new Dictionary<int, WbsWorkPackageRollup>();
            if (payload?.Rollups != null)
                foreach (var rr in payload.Rollups)
                {
                    // StateCounts is never null on the record: a missing list from the server
                    // becomes an empty histogram.
                    var counts = new Dictionary<int, int>();
                    if (rr.StateCounts != null)
                        foreach (var sc in rr.StateCounts) counts[sc.State] = sc.Count;
                    // Stays null when the server sends no scoped counts, which marks the scope as
                    // unrestricted. An empty list still yields an empty dictionary, so
                    // ShownActivityCount is then 0 rather than ActivityCount.
                    Dictionary<int, int> scopeCounts = null;
                    if (rr.ScopeStateCounts != null)
                    {
                        scopeCounts = new Dictionary<int, int>();
                        foreach (var sc in rr.ScopeStateCounts) scopeCounts[sc.State] = sc.Count;
                    }
                    // Keyed by WorkPackageId, so a repeated id in the reply keeps only the last
                    // rollup. A work package with no rollup row gets no entry here, and callers
                    // must handle the missing key.
                    rollupByWorkPackageId[rr.WorkPackageId] = new WbsWorkPackageRollup(
                        rr.WorkPackageId, rr.ActivityCount, rr.ApprovedCount, rr.StartedCount,
                        rr.MinDueDateTicks, rr.MaxDueDateTicks, rr.StartedTicks, rr.AcceptedTicks, counts, scopeCounts);
                }

            return AEToolResult<WbsFolderChildren>.Ok(
                new WbsFolderChildren(folders, folderHasChildrenById, workPackages, rollupByWorkPackageId),
                new Telbevex.Base.TrafficRouterCallInfo(ToolId));
        }
    }
}
