/*
 * Converts a System.Drawing bitmap into a WPF BitmapImage by saving it as BMP into a memory stream
 * and loading the image from that stream.
 */
using System.IO;
using System.Windows.Media.Imaging;

namespace Telbevex.Desktop.GeneralControls.Attachments
{
    public static class CapturePhoto
    {
        public static BitmapImage ToBitmapImage(System.Drawing.Bitmap bitmap)
        {
            using (var memory = new MemoryStream())
            {
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Bmp);
                memory.Seek(0, SeekOrigin.Begin);

                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                // OnLoad reads the whole stream during EndInit, so the image stays usable after
                // the using block disposes the stream.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();

                return bitmapImage;
            }
        }
    }
}
