/*
 * Caption button with no behaviour of its own beyond its default style key.
 */
using System.Windows;

namespace CustomChromeLibrary
{
    public class HelpButton : CaptionButton
    {
        static HelpButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(HelpButton),
                new FrameworkPropertyMetadata(typeof(HelpButton)));
        }
    }
}
