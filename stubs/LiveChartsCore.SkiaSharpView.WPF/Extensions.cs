// Stand-in for LiveChartsCore.SkiaSharpView.WPF (not served here): hands SkiaSharp images over to WPF.
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SkiaSharp;

namespace LiveChartsCore.SkiaSharpView.WPF.Extensions
{
    public static class SkiaImageExtensions
    {
        /// <summary>A frozen WPF bitmap with the image's premultiplied BGRA pixels.</summary>
        public static BitmapSource ToBitmapSource(this SKImage image)
        {
            var info = new SKImageInfo(image.Width, image.Height, SKColorType.Bgra8888, SKAlphaType.Premul);
            using var bitmap = new SKBitmap(info);
            image.ReadPixels(bitmap.PeekPixels());
            BitmapSource source = BitmapSource.Create(info.Width, info.Height, 96, 96, PixelFormats.Pbgra32, null,
                bitmap.GetPixels(), bitmap.ByteCount, bitmap.RowBytes);
            source.Freeze();
            return source;
        }
    }
}
