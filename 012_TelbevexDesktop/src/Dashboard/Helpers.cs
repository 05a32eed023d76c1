/*
 * Forces layout on a framework element, renders it to a 96 DPI PNG file and puts the same bitmap
 * on the clipboard. Layout runs first so that ActualWidth and ActualHeight hold real sizes even
 * for an element that has not been shown yet.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Telbevex.Desktop.Dashboard
{
    public static class Helpers
    {
        public static void SaveVisualToPngAndClipboard(FrameworkElement visual, string filePath)
        {
            // Measure/arrange
            visual.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            // Uses the element's current size if it has already been laid out, otherwise the size
            // it asked for in the unconstrained measure above.
            visual.Arrange(new Rect(0, 0,
                visual.ActualWidth > 0 ? visual.ActualWidth : visual.DesiredSize.Width,
                visual.ActualHeight > 0 ? visual.ActualHeight : visual.DesiredSize.Height));
            visual.UpdateLayout();

            // The casts drop fractions, so 120.7 becomes 120 pixels, and any size below 1 becomes
            // zero and is rejected below.
            int width = (int)visual.ActualWidth;
            int height = (int)visual.ActualHeight;

            if (width == 0 || height == 0)
                throw new InvalidOperationException("Visual has zero width or height.");

            // Render to bitmap
            var bmp = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bmp.Render(visual);

            // Save PNG to disk
            var png = new PngBitmapEncoder();
            png.Frames.Add(BitmapFrame.Create(bmp));

            // FileMode.Create replaces any existing file at the path.
            using (var fs = new System.IO.FileStream(filePath, System.IO.FileMode.Create))
                png.Save(fs);

            // Also put bitmap in clipboard
            System.Windows.Clipboard.SetImage(bmp);
        }
    }
}
