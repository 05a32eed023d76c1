/*
 * Shows an icon chosen by name. Setting IconReference looks the name up in one cache that every
 * IconImage shares, and sets the inherited Source, so a binding can switch the icon by changing a
 * string.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.WpfInterop.Controls
{
    /// <summary>
    /// Image that shows the drawable-hdpi icon named by IconReference; an empty name shows nothing.
    /// </summary>
    public class IconImage : Image
    {
        private static readonly CachedImages _cache = new CachedImages();

        public static readonly DependencyProperty IconReferenceProperty =
            DependencyProperty.Register("IconReference", typeof(string), typeof(IconImage),
                new PropertyMetadata(null, OnIconReferenceChanged));

        public string IconReference
        {
            get { return (string)GetValue(IconReferenceProperty); }
            set { SetValue(IconReferenceProperty, value); }
        }

        private static void OnIconReferenceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null or empty name, or a value that is not a string, clears Source without asking
            // the cache.
            var name = e.NewValue as string;
            ((IconImage)d).Source = string.IsNullOrEmpty(name) ? null : _cache.GetIcon(name).ImageSource;
        }
    }
}
