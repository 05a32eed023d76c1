using System.Collections.Generic;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.External;

namespace Telbevex.Base.ViewModels.LinkedData;

/// <summary>
/// Pure rules backing the Linked tab: which of the rollup object's contained
/// children are shown. Only components (B=9) and cables (B=10) are kept; every
/// other child type is dropped.
/// </summary>
public static class LinkedChildrenRules
{
    /// <summary>
    /// Splits contained children into the <c>Containers</c> (B=9) and
    /// <c>Cables</c> (B=10) groups. Other types are dropped. Empty
    /// lists when the rollup has no contained children.
    /// </summary>
    public static (List<XObj> Containers, List<XObj> Cables) Split(DadObjectWrapper? sw)
    {
        var containers = new List<XObj>();
        var cables = new List<XObj>();

        // Both lists are always new and non-null, even when the wrapper or its relationships are
        // null.
        var firsts = sw?.Relationships?.ContainedChildren;
        if (firsts == null)
        {
            return (containers, cables);
        }

        foreach (var child in firsts)
        {
            // Children with B other than 9 or 10 fall through with no case and are dropped; input
            // order is kept within each group.
            switch (child.B)
            {
                case 9:
                    containers.Add(child);
                    break;
                case 10:
                    cables.Add(child);
                    break;
            }
        }

        return (containers, cables);
    }
}
