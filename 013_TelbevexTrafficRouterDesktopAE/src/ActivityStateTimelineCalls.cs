using Telbevex.Ext.ADO.Extensions;
using Telbevex.Base.DataResults;

namespace Telbevex.TrafficRouter.DesktopAE
{
    /// <summary>
    /// Unlike the other call classes, this one always uses pipeline.db, whatever the value of
    /// ConnMethod.
    /// </summary>
    public static class ActivityStateTimelineCalls
    {
        /// <summary>
        /// Get the state timeline summary. If the timeline needs a rebuild,
        /// rebuilds it first.
        /// </summary>
        /// <param name="pipeline">The DesktopAE connection pipeline.</param>
        /// <param name="scopeId">Project ID or Team AE ID.</param>
        /// <param name="tempTableRef">Name of the temp table, passed to the rebuild.</param>
        /// <param name="progress">Optional progress reporter for rebuild operations.</param>
        public static async Task<List<ActivityStateTimelineRow>> GetOrRebuildTimeline(
            PipelineDesktopAE pipeline,
            int scopeId,
            string? tempTableRef,
            IProgress<(string message, int current, int total)>? progress = null)
        {
            if (pipeline == null) { throw new ArgumentNullException(nameof(pipeline)); }

            await pipeline.RefreshTokenIfNeeded();

            // The rebuild check, the optional rebuild and the read all run in order on one
            // background task, so the summary is always read after any rebuild has finished.
            return await Task.Run(() =>
            {
                Action<string, int, int>? progressAction = null;
                if (progress != null)
                {
                    // Adapts IProgress to the three-argument delegate that the rebuild expects.
                    // When no progress reporter is passed, the delegate stays null.
                    progressAction = (msg, cur, tot) => progress.Report((msg, cur, tot));
                }

                if (EActivityStateTimeline.NeedsRebuild(pipeline.db, scopeId))
                {
                    EActivityStateTimeline.RebuildSnapshots(pipeline.db, scopeId, tempTableRef, progressAction);
                }

                return EActivityStateTimeline.GetTimelineSummary(pipeline.db, scopeId);
            });
        }
    }
}
