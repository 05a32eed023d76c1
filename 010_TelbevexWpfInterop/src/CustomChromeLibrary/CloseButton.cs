/*
 * A caption button that closes its containing window and then activates that window's owner, if it
 * has one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
namespace CustomChromeLibrary
{
    public class CloseButton : CaptionButton
    {

        static CloseButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CloseButton), new FrameworkPropertyMetadata(typeof(CloseButton)));
        }

        protected override void OnClick()
        {
            base.OnClick();
            Window window = Window.GetWindow(this);
            // The owner is captured before the close, so it can still be activated once the window
            // is gone.
            Window owner = null;
            if ((window.Owner != null) && (window.Owner != null))
            {
                owner = window.Owner;
            }
            SystemCommands.CloseWindow(window);
            if (owner != null)
            {
                owner.Activate();
            }
        }
    }
}
