using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Base.Rel;

/// <summary>
/// Which project attributes draw their data from a linked dad object, and the tool tip that says so.
/// </summary>
public static class DadLinkedAttributeRules
{
    /// <summary>
    /// Attributes with a positive rtB get this tip; properties of the dad use the negative side.
    /// </summary>
    public const string AttributeToolTip = "Filled from dad: an attribute of the linked dad object";
    public const string PropertyToolTip = "Filled from dad: a property of the linked dad object";

    /// <summary>The project attributes that draw their data from a dad.</summary>
    public static HashSet<int> LinkedIds(IEnumerable<Rel> rels)
    {
        // Null input gives an empty set; an rtB of zero or an idP of zero or below is not a link.
        return rels
            ?.Where(r => r != null && r.rtA == RelTypes.Attribute_WorldAttribute && r.rtB != 0 && r.idP > 0)
            .Select(r => r.idP)
            .ToHashSet()
            ?? new HashSet<int>();
    }

    /// <summary>The tool tip an attribute draws its data with.</summary>
    public static string? ToolTipFor(int rtB)
    {
        // The sign of rtB picks the tip; zero means no link and no tip.
        return rtB > 0 ? AttributeToolTip : rtB < 0 ? PropertyToolTip : null;
    }

    /// <summary>Each linked attribute's tool tip, for building the grid rows.</summary>
    public static Dictionary<int, string> ToolTips(IEnumerable<Rel> rels)
    {
        var tips = new Dictionary<int, string>();
        // Null input gives an empty map, matching LinkedIds.
        if (rels == null) return tips;
        foreach (Rel r in rels)
        {
            if (r == null || r.rtA != RelTypes.Attribute_WorldAttribute || r.idP <= 0) continue;
            string? tip = ToolTipFor(r.rtB);
            // TryAdd keeps the first tip when several relations name the same attribute.
            if (tip != null) tips.TryAdd(r.idP, tip);
        }
        return tips;
    }
}
