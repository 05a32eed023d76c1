using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Base.ViewModels;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Desktop.WBS;
using Telbevex.L4.Toolbox.AE.Tools.Wbs;
using Telbevex.WpfInterop.StateRollup;
using Telbevex.WpfInterop.Tree;
using Material.Icons;

namespace Telbevex.Desktop.DesktopTreeMVVM.WBS;

/// <summary>
/// Tree node for the work breakdown. Folders and work packages get an icon and level colour from
/// their object type, and a bar of activity-state counts from the rollups held by the core.
/// </summary>
public class WBSNode_VM : ObjNode_VM
{
    // Positional state counts, zero for missing states.
    public List<int> StateCount { get; private set; } = new List<int>();

    public WBSNode_VM()
    {
    }

    // Rollup data — only populated for work packages
    public WbsWorkPackageRollup Rollup { get; set; }

    // Marks a synthetic proof-card node.
    public bool IsProofCard { get; set; }

    // Applies a folder's rolled-up state counts to this node's bar.
    public void ApplyStateRollup(IReadOnlyDictionary<int, int> stateCounts, List<Base.ActivityStateForAppScope> groupedActivityStates)
    {
        // Converts the state-to-count map into a positional list, with zero where a state is
        // missing. A null map comes in from a work package that has no rollup.
        StateCount = StateRollupDisplay.PositionalFromStateDictionary(stateCounts);

        // Groups the positional counts by the scope's grouped activity states, so the bar shows
        // one segment per group.
        List<Base.ActivityStateForAppScope> grouped = PivotNode_VM.GetGroupedStateCounts(StateCount, groupedActivityStates);
        SetStateRollup(grouped);
    }

    public override void InitFromObj(WpfCore_VM core, Obj o)
    {
        base.InitFromObj(core, o);

        // Stamp WBS icon by obj type.
        if (o is null) return;
        // The settings are null when the core is not a WBSCore_VM or the project has none. The
        // default level colours are used in that case.
        WBSSettings settings = (core as WBSCore_VM)?.WBSSettings;
        switch (o.A)
        {
            // The folder and work package cases name the same types that LoadChildren matches.
            case ObjTypes.Folder: // Work Package Folder
                // The folder's depth is its level. o.C can be 0 when the level wasn't
                // stamped; fall back to walking the parent chain then.
                int folderLevel = o.C > 0 ? o.C : ComputeLevelFromParentChain();
                string folderHex = settings != null
                    ? settings.GetLevelColour(folderLevel)
                    : WBSSettings.GetDefaultLevelColour(folderLevel);
                // IconBrushKey is cleared so that the explicit IconColour decides how the icon is
                // drawn.
                IconKind = MaterialIconKind.Folder;
                IconBrushKey = null;
                // ColorConverter throws on a string it cannot parse, so every level colour must be
                // a valid colour string.
                IconColour = (Color)ColorConverter.ConvertFromString(folderHex);
                RaisePropertyChanged(nameof(IconKind));
                RaisePropertyChanged(nameof(IconColour));
                break;

            case ObjTypes.WorkPackage: // Work Package
                IconKind = MaterialIconKind.ClipboardText;
                IconBrushKey = null;
                IconColour = (Color)ColorConverter.ConvertFromString(WBSSettings.WorkPackageColour);
                RaisePropertyChanged(nameof(IconKind));
                RaisePropertyChanged(nameof(IconColour));
                break;
        }
    }

    /// <summary>
    /// Every child is a WBSNode_VM with its parent set, so that ComputeLevelFromParentChain can
    /// walk up the tree.
    /// </summary>
    public override GenericNode_VM NewChildNode(GenericCore_VM core)
    {
        return new WBSNode_VM()
        {
            ParentNode = this
        };
    }

    // Counts this node's folder ancestors to give its depth from the root.
    private int ComputeLevelFromParentChain()
    {
        // Starts at 1 so that a folder directly under a non-folder root is level 1.
        int depth = 1;
        WBSNode_VM parent = ParentNode as WBSNode_VM;
        // Stops at the first ancestor that is not a folder, such as the project, or at the root.
        // That ancestor is not counted.
        while (parent != null && parent.Obj?.A == ObjTypes.Folder)
        {
            depth++;
            parent = parent.ParentNode as WBSNode_VM;
        }
        return depth;
    }

