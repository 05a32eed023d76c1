using System.Windows.Media;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop.Icons;
using Material.Icons;

namespace Telbevex.WpfInterop;

/// <summary>
/// Defaults to the HelpCircle glyph at size 24 in the accent fallback brush.
/// </summary>
public class MaterialIcon_VM
{
    // The default-brush fallback.
    private static readonly SolidColorBrush s_accent = IconBrushKeys.AccentFallback;

    public MaterialIcon_VM()
    {
    }

    /// <summary>
    /// The parameterless constructor keeps the defaults; this one sets Kind and Colour but leaves
    /// Size at 24.
    /// </summary>
    public MaterialIcon_VM(MaterialIconKind kind, Brush colour)
    {
        Kind = kind;
        Colour = colour;
    }

    public Brush Colour { get; set; } = s_accent;
    public MaterialIconKind Kind { get; set; } = MaterialIconKind.HelpCircle;
    public double Size { get; set; } = 24.0;

    /// <summary>
    /// Resolve an external-data icon to a fully populated icon VM
    /// (glyph kind and colour brush) via the shared icon catalog.
    /// </summary>
    public static MaterialIcon_VM GetIconForXObj(DbConnInfo.Category dataSourceType, int a, int b)
    {
        var style = IconCatalog.ForXObj(dataSourceType, a, b);
        return new MaterialIcon_VM(style.Kind, IconBrushKeys.ResolveBrush(style));
    }
}
