using Telbevex.Base.Kedge;
using Telbevex.Base.ViewModels;
using Telbevex.WpfInterop.Tree;
using System.Linq;

namespace Telbevex.Desktop.DesktopTreeMVVM.Kedge
{
  /// <summary>
  /// Core VM for the Kedge map tree: holds the schema that the nodes resolve their types
  /// against.
  /// </summary>
  public class KedgeCore_VM : WpfCore_VM
  {
    /// <summary>The in-memory schema.</summary>
    public KedgeSchema Schema { get; }

    public KedgeCore_VM(KedgeSchema schema)
    {
      // A null schema becomes KedgeSchema.Empty, so lookups never meet a null Schema.
      Schema = schema ?? KedgeSchema.Empty;
    }

    /// <summary>
    /// Returns null when neither lookup matches. A thing that is not first-class is matched as if
    /// its A were 2.
    /// </summary>
    public string TypeLabel(int a, int b, int c)
    {
      // The map superclass (A = 1) has no type category.
      if (a == 1)
        return null;

      // Exact tuple wins, then the first-class ancestor (A,0,0).
      ResolvedThingType exact = Schema.Things.FirstOrDefault(t => (t.IsFirstClass ? t.A : 2) == a && t.B == b && t.C == c);
      if (exact != null)
        return exact.TypeId;
      // The fallback only matches first-class things with B and C both 0.
      return Schema.Things.FirstOrDefault(t => t.IsFirstClass && t.A == a && t.B == 0 && t.C == 0)?.TypeId;
    }
  }
}
