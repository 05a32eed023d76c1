/*
 * Pairs a Material icon kind with either a theme brush resource key or a fixed colour; each
 * factory sets one and leaves the other null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Material.Icons;

namespace Telbevex.WpfInterop.Icons
{
    public readonly record struct IconStyle(MaterialIconKind Kind, string? BrushKey, Color? Colour)
    {
        public static IconStyle Themed(MaterialIconKind kind, string brushKey) => new(kind, brushKey, default);

        public static IconStyle Coloured(MaterialIconKind kind, Color colour) => new(kind, default, colour);
    }
}
