/*
 * Turns an activity state's own colorR/colorG/colorB bytes into WPF colours, icon styles and
 * brushes, so state icons take a fixed per-state colour rather than a theme brush. Each brush
 * method builds a new frozen SolidColorBrush on every call.
 */
using System.Windows.Media;
using Telbevex.Base;

namespace Telbevex.WpfInterop.Icons
{
        public static class ActivityStateIconExtensions
        {
            private static readonly Color _greyFallback = Color.FromRgb(128, 128, 128);

            /// <summary>
            /// Color.FromRgb sets alpha to 255, so state colours are always opaque.
            /// </summary>
            public static Color StateColour(this ActivityStateForAppScope s)
                => Color.FromRgb(s.colorR, s.colorG, s.colorB);

            // Coloured against the scope's colorR/G/B rather than a theme brush key.
            public static IconStyle IconStyle(this ActivityStateForAppScope s)
                => Telbevex.WpfInterop.Icons.IconStyle.Coloured(
                    IconCatalog.KindFor(s.Icon),
                    StateColour(s));

            public static SolidColorBrush StateBrush(this ActivityStateForAppScope s)
            {
                SolidColorBrush b = new SolidColorBrush(StateColour(s));
                b.Freeze();
                return b;
            }

            public static SolidColorBrush GreyFallbackBrush()
            {
                SolidColorBrush b = new SolidColorBrush(_greyFallback);
                b.Freeze();
                return b;
            }
        }
}
