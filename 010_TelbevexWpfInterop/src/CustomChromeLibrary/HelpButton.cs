/*
 * A caption button with its own default style key and no click handling beyond its base.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
namespace CustomChromeLibrary
{
    public class HelpButton : CaptionButton
    {

        static HelpButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HelpButton), new FrameworkPropertyMetadata(typeof(HelpButton)));
        }
    }
}
