using System.Windows.Media;
using Material.Icons;

namespace Telbevex.WpfInterop.Icons
{
    /// <summary>
    /// Contract for any tree / checklist node that needs to display a
    /// hand-coloured icon. Implementations return either a
    /// Material.Icons.MaterialIconKind or a resource key string looked up
    /// via Icons/IconBrushKeys, optionally with a resolved colour.
    /// </summary>
    public interface IIconNode
    {
        // --- resolved colour ---
        System.Nullable<System.Windows.Media.Color> IconColour { get; }

        // --- hand-coloured icon helpers ---
        MaterialIconKind? IconKind { get; }
        /// <summary>
        /// Resource key looked up via IconBrushKeys when IconColour is not given.
        /// </summary>
        string IconBrushKey { get; }
    }
}
