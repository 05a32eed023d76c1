using System.Windows;
using System.Windows.Media;

namespace Telbevex.WpfInterop.Icons
{
        /// <summary>
        /// Theme-brush keys for icon colour. The Brush against a key resolves from
        /// <see cref="Application.Current"/> so a theme swap recolours icons.
        /// The very last resort is a fixed colour (see <see cref="AccentFallback"/>).
        /// </summary>
        public static class IconBrushKeys
        {
            public const string Accent          = "Accent";
            public const string TitleBarText    = "TitleBarText";
            public const string Text            = "Text";
            public const string TextMuted       = "TextMuted";
            public const string Error           = "Error";
            public const string Success         = "Success";
            public const string StatusAwaitingSignOff = "Status.AwaitingSignOff";
            public const string StatusAwaitingFinal   = "Status.AwaitingFinal";
            public const string StatusPlanned         = "Status.Planned";

            // Last-resort colour when neither a fixed colour nor a theme brush resolves.
            public static readonly SolidColorBrush AccentFallback =
                CreateFrozen(Color.FromRgb(0x00, 0x6B, 0xBB));

            /// <summary>
            /// Resolves a style to a brush: fixed Colour wins, then the named theme
            /// brush, then <see cref="AccentFallback"/>. `Application.Current` may be
            /// null.
            /// </summary>
            public static Brush ResolveBrush(IconStyle style)
            {
                // A fixed colour always wins, even when a BrushKey is also set.
                if (style.Colour.HasValue)
                {
                    // Frozen so it can be shared across threads; a new brush is built on each
                    // call, so results are not reference-equal.
                    SolidColorBrush fixedBrush = new SolidColorBrush(style.Colour.Value);
                    fixedBrush.Freeze();
                    return fixedBrush;
                }
                if (style.BrushKey != null)
                {
                    // TryFindResource returns null for a missing key, and a resource that is not a
                    // Brush becomes null through the as cast; both fall back to AccentFallback.
                    Brush themed = Application.Current?.TryFindResource(style.BrushKey) as Brush;
                    return themed ?? AccentFallback;
                }
                return AccentFallback;
            }

            /// <summary>
            /// Same lookup as ResolveBrush for a bare key; a null key goes straight to the fallback
            /// without touching Application.Current.
            /// </summary>
            public static Brush ResolveKey(string brushKey)
            {
                if (brushKey == null)
                {
                    return AccentFallback;
                }
                // With no running Application, for example in tests or at design time, this falls
                // back rather than throwing.
                Brush themed = Application.Current?.TryFindResource(brushKey) as Brush;
                return themed ?? AccentFallback;
            }

            private static SolidColorBrush CreateFrozen(Color color)
            {
                SolidColorBrush brush = new SolidColorBrush(color);
                brush.Freeze();
                return brush;
            }
        }
}
