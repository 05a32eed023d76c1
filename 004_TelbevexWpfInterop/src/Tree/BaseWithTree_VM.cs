/*
 * Base view model that links a tree's WpfCore_VM to a screen's selection state and refresh
 * commands. When Core's selection changes, the selected ObjNode_VM nodes become _selected, which
 * is the first node, and _selecteds, which is all of them. With nothing selected, the root's Obj
 * stands in for both. The overridable SelectionChanged_EnableDisableButtons hook then runs.
 * Changes in the number of loading nodes switch the busy status. RefreshSomething reloads the
 * selected nodes, the parent of the first selection or the whole root, and by default clears the
 * selection afterwards.
 */
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Telbevex.WpfInterop.Tree
{
  public class BaseWithTree_VM : Base_VM
  {
    public WpfCore_VM Core { get; set; }
    public Obj _selected = null;
    public List<Obj> _selecteds = null;
    /// <summary>
    /// When true and the root is an ObjNode_VM, RefreshRoot saves which hierarchies are expanded
    /// before reloading and expands them again afterwards.
    /// </summary>
    public bool SupportsExpandedHierarchiesOnRefresh { get; set; } = false;

    private string _TreeMessage;
    public string TreeMessage
    {
      get { return _TreeMessage; }
      set { _TreeMessage = value; RaisePropertyChanged("TreeMessage"); }
    }

    public virtual void Core_NodeRightClicked(object sender, EventArgs e) { }
    public virtual void Core_RootLeftClicked(object sender, EventArgs e) { }
    public virtual void Core_RootRightClicked(object sender, EventArgs e) { }

    public void Core_SelectionChanged(object sender, EventArgs e)
    {
      try
      {
        Obj obj = null;
        List<Obj> objs = new();

        // With an empty selection, the root's Obj becomes both the single selection and the only
        // list item.
        if (Core.SelectedNodes.Count == 0)
        {
          obj = ((ObjNode_VM)Core.TreeRoot_DataNode).Obj;
          objs.Add(obj);
        }
        else
        {
          var first = (ObjNode_VM)Core.SelectedNodes[0];
          obj = first.Obj;

          foreach (var selectedNode in Core.SelectedNodes)
          {
            objs.Add(((ObjNode_VM)selectedNode).Obj);
          }
        }

        UpdateSelection(obj, objs);
      }
      catch (Exception)
      {
        // Any exception, such as a node that is not an ObjNode_VM, clears both selection fields to
        // null before the hook runs.
        UpdateSelection(null, null);
      }
    }

    public void Core_NumberOfLoadingNodesHasChanged(object sender, EventArgs e)
    {
      // While at least one node is loading, the status is busy with "Loading..."; at zero it is
      // cleared with an empty message.
      if (Core.NumberOfLoadingNodes > 0)
        Update_Busy_Status(true, "Loading...");
      else
        Update_Busy_Status(false, "");
    }

    public virtual async Task RefreshRoot(Dispatcher dispatcher)
    {
      base.RefreshClicked();

      GenericNode_VM root = Core.TreeRoot_DataNode;
      if (root == null) return;

      // The expanded hierarchies must be captured here, before ResetChildren discards the current
      // child nodes.
      ParentChildInts expanded = null;
      if (SupportsExpandedHierarchiesOnRefresh && root is ObjNode_VM objRoot)
      {
        expanded = objRoot.GetExpandedHierarchies();
      }

      await root.ResetChildren(Core, dispatcher, true);
      await root.LoadChildren(Core, dispatcher);

      if (expanded != null)
      {
        // RefreshChildrenOnEveryExpandNode is held false only while the saved hierarchies are
        // expanded again, then set back to its previous value.
        var saveRefreshVal = Core.RefreshChildrenOnEveryExpandNode;
        Core.RefreshChildrenOnEveryExpandNode = false;
        await ((ObjNode_VM)root).ExpandTheseHierarchies(Core, dispatcher, expanded);
        Core.RefreshChildrenOnEveryExpandNode = saveRefreshVal;
      }
    }

    public enum RefreshType
    {
      RefreshSelectedNodes,
      RefreshParentOfSelected,
      RefreshRoot
    }

    public async Task RefreshSomething(Dispatcher dispatcher, RefreshType refreshType, bool clearSelectionAfterRefresh = true)
    {
      switch (refreshType)
      {
        case RefreshType.RefreshSelectedNodes:
          if (Core.SelectedNodes != null)
          {
            // A copy of the selection is taken first, so the loop walks a fixed list while
            // LoadChildren awaits.
            List<GenericNode_VM> newList = [];
            newList.AddRange(Core.SelectedNodes);

            foreach (GenericNode_VM item in newList)
            {
              await item.LoadChildren(Core, dispatcher);
              item.IsExpanded = true;
            }
          }
          break;

        case RefreshType.RefreshParentOfSelected:
          if (Core.SelectedNodes != null)
          {
            var sel = (ObjNode_VM)Core.SelectedNodes[0]; // no current use case for more than one selection
            var id = sel.Obj.id;

            // The parent is reloaded and expanded. Among its new children, the node with the old
            // selection's id is expanded again if it has children, and so is any child with a null
            // Obj.
            var sel_parent = (ObjNode_VM)Core.SelectedNodes[0].ParentNode;

            await sel_parent.LoadChildren(Core, dispatcher);
            sel_parent.IsExpanded = true;

            foreach (ObjNode_VM item in sel_parent.Children)
            {
              if (item.Obj == null || (item.Obj.id == id && item.HasChildren))
                item.IsExpanded = true;
            }
          }
          break;

        case RefreshType.RefreshRoot:
          await RefreshRoot(dispatcher);
          break;
      }

      // By default the selection is cleared after any refresh type.
      if (clearSelectionAfterRefresh)
        Core.ClearSelectedNodes(dispatcher);
    }

    protected void UpdateSelection(Obj selected,
      List<Obj> selecteds)
    {
      _selected = selected;
      _selecteds = selecteds;
      SelectionChanged_EnableDisableButtons();
    }

    protected virtual void SelectionChanged_EnableDisableButtons()
    {
    }
  }
}
