/*
 * Caption button that closes its host window and then activates that window's owner, if it has
 * one, so focus returns to the owning window.
 */
using System.Windows;

namespace CustomChromeLibrary
{
    public class CloseButton : CaptionButton
    {
        static CloseButton()
        {
            // Makes WPF look up the default style keyed by CloseButton rather than the one for the
            // base type.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CloseButton),
                new FrameworkPropertyMetadata(typeof(CloseButton)));
        }

        protected override void OnClick()
        {
            base.OnClick();

            Window window = Window.GetWindow(this);

            Window? owner = null;

            if (window.Owner != null)
            {
                if (window.Owner is Window)
                {
                    owner = window.Owner;
                }
            }

            SystemCommands.CloseWindow(window);
            if (owner != null)
            {
                owner.Activate();
            }

        }

    }
}
