/*
 * Lazily loads one named image from the drawable-hdpi folder of the Telbevex.WpfInterop assembly
 * and hands it out as a BitmapImage, an ImageSource or a new Image control.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Telbevex.WpfInterop
{
    public class CachedImage
    {
        private bool _fetchAttempted;
        private BitmapImage _icon;
        private string _name;

        public CachedImage(string name)
        {
            _name = name;
        }

        public BitmapImage BitmapImage
        {
            get
            {
                if (!_fetchAttempted)
                {
                    // The flag is set before loading begins, so loading is attempted at most once
                    // per instance.
                    _fetchAttempted = true;


                    _icon = new BitmapImage();
                    _icon.BeginInit();
                    _icon.UriSource = new Uri("pack://application:,,,/Telbevex.WpfInterop;component/drawable-hdpi/" + _name);
                    // OnLoad reads the whole image during EndInit; Freeze then makes it read-only
                    // and usable from any thread.
                    _icon.CacheOption = BitmapCacheOption.OnLoad;
                    _icon.EndInit();
                    _icon.Freeze();
                }
                return _icon;
            }
        }

        public System.Windows.Controls.Image ImageControl
        {
            get
            {
                var img = new Image();
                img.Source = this.ImageSource;
                return img;
            }
        }

        public ImageSource ImageSource
        {
            get { return this.BitmapImage; }
        }

    }
}
