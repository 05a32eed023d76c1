namespace Telbevex.Desktop.Tree;

using Telbevex.WpfInterop;
using Telbevex.WpfInterop.TreeMVVM;
using Telbevex.Base.ViewModels;
using Telbevex.WpfInterop.Tree;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Telbevex.Base.Objects;

/// <summary>
/// Moves the tree the way a mouse does — drill down to a node, expanding each parent on the way — and
/// selects it.
/// </summary>
public static class TreeReveal
{
    /// <summary>Walks down from the core’s own root, one id per level, loading children where needed. Null when any id is not found beneath the node before it.</summary>
    public static async Task<List<ObjNode_VM>?> FindByPathAsync(WpfCore_VM core, IReadOnlyList<int> idsTopDown, Dispatcher dispatcher)
    {
        GenericNode_VM? treeRoot = core?.TreeRoot_DataNode;
        if (treeRoot == null) return null;

        ObjNode_VM? current = treeRoot as ObjNode_VM;
        // An empty path returns null rather than an empty chain, so callers never receive a chain
        // with no target.
        if (current == null || idsTopDown.Count == 0) return null;

        List<ObjNode_VM> chain = new();
        foreach (int id in idsTopDown)
        {
            /* One level at a time: load the current node's children, then take only the child with the id. */
            if (!current.ChildrenLoaded) await current.LoadChildren(core!, dispatcher);
            ObjNode_VM? child = current.Children.OfType<ObjNode_VM>().FirstOrDefault(n => n.Obj?.id == id);
            // The chain starts at the root's child; the root itself is never included.
            if (child == null) return null;
            chain.Add(child);
            current = child;
        }
        return chain;
    }

    /// <summary>Searches the tree below the core’s root depth-first, checking all children of a level before descending, and returns the chain from the root’s child down to the first node matching isTarget. Null when nothing matches.</summary>
    public static async Task<List<ObjNode_VM>?> FindAnywhereAsync(WpfCore_VM core, Func<ObjNode_VM, bool> isTarget, Dispatcher dispatcher)
    {
        ObjNode_VM? treeRoot = core?.TreeRoot_DataNode as ObjNode_VM;
        if (treeRoot == null) return null;

        List<ObjNode_VM> chain = new();
        return await SearchAsync(core!, treeRoot, isTarget, dispatcher, chain, new HashSet<ObjNode_VM>()) ? chain : null;
    }

    private static async Task<bool> SearchAsync(WpfCore_VM core, ObjNode_VM parent, Func<ObjNode_VM, bool> isTarget, Dispatcher dispatcher, List<ObjNode_VM> chain, HashSet<ObjNode_VM> seen)
    {
        /* Guarded against a node reappearing under its own descendant; the depth bound is the backstop. */
        if (!seen.Add(parent) || chain.Count > 50) return false;

        // Nodes that report no children are not loaded, so a HasChildren flag that is wrong hides
        // whatever sits below it.
        if (!parent.ChildrenLoaded && parent.HasChildren && parent.Obj != null)
            await parent.LoadChildren(core, dispatcher);

        List<ObjNode_VM> kids = parent.Children.OfType<ObjNode_VM>().Where(n => n.Obj != null).ToList();

        /* Siblings first, across the whole level, before going deeper. */
        ObjNode_VM? atThisLevel = kids.FirstOrDefault(isTarget);
        if (atThisLevel != null) { chain.Add(atThisLevel); return true; }

        foreach (ObjNode_VM kid in kids.Where(c => c.HasChildren))
        {
            // The chain is built in place and popped on a dead end, so on success it holds exactly
            // the path to the match.
            chain.Add(kid);
            if (await SearchAsync(core, kid, isTarget, dispatcher, chain, seen)) return true;
            chain.RemoveAt(chain.Count - 1);
        }
        return false;
    }

    /// <summary>Expands the chain one level at a time, yielding to the dispatcher after each so the next step finds the rows it left, then selects the last node and brings its row into view.</summary>
    public static async Task RevealAsync(WpfCore_VM core, IReadOnlyList<ObjNode_VM> chain, DependencyObject host, Dispatcher dispatcher)
    {
        if (chain.Count == 0) return;
        // Every node but the last is expanded; the target itself stays collapsed.
        ObjNode_VM target = chain[^1];

        /* Refreshing children on every expand is switched off for the reveal, so expanding does not replace the children the walk found; the setting is restored afterwards. */
        bool reloadOnExpand = core.RefreshChildrenOnEveryExpandNode;
        core.RefreshChildrenOnEveryExpandNode = false;
        try
        {
            // Each expand realises its child rows only after the dispatcher reaches ContextIdle,
            // so waiting before and after each one lets the next expand and the row lookup find
            // them.
            await WhenIdleAsync(dispatcher);
            foreach (ObjNode_VM node in chain.Take(chain.Count - 1))
            {
                if (!node.IsExpanded) node.IsExpanded = true;
                await WhenIdleAsync(dispatcher);
            }

            // Clearing first makes the target the only selection, matching a plain click.
            core.ClearSelectedNodes(dispatcher);

            /* IsSelected and the core’s selection list are kept in step. */
            target.IsSelected = true;
            if (!core.SelectedNodes.Contains(target))
            {
                core.AddSelectedNode(target);
                core.RaiseSelectionChanged();
            }

            await WhenIdleAsync(dispatcher);
        }
        finally
        {
            // Restored in finally so a failed reveal does not leave reload-on-expand switched off.
            core.RefreshChildrenOnEveryExpandNode = reloadOnExpand;
        }

        (RowOf(core, chain, host) as FrameworkElement)?.BringIntoView();
    }

    /// <summary>Finds each node’s row level by level through the tree’s own ItemContainerGenerator, forcing a layout pass when a container is not yet realised. Null when the tree or a row cannot be found.</summary>
    private static TreeViewItem? RowOf(WpfCore_VM core, IReadOnlyList<ObjNode_VM> chain, DependencyObject host)
    {
        // Only the tree bound to this core counts, since the host may contain several trees.
        Telbevex.WpfInterop.TreeMVVM.Tree? tree = Telbevex.WpfInterop.VisualTreeHelpers.FindVisualChildren<Telbevex.WpfInterop.TreeMVVM.Tree>(host).FirstOrDefault(t => t.DataContext == core);
        if (tree == null) return null;

        ItemsControl level = tree.dtvw;
        TreeViewItem? row = null;
        foreach (ObjNode_VM node in chain)
        {
            row = level.ItemContainerGenerator.ContainerFromItem(node) as TreeViewItem;
            // Virtualised rows may not exist yet; one forced layout pass is tried before giving
            // up.
            if (row == null) { ((UIElement)level).UpdateLayout(); row = level.ItemContainerGenerator.ContainerFromItem(node) as TreeViewItem; }
            if (row == null) return null;
            level = row;
        }
        return row;
    }

    private static async Task WhenIdleAsync(Dispatcher dispatcher)
        => await dispatcher.InvokeAsync(() => { }, DispatcherPriority.ContextIdle);
}
