// Stand-in for the ColorPicker package's models (not served here): the channel arithmetic the picker's sliders use.
using System.Windows.Media;

namespace ColorPicker.Models
{
    public enum ColorChannel { Red, Green, Blue }

    public static class ColorChannels
    {
        public static byte Get(Color c, ColorChannel channel) => channel switch
        {
            ColorChannel.Red => c.R,
            ColorChannel.Green => c.G,
            _ => c.B,
        };

        /// <summary>The colour with one channel replaced; alpha and the other channels are kept.</summary>
        public static Color With(Color c, ColorChannel channel, byte value) => channel switch
        {
            ColorChannel.Red => Color.FromArgb(c.A, value, c.G, c.B),
            ColorChannel.Green => Color.FromArgb(c.A, c.R, value, c.B),
            _ => Color.FromArgb(c.A, c.R, c.G, value),
        };
    }
}
