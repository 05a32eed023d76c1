using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Desktop.AppWorkflows;

namespace Telbevex.Desktop.ChangeActivityStatus2
{
    /// <summary>
    /// The Change Status flow's required-fields gate: given the selected changes and the
    /// state sent to, returns the names of required fields left empty, or <c>null</c>.
    /// Loads in batches of six.
    /// </summary>
    internal static class RequiredFieldsGate
    {
        /// <summary>
        /// Upper bound on concurrent activity loads; each batch is awaited in full before the next
        /// one starts.
        /// </summary>
        private const int LoadsAtOnce = 6;

        public static async Task<string> RefusalAsync(IReadOnlyList<ChangeSet> changes, ActivityInstance.State newState, ActivityFullyLoaded open)
        {
            // Null or empty selection means nothing to check, so there is no refusal.
            if (changes == null || changes.Count == 0)
                return null;

            var items = new RequiredFieldRules.Item[changes.Count];
            var toLoad = new List<int>();

            for (var i = 0; i < changes.Count; i++)
            {
                var change = changes[i];
                // The activity open in the details window is judged from its in-memory state, so
                // its unsaved edits count and no load is needed.
                var local = open?.Activity;
                if (local != null && local.id == change.Activity_id)
                {
                    items[i] = new RequiredFieldRules.Item(local.InstanceAtts, local.C, change.DataChanges);
                    continue;
                }

                // Not the open activity: judge it with the overlay the change set was built with.
                var currentState = change.temp_ai_loaded?.C ?? ActivityInstance.State.None;
                items[i] = new RequiredFieldRules.Item(null, currentState, change.DataChanges);

                // With an explicit target state, only a done state needs a fresh load; with None (a
                // plain save), only changes carrying data edits whose current state is unknown or
                // already done.
                var relevant = newState != ActivityInstance.State.None
                    ? RequiredFieldRules.IsDone(newState)
                    : (change.DataChanges?.Count ?? 0) > 0 && (change.temp_ai_loaded == null || RequiredFieldRules.IsDone(currentState));
                if (relevant)
                    toLoad.Add(i);
            }

            for (var start = 0; start < toLoad.Count; start += LoadsAtOnce)
            {
                var batch = toLoad.Skip(start).Take(LoadsAtOnce).ToList();
                // Task.WhenAll keeps result order equal to batch order, so loaded[k] belongs to
                // changes[batch[k]].
                var loaded = await Task.WhenAll(batch.Select(i => LoadAsync(changes[i].Activity_id)));
                for (var k = 0; k < batch.Count; k++)
                {
                    var fresh = loaded[k]?.Activity;
                    if (fresh != null)
                        items[batch[k]] = new RequiredFieldRules.Item(fresh.InstanceAtts, fresh.C, changes[batch[k]].DataChanges);
                    // Not loaded: keep the overlaid verdict above.
                }
            }

            return RequiredFieldRules.Refusal(items, newState);
        }

        /// <summary>
        /// Returns null instead of throwing, so one failed load cannot fail the whole batch in
        /// Task.WhenAll.
        /// </summary>
        private static async Task<ActivityFullyLoaded> LoadAsync(int ai_id)
        {
            try
            {
                return await ActivityLoader.Go(ai_id, false);
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.TraceWarning($"Required check: activity {ai_id} could not be loaded: {ex.Message}");
                return null;
            }
        }
    }
}
