using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.WBS.Gantt;
using Telbevex.L4.Toolbox.AE.Tools.Wbs;
using Telbevex.WpfInterop.Tree;
using System.Collections.Generic;

namespace Telbevex.Desktop.DesktopTreeMVVM.WBS;

/// <summary>
/// Holds the gantt chart input tree and computed layout.
///
/// TreeNodes are collected from the actual loaded screen tree
/// during RebuildFromTree(). No external data source needed.
/// </summary>
public class GanttData_VM
{
    public List<GanttInputNode> TreeNodes { get; set; } = new();
    public GanttTimeScale TimeScale { get; set; } = new();

    /// <summary>
    /// Per-folder rollup of children's dates, exposed as a lookup and
    /// passed to the layout computation.
    /// </summary>
    public Dictionary<int, WbsFolderRollup> FolderRollupById { get; set; } = new();

    public GanttLayout? Layout { get; set; }

    /// Recomputes gantt layout from current TreeNodes.
    public void RefreshLayout()
    {
        Layout = GanttLayout.Compute(TreeNodes, TimeScale, FolderRollupById);
    }

    /// <summary>
    /// Walks the screen tree and collects the gantt input at every level,
    /// then recomputes the layout.
    /// </summary>
    public void RebuildFromTree(ObjNode_VM root, WBSSettings? wbsSettings,
        int levelCount, Dictionary<int, string>? activityStateHex = null)
    {
        TreeNodes.Clear();
        CollectTreeNodes(root, null, 0, true, wbsSettings, levelCount, null, activityStateHex);
        RefreshLayout();
    }

    private void CollectTreeNodes(
        ObjNode_VM node, int? parentNodeId, int depth, bool parentVisible,
        WBSSettings? wbsSettings, int levelCount, string? parentColourHex = null,
        Dictionary<int, string>? activityStateHex = null)
    {
        // Proof-card placeholder / Activities-container placeholder — synthesise
        // a gantt input node with NodeId=0 and no Obj. Comes BEFORE the
        // Folder/WorkPackage guard because placeholders have Obj==null.
        if (node.Obj == null)
        {
            // A proof card points at its parent work package; any other placeholder becomes an
            // activity spacer.
            bool isPlaceholder = node is WBSNode_VM wbsP && wbsP.IsProofCard;
            TreeNodes.Add(new GanttInputNode
            {
                NodeId = 0, ParentNodeId = parentNodeId, ObjType = 0,
                Name = node.Description ?? "",
                Level = levelCount + 1,
                IsExpanded = false, IsVisible = parentVisible,
                ColourHex = parentColourHex ?? WBSSettings.WorkPackageColour,
                IsActivitySpacer = !isPlaceholder,
                IsProofCard = isPlaceholder,
                ProofCardForWpId = isPlaceholder ? parentNodeId : null
            });
            return;
        }

        var obj = node.Obj;
        // Types 601 and 607 add no row; their children are collected with no parent id and as
        // visible, so they start new top-level rows.
        if (obj.A == ObjTypes.Project || obj.A == ObjTypes.Team)
        {
            if (node.ChildrenLoaded && node.Children != null)
            {
                foreach (var child in node.Children)
                {
                    if (child is ObjNode_VM childObj)
                        CollectTreeNodes(childObj, null, depth + 1, true, wbsSettings, levelCount, null, activityStateHex);
                }
            }
            return;
        }

        // Activity container node (type 611) — a spacer row, coloured by its
        // activity state when one is known.
        if (obj.A == ObjTypes.ActivityInstance)
        {
            // The colour inherited from above is used unless the activity state map has an entry
            // for obj.C.
            string actColor = parentColourHex ?? WBSSettings.WorkPackageColour;
            if (activityStateHex != null &&
                activityStateHex.TryGetValue(obj.C, out string? actStateColor))
                actColor = actStateColor;
            TreeNodes.Add(new GanttInputNode
            {
                NodeId = obj.id, ParentNodeId = parentNodeId, ObjType = obj.A,
                Name = obj.D ?? "",
                Level = levelCount + 1,
                IsExpanded = false, IsVisible = parentVisible,
                ColourHex = actColor,
                IsActivitySpacer = true
            });
            return;
        }

        // Anything but these types, and whatever sits below them, is left out of the chart.
        if (obj.A != ObjTypes.Folder && obj.A != ObjTypes.WorkPackage)
            return;

        // A 606 folder uses its own C as its level when positive, else its depth; a 616 work
        // package always sits at levelCount, for example level 3 when three levels are active.
        int level = obj.A == ObjTypes.Folder
            ? (obj.C > 0 ? obj.C : depth)
            : levelCount;

        string colourHex;
        if (obj.A == ObjTypes.WorkPackage)
            colourHex = "#9E9E9E";
        else if (wbsSettings != null)
            colourHex = wbsSettings.GetLevelColour(level);
        else
            colourHex = WBSSettings.GetDefaultLevelColour(level);

        var inputNode = new GanttInputNode
        {
            NodeId = obj.id,
            ParentNodeId = parentNodeId,
            ObjType = obj.A,
            Name = obj.D ?? "",
            Level = level,
            IsExpanded = (obj.A == ObjTypes.Folder || obj.A == ObjTypes.WorkPackage) && node.IsExpanded,
            IsVisible = parentVisible,
            ColourHex = colourHex,
            WorkPackageObj = obj.A == ObjTypes.WorkPackage ? obj as Telbevex.Base.Objects.WorkPackage : null,
            Rollup         = obj.A == ObjTypes.WorkPackage ? (node as WBSNode_VM)?.Rollup : null
        };
        TreeNodes.Add(inputNode);

        // A row shows only when every ancestor is expanded; one collapsed folder hides the whole
        // subtree under it.
        bool childrenVisible = parentVisible && node.IsExpanded;
        if (node.ChildrenLoaded && node.Children != null)
        {
            // Children of a folder take the folder's own level colour; children
            // of a work package take the colour passed down from the folder
            // above it.
            string childColour = obj.A == ObjTypes.Folder
                ? colourHex
                : (parentColourHex ?? colourHex);

            foreach (var child in node.Children)
            {
                if (child is ObjNode_VM childObj)
                    CollectTreeNodes(childObj, obj.id, depth + 1, childrenVisible, wbsSettings, levelCount, childColour, activityStateHex);
            }
        }
    }
}
