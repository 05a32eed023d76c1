using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CustomChromeLibrary
{
    public class WindowIcon : ContentControl
    {
        static WindowIcon()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowIcon),
                new FrameworkPropertyMetadata(typeof(WindowIcon)));
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            Window window = Window.GetWindow(this);

            // A double click first raises a ClickCount 1 event, so the system menu opens before
            // the second click closes the window.
            if (e.ClickCount == 1)
            {
                Point menuPos;
                if (e.ChangedButton == MouseButton.Left)
                {
                    menuPos = PointToScreen(e.GetPosition(this));
                    menuPos.X += 1; // Seems to be a bug with SystemCommands.ShowSystemMenu(); 
                    menuPos.Y += 1; // We need to move the menu 1 pixel to the right and down
                }
                else
                {
                    menuPos = PointToScreen(e.GetPosition(this));
                    menuPos.X += 1; // Seems to be a bug with SystemCommands.ShowSystemMenu(); 
                    menuPos.Y += 1; // We need to move the menu 1 pixel to the right and down
                }
                SystemCommands.ShowSystemMenu(window, menuPos);

            }

            // Only a left double click closes the window; a right double click does nothing.
            if (e.ClickCount == 2 && e.ChangedButton == MouseButton.Left)
            {
                window.Close();
            }
        }
    }
}
