/*
 * Fetches activity state timeline rows for one scope, either straight from the database or through
 * the web API. The database path first asks whether the stored snapshots for the scope need
 * rebuilding, rebuilds them synchronously when they do, and then reads the summary. The API path
 * sends the same scope and temp table reference along with the pipeline's user, project and team
 * ids. It merges the returned call info into callinfo and converts the returned data into the row
 * list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telbevex.Ext.ADO.Extensions;
using Telbevex.Base.DataResults;
using Telbevex.TrafficRouter.Base.A2B_Core;

namespace Telbevex.TrafficRouter.DesktopAE
{
    /// <summary>
    /// Phase 3a — Activity State Timeline route.
    ///
    /// ADO path:
    ///   1. If EActivityStateTimeline.NeedsRebuild() is true, runs
    ///      RebuildSnapshots() first.
    ///   2. Calls GetTimelineSummary() and returns the result.
    ///
    /// API path:
    ///   Calls the ActivityStateTimeline_GET endpoint.
    /// </summary>
    public class ActivityStateTimelineRoute
        : BaseDesktopAERoute<List<ActivityStateTimelineRow>>
    {
        /// <summary>
        /// Scope whose snapshots are checked, rebuilt and summarised; it is passed unchanged to
        /// both paths.
        /// </summary>
        private readonly int _scopeId;
        /// <summary>
        /// Temp table reference used only by the rebuild on the database path and sent as-is on the
        /// API path.
        /// </summary>
        private readonly string _tempTableRef;
        /// <summary>
        /// Optional progress callback, possibly null, handed only to the snapshot rebuild; the API
        /// path never reports progress.
        /// </summary>
        private readonly Action<string, int, int>  _onProgress;

        public ActivityStateTimelineRoute(
            PipelineDesktopAE pipeline,
            int scopeId,
            string tempTableRef,
            Action<string, int, int> onProgress = null)
            : base(pipeline)
        {
            _scopeId = scopeId;
            _tempTableRef = tempTableRef;
            _onProgress = onProgress;
        }

        // ========================================================
        // ADO
        // ========================================================

        public async override Task<List<ActivityStateTimelineRow>> GetFromAdoAsync()
        {
            // ----------------------------------------------------------
            // Check staleness — rebuild if needed before querying.
            // ----------------------------------------------------------
            if (Telbevex.Ext.ADO.Extensions.EActivityStateTimeline.NeedsRebuild(pipeline.db, _scopeId))
            {
                // The two timestamps bracket the rebuild in callinfo, so its duration shows in the
                // call log.
                callinfo.AddTimestamp("Snapshot data stale or missing — rebuilding.");
                Telbevex.Ext.ADO.Extensions.EActivityStateTimeline.RebuildSnapshots(
                    pipeline.db, _scopeId, _tempTableRef, _onProgress);
                callinfo.AddTimestamp("Rebuild complete.");
            }

            // The summary is read only after any rebuild has finished, so it reflects the
            // refreshed snapshots.
            return EActivityStateTimeline.GetTimelineSummary(
                pipeline.db, _scopeId);
        }

        // ========================================================
        // API
        // ========================================================

        public async override Task<List<ActivityStateTimelineRow>> GetFromApiAsync()
        {
            var converted = await pipeline.api.ActivityStateTimeline_GETAsync(
                pipeline.currentUser.id,
                pipeline.proj_id,
                pipeline.teamTelbevex_id,
                _scopeId,
                _tempTableRef);

            // A null API reply is returned as null without touching callinfo.
            if (converted == null) return null;

            // Item1 carries the server's call info and Item2 the data; the call info is merged
            // before the data is converted.
            callinfo.AppendAndUpdate(
                A2B_TrafficRouterCallInfo.Go(converted.Item1));

            return A2B_DataResults.Go(converted.Item2);
        }
    }
}
