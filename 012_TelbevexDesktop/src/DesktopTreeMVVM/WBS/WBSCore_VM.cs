using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Base.ViewModels;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.WBS;
using Telbevex.L4.Toolbox.AE.Tools.Wbs;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Tree;
using Telbevex.WpfInterop.TreeMVVM;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.DesktopTreeMVVM.WBS
{
    /// <summary>
    /// View model for the WBS Tree Panel. Implements IDragDropInteraction so that Activity
    /// instances can be dragged from the pivot tree onto a Work Package node in the WBS tree.
    /// </summary>
    public class WBSCore_VM : WpfCore_VM, IDragDropInteraction
    {
        /// <summary>
        /// Clipboard data format for the comma-separated activity instance IDs dragged from the pivot tree.
        /// </summary>
        public const string DragFormat_ActivityIds = "WBS_ActivityIds";

        /// <summary>
        /// Set during PreviewDragOver and cleared when the cursor leaves a work package. Drop does
        /// not use it and resolves the target from the cursor position instead.
        /// </summary>
        private GenericNode_VM _dropNode;

        /// <summary>
        /// The hierarchy the panel was built for (0..n WBS Folder levels).
        /// </summary>
        public WBSSettings WBSSettings { get; set; }

        /// <summary>
        /// Per-refresh rollup map (folder id -> subtree rollup). Null until computed.
        /// </summary>
        public Dictionary<int, WbsFolderRollup> FolderRollupById { get; set; }

        /// <summary>
        /// Hide-empty-work-packages filter.
        /// </summary>
        public bool HideEmptyWorkPackages { get; set; }

        public Func<string> ScopeTable { get; set; }

        /// <summary>
        /// Raised on this instance when a WBSNode_VM has loaded its children, handing over that node.
        /// </summary>
        public event EventHandler<WBSNode_VM> ChildrenLoaded;

        public void RaiseChildrenLoaded(WBSNode_VM node)
        {
            ChildrenLoaded?.Invoke(this, node);
        }

        public void ClearDropNode()
        {
            _dropNode = null;
        }

        public GenericNode_VM GetDropNode()
        {
            return _dropNode;
        }

        public void SetDropNode(GenericNode_VM node)
        {
            _dropNode = node;
        }

        /// <summary>
        /// Called when a drag operation begins on the tree - no special action needed for WBS.
        /// </summary>
        public Task DragStart(WpfInterop.TreeMVVM.Tree tree)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Highlight the target node under the cursor as a valid drop site for an Activity, rejecting
        /// any drop outside a Work Package, and record the node so Drop can resolve it from the
        /// event args.
        /// </summary>
        public async Task PreviewDragOver(object sender, DragEventArgs e, WpfInterop.TreeMVVM.Tree tree)
        {
            // Only drags carrying activity ids are handled; anything else is refused and marked
            // handled so no other handler acts on it.
            if (!e.Data.GetDataPresent(DragFormat_ActivityIds))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            Point screenPoint = e.GetPosition(tree);
            TreeViewItem item = tree.GetTreeViewItemFromPoint(screenPoint);
            // Only a work package node accepts the drop; folders and empty space show no drop
            // effect.
            if (item?.DataContext is WBSNode_VM targetNode && targetNode.Obj?.A == ObjTypes.WorkPackage)
            {
                e.Effects = DragDropEffects.Move;
                SetDropNode(targetNode);
            }
            else
            {
                e.Effects = DragDropEffects.None;
                ClearDropNode();
            }

            e.Handled = true;
        }

        public Task<bool> IsValidDragDropTarget(object sender, DragEventArgs e, WpfInterop.TreeMVVM.Tree tree)
        {
            if (!e.Data.GetDataPresent(DragFormat_ActivityIds))
                return Task.FromResult(false);

            Point screenPoint = e.GetPosition(tree);
            TreeViewItem item = tree.GetTreeViewItemFromPoint(screenPoint);
            if (item?.DataContext is WBSNode_VM targetNode && targetNode.Obj?.A == ObjTypes.WorkPackage)
                return Task.FromResult(true);

            return Task.FromResult(false);
        }

        /// <summary>
        /// Drop handler for Activity instances dragged onto a Work Package node. Assigns each activity
        /// to the target work package (replacing any prior WP assignment) and refreshes the target node.
        /// </summary>
        public async Task Drop(object sender, DragEventArgs e, WpfInterop.TreeMVVM.Tree tree)
        {
            if (!e.Data.GetDataPresent(DragFormat_ActivityIds))
                return;

            Point screenPoint = e.GetPosition(tree);
            TreeViewItem item = tree.GetTreeViewItemFromPoint(screenPoint);
            // The hit test is repeated at drop time, because the cursor can end somewhere other
            // than the last drag-over node.
            if (!(item?.DataContext is WBSNode_VM targetNode))
                return;
            if (targetNode.Obj?.A != ObjTypes.WorkPackage)
                return;

            string idString = e.Data.GetData(DragFormat_ActivityIds) as string;
            if (string.IsNullOrWhiteSpace(idString))
                return;

            List<int> activityIds = new List<int>();
            // Blank, non-numeric and non-positive entries are skipped, so "12, x,0,7" yields 12
            // and 7.
            foreach (string part in idString.Split(','))
            {
                if (int.TryParse(part.Trim(), out int id) && id > 0)
                    activityIds.Add(id);
            }

            // If no entry parses, nothing is assigned and no notice is shown.
            if (activityIds.Count == 0)
                return;

            int wpId = targetNode.Obj.id;
            int projOrTeamId = targetNode.Obj.C;
            await AssignActivitiesToWorkPackage(activityIds, wpId, projOrTeamId);

            // Only the target node is reloaded, not the whole tree, and it is then expanded so the
            // newly assigned activities are visible.
            await targetNode.LoadChildren(this, Application.Current.Dispatcher);
            targetNode.IsExpanded = true;

            Display.Notify("Activities Assigned", $"{activityIds.Count} activity(s) assigned to {targetNode.Obj.D}.", Display2.Category.Success);
        }

        /// <summary>
        /// Assigns the given Activity instances to the given Work Package. Any prior WBS assignment is
        /// replaced (existing work package link deleted, then new link created); activities already in
        /// this work package are skipped. Afterwards the activity due dates of the work package are
        /// re-derived; a failure there is ignored.
        /// Shared by the drag-and-drop handler here and the ContextFunctions.AssignActivities menu function.
        /// </summary>
        public static async Task AssignActivitiesToWorkPackage(List<int> activityIds, int wpId, int projOrTeamId)
        {
            // Activities are handled one at a time, so a failure partway through leaves the
            // earlier ones already reassigned.
            foreach (int activityId in activityIds)
            {
                // An activity has at most one work package parent of this relation type, so this
                // lookup finds the link to replace.
                Tier1 existing = await Tools.AE.GetRelParentAsync((int)RelTypes.WorkPackage_ActivityInstance, 0, 0, activityId);
                if (existing?.rel0 != null)
                {
                    // An activity already in this work package keeps its existing link and is not
                    // deleted and recreated.
                    if (existing.o1?.id == wpId)
                        continue;

                    // The old link is deleted before the new one is created, so the activity never
                    // sits in two work packages at once.
                    await Tools.AE.DeleteRelAsync(GeneralContext.userAE.id, existing.rel0.id);
                }

                await Tools.AE.CreateRelAsync(wpId, activityId, RelTypes.WorkPackage_ActivityInstance, projOrTeamId, 0, 0);
            }

            // Due dates are derived once, after all links are in place, and only for the target
            // work package. Any error there is swallowed, so the caller's success notice and
            // refresh still run.
            try
            {
                await Tools.AE.DeriveActivityDueDatesAsync(new List<int> { wpId }, projOrTeamId, false);
            }
            catch (Exception)
            {
            }
        }
    }
}
