using System.Windows;
using System.Windows.Controls;

namespace CustomChromeLibrary
{
    /// <summary>
    /// Base of the window caption buttons; each subclass acts in OnClick and takes its look from
    /// its own default style in Themes/Generic.xaml.
    /// </summary>
    public class CaptionButton : Button
    {
        static CaptionButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CaptionButton),
                new FrameworkPropertyMetadata(typeof(CaptionButton)));
        }
    }
}
