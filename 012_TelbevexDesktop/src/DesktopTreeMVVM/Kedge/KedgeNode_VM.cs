/*
 * Fills a Kedge map tree node's children when it is expanded, running the load through the WPF
 * dispatcher passed in. The root lists the folders returned by a folder query, less any that are
 * the child of a generic containment relation, which are checked in batches of 200. Any other node
 * reads its own containment relations, resolves the child ids in batches of 500 and sorts the
 * objects. Each child node then takes its label, type label and icon from the core's schema.
 */
using Telbevex.Base.Kedge;
using Telbevex.Base.ViewModels;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;
using Telbevex.L4.Toolbox.Telbevex;
using Telbevex.L4.Toolbox.Core;
using Telbevex.WpfInterop.Tree;
using Material.Icons;
using Telbevex.Base.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Telbevex.Desktop.DesktopTreeMVVM.Kedge
{
  public class KedgeNode_VM : ObjNode_VM
  {
    public bool IsFolder => Obj != null && Obj.A == ObjTypes.Folder;

    /// <summary>
    /// A node with an object that is neither a folder nor the root.
    /// </summary>
    public bool IsThing => Obj != null && !IsFolder && !IsRootNode;

    /// <summary>
    /// Children start as a "Loading..." placeholder parented to this node, and
    /// LoadChildren_Dispatched casts each result back to KedgeNode_VM.
    /// </summary>
    public override GenericNode_VM NewChildNode(GenericCore_VM core)
    {
      return new KedgeNode_VM()
      {
        Description = "Loading...",
        ParentNode = this
      };
    }

    /// <summary>
    /// The core must be a KedgeCore_VM, since that cast sits outside the try and an
    /// InvalidCastException from it is not caught here.
    /// </summary>
    public override async Task LoadChildren(GenericCore_VM core, object dispatcher)
    {
      KedgeCore_VM ext = (KedgeCore_VM)core;

      try
      {
        // Invoke hands back the Task of the async lambda, and awaiting it lets errors from the
        // load reach the catch below.
        await ((System.Windows.Threading.Dispatcher)dispatcher).Invoke(() => LoadChildren_Dispatched(ext, (System.Windows.Threading.Dispatcher)dispatcher));
      }
      catch (Exception ex)
      {
        // A failed expand shows a failed state rather than empty/stale children
        Children.Clear();
        Children.Add(new KedgeNode_VM()
        {
          Description = $"(load failed: {ex.Message})",
          ParentNode = this
        });
      }
    }

    private async Task LoadChildren_Dispatched(KedgeCore_VM core, System.Windows.Threading.Dispatcher dispatcher)
    {
      // Children are cleared before any query, so a query that fails and returns early leaves the
      // node with no children.
      Children.Clear();

      List<Obj> members;
      if (IsRootNode)
      {
        // The root's top-level entries are the folders that are not nested inside another folder.
        AEToolResult<List<Obj>> folders = await GeneralContext.Tools.Execute(new QueryObjsTool(), new QueryObjsInput(
          (int)ObjTypes.Folder, null, "d", false, null, ToolDbTarget.Kedge));
        if (!folders.Success || folders.Value == null)
          return;

        List<Obj> folderList = folders.Value;
        HashSet<int> contained = new HashSet<int>();
        // Folder ids go out in chunks of 200, so 450 folders make calls at offsets 0, 200 and 400.
        for (int i = 0; i < folderList.Count; i += 200)
        {
          List<int> ids = folderList.Skip(i).Take(200).Select(f => f.id).ToList();
          AEToolResult<List<Rel>> rels = await GeneralContext.Tools.Execute(new ChildrenByParentTool(),
            new ChildrenByParentInput(ids, 1, ToolDbTarget.Kedge));
          if (rels.Success && rels.Value != null)
            foreach (Rel r in rels.Value)
              if (r.rtB == 0 && r.rtC == 0)  // the generic containment relation only
                contained.Add(r.idC);
        }

        members = folderList.Where(f => !contained.Contains(f.id)).ToList();
      }
      else
      {
        AEToolResult<List<Rel>> kids = await GeneralContext.Tools.Execute(new ChildrenByParentTool(),
          new ChildrenByParentInput(new[] { Obj.id }, 1, ToolDbTarget.Kedge));
        if (!kids.Success || kids.Value == null)
          return;

        // Distinct child ids of the generic containment relation in Seq order, then resolve
        // the rows.
        List<int> ids = kids.Value
          .Where(r => r.rtB == 0 && r.rtC == 0)
          .OrderBy(r => r.Seq)
          .Select(r => r.idC)
          .Distinct()
          .ToList();
        members = new List<Obj>();
        // Ids are resolved 500 at a time, and a batch that fails is skipped, so its children are
        // left out.
        for (int i = 0; i < ids.Count; i += 500)
        {
          AEToolResult<List<Obj>> kr = await GeneralContext.Tools.Execute(new BatchObjTool(),
            new BatchObjInput(ids.Skip(i).Take(500).ToList(), ToolDbTarget.Kedge));
          if (kr.Success && kr.Value != null)
            members.AddRange(kr.Value);
        }

        // Folders first, then by type rank and name.
        // OrderBy is stable, so equal folder flag, rank and name keep the Seq order.
        members = members
          .OrderBy(m => m.A == ObjTypes.Folder ? 0 : 1)
          .ThenBy(m => TypeRank(KedgeSchemaLookups.FindThing(core.Schema, (int)m.A, m.B, m.C)))
          .ThenBy(m => m.D)
          .ToList();
      }

      foreach (Obj m in members)
      {
        bool isFolder = m.A == ObjTypes.Folder;
        KedgeNode_VM node = (KedgeNode_VM)NewChildNode(core);
        node.InitObjAndChildren(core, m, isFolder, null);
        node.Description = m.D ?? "";

        // Folders skip the schema lookup, get an empty sub-description and always show the folder
        // glyph.
        ResolvedThingType type = isFolder ? null : KedgeSchemaLookups.FindThing(core.Schema, (int)m.A, m.B, m.C);
        node.SubDescription = isFolder ? "" : KedgeProjection.TypeLabel(m, core.Schema);
        node.IconKind = isFolder
          ? MaterialIconKind.Folder
          : IconFor(type);
        node.IconBrushKey = "Accent";

        Children.Add(node);
      }
    }

    /// <summary>
    /// With the folder flag first in the sort, the order is folders, then things with a resolved
    /// schema type, then unresolved things, each group sorted by name.
    /// </summary>
    private static int TypeRank(ResolvedThingType type)
    {
      if (type != null)
        return 5;
      // unresolved kinds sort after resolved ones
      return 9;
    }

    /// <summary>
    /// The schema's icon name is parsed case-insensitively as a MaterialIconKind, and a missing
    /// type, empty name or unknown name falls back to CubeOutline.
    /// </summary>
    private static MaterialIconKind IconFor(ResolvedThingType type)
    {
      string name = type?.Icon;
      if (!string.IsNullOrEmpty(name) && Enum.TryParse(name, ignoreCase: true, out MaterialIconKind kind))
        return kind;
      return MaterialIconKind.CubeOutline;
    }
  }
}
