/*
 * Supplies the WPF form of a destination status. The factory fills in the base fields and the
 * optional RGB glyph color, and the subclass adds two display properties: the Material icon kind
 * looked up from img1, and a brush made from that color, or an accent fallback when no color is
 * given.
 */
using System.Windows.Media;
using Telbevex.WpfInterop.Icons;
using Material.Icons;

namespace Telbevex.Desktop.ChangeActivityStatus2 {
    public class DestinationStatuses_WPF : Telbevex.Base.DestinationStatuses_Base {
        public override Telbevex.Base.DestinationStatus_Base GetNew( Telbevex.Base.DestinationStatus_Base.enContext c, Telbevex.Base.Objects.ActivityInstance.State destState, string h1, string h2, Telbevex.Base.Objects.AppIcon img1, System.Tuple<int, int, int> glyphColor = null ) {
            DestinationStatus_WPF result = new() {
                context = c,
                destState = destState,
                h1 = h1,
                h2 = h2,
                img1 = img1,
                GlyphColor = glyphColor,
            };
            return result;
        }
    }
    public class DestinationStatus_WPF : Telbevex.Base.DestinationStatus_Base {
        public MaterialIconKind img1_kind
        {
            // The icon kind is looked up again from the catalog on each read.
            get { return IconCatalog.KindFor( img1 ); }
        }
        public Brush img1_brush
        {
            get
            {
                if( GlyphColor != null )
                {
                    // Each tuple item is cast to byte, so values are expected in 0 to 255; for
                    // example (255, 0, 0) gives pure red.
                    SolidColorBrush brush = new( Color.FromRgb( ( byte )( GlyphColor.Item1 ), ( byte )( GlyphColor.Item2 ), ( byte )( GlyphColor.Item3 ) ) );
                    // Freezing makes the new brush immutable and usable off the UI thread; a fresh
                    // brush is built on every read.
                    brush.Freeze();
                    return brush;
                }
                return IconBrushKeys.AccentFallback;
            }
        }
    }
}
