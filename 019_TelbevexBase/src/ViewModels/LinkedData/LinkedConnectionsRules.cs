using Telbevex.Base.CompositeObjects;

namespace Telbevex.Base.ViewModels.LinkedData;

/// <summary>
/// Pure rules backing the Linked tab's "Connections" section: the section
/// header label and whether there is anything to render.
///
/// The payload is the <see cref="DadObjectWrapper"/> of the rollup object,
/// carrying a high-level Block plus the low-level Wiring rows.
/// </summary>
public static class LinkedConnectionsRules
{
    /// <summary>Section header label, or empty when there is no object.</summary>
    public static string HeaderText(DadObjectWrapper? sw)
    {
        // Empty when there is no wrapper or no Obj, so callers can hide the header.
        if (sw?.Obj == null)
        {
            return string.Empty;
        }
        // B 9 labels component connections and B 10 cable connections; any other B gets the
        // generic label.
        return sw.Obj.B switch
        {
            9 => "Component connections",
            10 => "Cable connections",
            _ => "Connections"
        };
    }

    /// <summary>True when there is nothing to show — empty Block AND empty Wiring.</summary>
    public static bool IsEmpty(DadObjectWrapper? sw)
    {
        // A null wrapper or null lists count as zero rows, so a null wrapper is empty.
        return (sw?.Block?.Count ?? 0) == 0 && (sw?.Wiring?.Count ?? 0) == 0;
    }
}
