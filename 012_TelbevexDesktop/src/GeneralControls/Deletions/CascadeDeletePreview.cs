using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.L4.Toolbox.AE.Tools.Deletions;
using Telbevex.L4.Toolbox.Core;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.GeneralControls.Deletions
{
    /// <summary>
    /// The shared "preview the cascade, ask, then delete" flow.
    ///
    /// The flow:
    ///   1. ask the <see cref="CascadeDeletePreviewTool"/> for the plan of every target;
    ///   2. show the plans in the <see cref="CascadeDeletePreviewWindow"/> as an explicit, cancellable step — the user reads
    ///      the cascade and either proceeds or cancels;
    ///   3. only on "Proceed" does it call the live <see cref="CascadeDeleteTool"/> for each allowed target.
    ///
    /// A <c>true</c> return means a delete actually ran; <c>false</c> means the user cancelled, the preview failed, or there
    /// was nothing to delete — the caller treats <c>false</c> as "nothing changed".
    /// </summary>
    public static class CascadeDeletePreview
    {
        /// <summary>
        /// One deleteable target: the row's objId plus the Rel role it lives at, and the type name and description used in the prompt.
        /// </summary>
        public readonly record struct Target(int ObjId, int Role, string TypeName, string Description);

        #region Public API

        /// <summary>
        /// Previews and (on confirm) deletes ONE row at the given role, skipping the preview for id-less (not-yet-existing)
        /// rows. Returns <c>true</c> iff a delete ran.
        /// </summary>
        /// <param name="objId">The row's objId. Non-positive (a not-yet-existing, id-less row) → <c>false</c> with no prompt.</param>
        /// <param name="role">The role of the Rel the row lives at.</param>
        /// <param name="typeName">Human type label for the prompt line (e.g. "Group").</param>
        /// <param name="description">Its description, named in the prompt.</param>
        public static Task<bool> ConfirmAndDeleteAsync(int objId, int role, string typeName, string description)
            => ConfirmAndDeleteAsync(new[] { new Target(objId, role, typeName, description) });

        /// <summary>
        /// Previews and (on confirm) deletes a BATCH of rows in ONE confirmation. Every target is previewed first and
        /// presented together. Targets without a positive objId are skipped. Returns <c>true</c> iff at least one delete ran.
        /// </summary>
        public static async Task<bool> ConfirmAndDeleteAsync(IReadOnlyList<Target> targets)
        {
            // Only rows with a positive objId exist in the store; e.g. targets with ids 0, 12 and
            // -1 leave just 12 to preview and delete.
            var withId = targets.Where(t => t.ObjId > 0).ToList();
            if (withId.Count == 0)
                return false; // nothing durable to delete — id-less drafts get no confirmation and no engine call

            return await ExecuteViaPreviewWindowAsync(withId);
        }
        #endregion

        #region Implementation

        /// <summary>
        /// Previews every target, shows the single confirmation window, then either deletes every allowed target at its own
        /// stored role or returns without deleting.
        /// </summary>
        private static async Task<bool> ExecuteViaPreviewWindowAsync(IReadOnlyList<Target> items)
        {
            var plans = new List<CascadeDeletePreviewWindow.TargetPlan>();
            // Every target is previewed before any window is shown, so the user confirms against
            // the whole cascade at once.
            foreach (var t in items)
            {
                var probe = await GeneralContext.Tools.Execute<CascadeDeleteInput, CascadeDeletePlanResult>(
                    new CascadeDeletePreviewTool(),
                    new CascadeDeleteInput(t.ObjId, t.Role),
                    busy: null, false, true, false);
                // One failed preview aborts the whole batch before the window opens, so nothing is
                // deleted, not even targets whose previews succeeded.
                if (!probe.Success || probe.Value is null)
                {
                    Display2.ErrorDialog("Delete preview failed",
                        probe.UserMessage ?? $"Could not preview the delete of #{t.ObjId} — check the diagnostics log.");
                    return false;
                }

                plans.Add(new CascadeDeletePreviewWindow.TargetPlan(t.ObjId, t.Role, t.TypeName, t.Description, probe.Value));
            }

            var window = new CascadeDeletePreviewWindow();
            window.LoadMany(plans);
            // A delete needs both a true dialog result and Proceed; closing the window any other
            // way counts as a cancel.
            if (CustomChromeLibrary.ModalDialog.Show(window, null) != true || !window.Proceed)
                return false;

            var anyDeleted = false;
            foreach (var p in plans)
            {
                // Only a plan marked Allowed at preview time is deleted, so the outcome matches
                // what the window showed for each target.
                if (!p.Plan.Allowed)
                    continue; // refused targets are named, not acted on

                // Targets are deleted one at a time in preview order; a failed delete does not
                // stop the remaining ones.
                var result = await GeneralContext.Tools.Execute<CascadeDeleteInput, CascadeDeletePlanResult>(
                    new CascadeDeleteTool(),
                    new CascadeDeleteInput(p.ObjId, p.Role), // the target's own stored role
                    busy: null, true, false, true);
                // The result is true if any single delete succeeded, so a partly failed batch
                // still tells the caller that something changed.
                anyDeleted |= result.Success;
            }

            return anyDeleted;
        }
        #endregion
    }
}
