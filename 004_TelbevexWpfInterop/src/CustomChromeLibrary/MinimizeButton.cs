/*
 * Caption button that first runs the base click handling, then minimizes the window containing it
 * through SystemCommands.
 */
using System.Windows;

namespace CustomChromeLibrary
{
    public class MinimizeButton : CaptionButton
    {
        static MinimizeButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MinimizeButton),
                new FrameworkPropertyMetadata(typeof(MinimizeButton)));
        }

        protected override void OnClick()
        {
            base.OnClick();

            Window window = Window.GetWindow(this);

            SystemCommands.MinimizeWindow(window);

        }

    }
}
