/*
 * Provides the WPF side of user messages. A static Notify entry point forwards to the object in
 * Globals.Display, and a Display2 subclass builds AppNotification cards in the main window and
 * shows modal message boxes. All three dialog methods follow one pattern. When already on the UI
 * thread they call MessageBox.Show directly; otherwise they block on Dispatcher.Invoke until the
 * user answers, so the caller gets the button result back either way.
 */
using Telbevex.WpfInterop;

namespace Telbevex.Desktop
{
    // -------------------------------------------------------------------
    // WPF implementation

    public static class Display
    {

        public static void Notify(string caption, string content, Display2.Category category)
        {
            // Goes through Globals.Display rather than a fixed instance, so whichever Display2
            // implementation is stored there receives the call.
            Globals.Display.Notify(caption, content, category);
        }
    }

    public class Display2 : WpfInterop.Display2
    {
        /// <summary>
        /// Runs on the UI thread, as the dialogs below do, since it creates a control and adds it to
        /// the window's notification panel; from any other thread the call waits for it.
        /// </summary>
        public override void Notify(string caption, string content, Category category)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                var notx = new AppNotification();
                notx.Init(caption, content, category);
                ((MainDesktopWindow)System.Windows.Application.Current.MainWindow).spNotifications.Children.Add(notx);
            });
        }

        // -------------------------------------------------------------------
        // Modal dialog methods.

        public static System.Windows.MessageBoxResult ErrorDialog(string caption, string content)
        {
            // Stays None when there is no main window, because no box is shown then; callers get
            // None as the answer in that case.
            var result = System.Windows.MessageBoxResult.None;
            // CheckAccess is true only on the dispatcher's own thread, where the message box may
            // be shown directly.
            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                // Passing the main window as owner makes the box modal to it and keeps it in front
                // of it.
                if (System.Windows.Application.Current.MainWindow is not null)
                    result = System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, content, caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
            else
            {
                // Invoke is synchronous, so the lambda has assigned result before the method
                // returns it to a caller on a background thread.
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                {
                    if (System.Windows.Application.Current.MainWindow is not null)
                        result = System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, content, caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                }));
            }
            return result;
        }
        /// <summary>
        /// Same flow as ErrorDialog but with an information icon; with only an OK button the result
        /// is OK, or None when no main window exists.
        /// </summary>
        public static System.Windows.MessageBoxResult MessageDialog(string caption, string content)
        {
            var result = System.Windows.MessageBoxResult.None;
            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                if (System.Windows.Application.Current.MainWindow is not null)
                    result = System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, content, caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                {
                    if (System.Windows.Application.Current.MainWindow is not null)
                        result = System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, content, caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                }));
            }
            return result;
        }
        /// <summary>
        /// Offers Yes and No with a question icon, so the result is Yes, No, or None when no main
        /// window exists.
        /// </summary>
        public static System.Windows.MessageBoxResult QuestionDialog(string caption, string content)
        {
            var result = System.Windows.MessageBoxResult.None;
            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                if (System.Windows.Application.Current.MainWindow is not null)
                    result = System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, content, caption, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                {
                    if (System.Windows.Application.Current.MainWindow is not null)
                        result = System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, content, caption, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
                }));
            }
            return result;
        }
    }
}
