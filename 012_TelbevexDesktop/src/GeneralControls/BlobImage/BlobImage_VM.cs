/*
 * Prepares a blob file's image for display. Init loads the bitmap and rotates it when its
 * orientation disagrees with the requested one. It then records the resulting pixel size and reads
 * the EXIF date stamp. Scale shrinks that size to fit the given limits while keeping the aspect
 * ratio. Init must run before Scale, because the size starts at zero and Scale does nothing until
 * it is set.
 */
using System;
using System.Windows;
using System.Windows.Media; // for ImageSource
using System.Windows.Media.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using CommunityToolkit.Mvvm.ComponentModel;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using static Telbevex.WpfInterop.Base_VM;
using Directory = MetadataExtractor.Directory;

namespace Telbevex.Desktop.GeneralControls.BlobImage
{
    public class BlobImage_VM: Base_VM
    {
        public ImageSource imgSrc {get; private set;}
        public double ImageHeight{ get; private set;}
        public double ImageWidth{get; private set;}
        public double ImageRotation{get; private set;}
        public string FileRef { get; private set; }
        public string Stamp { get; private set; }

        private bool isPortrait;

        public BlobImage_VM(Telbevex.Base.Objects.BlobFile bf,bool isPortrait)
        {
            this.isPortrait=isPortrait;
            FileRef = $"Image Ref: {bf.id}";
        }

        public async Task Init(Telbevex.Base.Objects.BlobFile bf)
        {
            
            // A blob with an id above zero must already have its Contents loaded.
            if(bf!=null&&bf.id>0&&bf.Contents==null) throw new ArgumentException("Blob content has not been loaded.");
            BitmapImage bitmapImage = bf.GetBitmapImage();
            Size originalSize = new Size(bitmapImage.PixelWidth, bitmapImage.PixelHeight);

            // For example, a 4000 by 3000 image with isPortrait true is wider than tall, so a
            // version rotated by Rotation.Rotate90 is loaded and its size read again. A square
            // image is never rotated, because both comparisons are strict.
            if(isPortrait==true&&originalSize.Width>originalSize.Height==true)
            {
                bitmapImage=bf.GetRotatedBitmapImage(Rotation.Rotate90);
                originalSize = new Size(bitmapImage.PixelWidth, bitmapImage.PixelHeight);

            }else if(isPortrait==false&&originalSize.Height>originalSize.Width==true)
            {
                bitmapImage=bf.GetRotatedBitmapImage(Rotation.Rotate90);
                originalSize = new Size(bitmapImage.PixelWidth, bitmapImage.PixelHeight);
            }

            ImageHeight=originalSize.Height;
            ImageWidth=originalSize.Width;

            try
            {
                using (var stream = new MemoryStream(bf.Contents))
                {
                    stream.Position = 0;
                    // Only the first EXIF IFD0 directory is used; if there is none, Stamp stays
                    // null.
                    var directories = ImageMetadataReader.ReadMetadata(stream).OfType<ExifIfd0Directory>();
                    var dir = directories.FirstOrDefault();
                    Stamp = dir?.GetDescription(ExifDirectoryBase.TagDateTime); // Safe null check
                }
            }
            catch (Exception ex)
            {
                throw ex; // Rethrow the exception to be handled downstream as needed
            }

            imgSrc=bitmapImage;
        }

        public void Scale(double MaxWidth,double MaxHeight)
        {
            // Check to see if we need to resize
            if (ImageWidth <= 0 || ImageHeight <= 0) return;


            // Height is fitted first and width second. For example, 4000 wide by 3000 high with
            // both limits at 800: the height step gives 1066.7 by 800, then the width step gives
            // 800 by 600. Because the width step can only shrink the image further, both limits
            // hold at the end.
            if (ImageHeight > MaxHeight)
            {
                double scale = MaxHeight / ImageHeight;
                ImageHeight *= scale;
                ImageWidth *= scale;
            }

            if (ImageWidth > MaxWidth)
            {
                double scale = MaxWidth / ImageWidth;
                ImageHeight *= scale;
                ImageWidth *= scale;
            }
        }
    }

    

}
