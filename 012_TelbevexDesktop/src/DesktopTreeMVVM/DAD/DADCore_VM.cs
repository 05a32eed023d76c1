using Telbevex.Base.DataResults.DAD;
using Telbevex.WpfInterop.Tree;
using System.Collections.Generic;

namespace Telbevex.Desktop.DesktopTreeMVVM.DAD
{
  /// <summary>
  /// The core VM for a DAD tree: the context, its identification values and the object type
  /// ids the tree is limited to.
  /// </summary>
  public class DADCore_VM : WpfCore_VM
  {
    /// <summary>
    /// The object type id allow-list for this context; null where the context sets none.
    /// </summary>
    public List<int> allowed_types { get; set; }

    public Contexts context { get; set; }

    /// <summary>The DAD layer id (the A value).</summary>
    public int layer_id { get; set; }

    /// <summary>The context's view id (the B value).</summary>
    public int view_id { get; set; }

    /// <summary>
    /// allowed_types is set only here, so changing context later leaves it as it was.
    /// </summary>
    public DADCore_VM(Contexts context, int layer_id, int view_id)
    {
      this.context = context;
      this.layer_id = layer_id;
      this.view_id = view_id;
      switch (context)
      {
        case Contexts.FoldersOnlyForView:
          // The folders-only context is limited to a single type id, and the folders-and-components context adds one
          // more.
          allowed_types = new List<int> { 14 };
          break;
        case Contexts.FoldersAndComponentsForView:
          allowed_types = new List<int> { 9, 14 };
          break;
        // Every other context leaves allowed_types null, meaning no allow-list.
        default:
          break;
      }
    }
  }
}
