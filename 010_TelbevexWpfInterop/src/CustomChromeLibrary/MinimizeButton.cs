/*
 * A caption button that minimizes its containing window after the base click handling; its look
 * comes from a style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
namespace CustomChromeLibrary
{
    public class MinimizeButton : CaptionButton
    {

        static MinimizeButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MinimizeButton), new FrameworkPropertyMetadata(typeof(MinimizeButton)));
        }

        protected override void OnClick()
        {
            base.OnClick();
            SystemCommands.MinimizeWindow(Window.GetWindow(this));
        }
    }
}
