/*
 * A content control for the title-bar icon that acts like the standard window icon: one click with
 * any mouse button opens the system menu near the cursor, and a left double-click closes the
 * window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
namespace CustomChromeLibrary
{
    public class WindowIcon : ContentControl
    {
        static WindowIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowIcon), new FrameworkPropertyMetadata(typeof(WindowIcon)));
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            Window window = Window.GetWindow(this);
            if (e.ClickCount == 1)
            {
                Point point;
                if (e.ChangedButton == MouseButton.Left)
                {
                    // The menu opens one pixel right of and below the cursor in screen
                    // coordinates; a click at screen (100,50) opens it at (101,51). The
                    // left-button and other-button branches compute the same point.
                    point = PointToScreen(e.GetPosition(this));
                    point.X += 1;
                    point.Y += 1;
                }
                else
                {
                    point = PointToScreen(e.GetPosition(this));
                    point.X += 1;
                    point.Y += 1;
                }
                SystemCommands.ShowSystemMenu(window, point);
            }
            // A double-click first arrives as a ClickCount 1 event, so the system menu opens
            // before the second click closes the window.
            if ((e.ClickCount == 2) && (e.ChangedButton == MouseButton.Left))
            {
                window.Close();
            }
        }
    }
}