    public override async Task LoadChildren(GenericCore_VM core, object dispatcher)
    {
        if (Obj == null)
        {
            return;
        }

        WBSDiagnostics.Log(nameof(LoadChildren), $"ENTRY parent='{Obj.D}' id={Obj.id} type={Obj.A} " +
                                  $"existingChildren={Children?.Count ?? 0} ChildrenLoaded={ChildrenLoaded}");

        int parentId = Obj.id;
        WBSCore_VM wbsCore = core as WBSCore_VM;
        // With no WBSCore_VM, hideEmpty stays false, so the wbsCore dereference below is only
        // reached when wbsCore is non-null.
        bool hideEmpty = wbsCore?.HideEmptyWorkPackages == true;
        List<WBSNode_VM> newChildren = new();

        switch (Obj.A)
        {
            case ObjTypes.Project:
            case ObjTypes.Folder:

                // The scope table is read at call time, so each expansion uses the scope that is
                // current then.
                WbsFolderChildren wbsChildren = await Tools.AE.GetWbsFolderChildrenAsync(
    parentId,
    false,
    false,
    wbsCore?.ScopeTable?.Invoke());
                // When the fetch returns null, the node is still committed with no children and
                // ChildrenLoaded is set.
                if (wbsChildren == null)
                {
                    WBSDiagnostics.Log(nameof(LoadChildren), $"GetWbsFolderChildrenAsync returned NULL for parent id={parentId}");
                    break;
                }

                WBSDiagnostics.Log(nameof(LoadChildren), $"parent id={parentId}: {wbsChildren.Folders.Count} folders, " +
                                          $"{wbsChildren.WorkPackages.Count} work packages, hideEmpty={hideEmpty}");

                // Under hide-empty, folders whose rollup shows no activities are skipped.
                foreach (Folder f in wbsChildren.Folders)
                {
                    // A folder with no rollup entry is kept even under hide-empty. Only a rollup
                    // that exists and shows zero activities hides it.
                    if (hideEmpty && wbsCore.FolderRollupById != null
                        && wbsCore.FolderRollupById.TryGetValue(f.id, out WbsFolderRollup fr)
                        && fr.ShownActivityCount == 0)
                    {
                        continue;
                    }

                    // A folder missing from the map defaults to false, so it gets no expander.
                    bool hasKids = wbsChildren.FolderHasChildrenById.GetValueOrDefault(f.id);
                    WBSNode_VM fn = (WBSNode_VM)NewChildNode(core);
                    fn.InitObjAndChildren((WpfCore_VM)core, f, hasKids, null);

                    // Apply folder rollup counts if available
                    if (wbsCore?.FolderRollupById != null && wbsCore.FolderRollupById.TryGetValue(f.id, out WbsFolderRollup folderRollup))
                    {
                        fn.ApplyStateRollup(folderRollup.ShownStateCounts, App.CurrentScopeContainer.GroupedActivityStates);
                    }

                    newChildren.Add(fn);
                }

                foreach (WorkPackage wp in wbsChildren.WorkPackages)
                {
                    wbsChildren.RollupByWorkPackageId.TryGetValue(wp.id, out WbsWorkPackageRollup rollup);

                    // Under hide-empty, work packages without shown activities are skipped.
                    if (hideEmpty && !(rollup != null && rollup.ShownActivityCount != 0))
                    {
                        continue;
                    }

                    {
                        // Work packages always get an expander, because their children are only
                        // known once they are expanded.
                        const bool hasKids = true;
                        WBSNode_VM wpNode = (WBSNode_VM)NewChildNode(core);
                        wpNode.InitObjAndChildren((WpfCore_VM)core, wp, hasKids, null);

                        // Rollup may be null when hide-empty is off.
                        wpNode.Rollup = rollup;

                        wpNode.ApplyStateRollup(rollup?.ShownStateCounts, App.CurrentScopeContainer.GroupedActivityStates);

                        newChildren.Add(wpNode);
                    }
                }

                break;

            // -------------------------------------------------------------
            // Proof-of-principle preview leaf: one synthetic child node.
            // Rendering is routed by IsProofCard.
            // -------------------------------------------------------------
            case ObjTypes.WorkPackage:
            {
                WBSNode_VM cardNode = (WBSNode_VM)NewChildNode(core);
                cardNode.IsProofCard = true;
                // The card has no expander, and the empty description leaves its display to the
                // proof-card template.
                cardNode.HasChildren = false;
                cardNode.Description = "";
                newChildren.Add(cardNode);
                break;
            }

            default:
                // Other object types load nothing and do not set ChildrenLoaded, so a later
                // expansion tries again.
                return;
        }

        // Apply the loaded children on the UI thread. Synchronous Invoke so ChildrenLoaded
        // is only set true after the children-add has actually run.
        ((Dispatcher)dispatcher).Invoke(() =>
        {
            // Clear comes before Add, so a reload replaces the previous children instead of
            // doubling them.
            Children.Clear();
            foreach (WBSNode_VM newChild in newChildren)
            {
                Children.Add(newChild);
            }
        });
        // Set after the synchronous Invoke, so anything that sees ChildrenLoaded also sees the
        // children.
        ChildrenLoaded = true;

        // Diagnostic: confirm the node's Children count after the commit.
        WBSDiagnostics.Log(nameof(LoadChildren), $"COMMIT parent='{Obj.D}' id={Obj.id} Children.Count={Children.Count}");

        // Let the core know this node's children have loaded.
        if (core is WBSCore_VM wbsChildrenLoadedCore)
        {
            ((Dispatcher)dispatcher).BeginInvoke(new Action(() => wbsChildrenLoadedCore.RaiseChildrenLoaded(this)));
        }
    }
}
