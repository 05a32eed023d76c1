// Stand-in for ZXing.Net.Bindings.Windows.Compatibility (not served here): a System.Drawing barcode writer over the served ZXing.Net.
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing.Windows.Compatibility
{
    /// <summary>Encodes with ZXing.Net and returns the code as a <see cref="Bitmap"/>.</summary>
    public class BarcodeWriter : BarcodeWriter<Bitmap>
    {
        public BarcodeWriter()
        {
            Renderer = new BitmapRenderer();
        }
    }

    /// <summary>Renders through ZXing's own pixel renderer (BGRA) and copies the pixels into a 32bpp ARGB bitmap.</summary>
    public class BitmapRenderer : IBarcodeRenderer<Bitmap>
    {
        readonly PixelDataRenderer _pixels = new PixelDataRenderer();

        public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content)
            => Render(matrix, format, content, new EncodingOptions());

        public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            PixelData data = _pixels.Render(matrix, format, content, options);
            var bitmap = new Bitmap(data.Width, data.Height, PixelFormat.Format32bppArgb);
            BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, data.Width, data.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                // Rows are copied one by one, since the bitmap's stride may be padded.
                int rowBytes = data.Width * 4;
                for (int y = 0; y < data.Height; y++)
                    Marshal.Copy(data.Pixels, y * rowBytes, bits.Scan0 + y * bits.Stride, rowBytes);
            }
            finally
            {
                bitmap.UnlockBits(bits);
            }
            return bitmap;
        }
    }
}
