/*
 * Opens a non-modal activity details window for one activity id, always creating it on the UI
 * thread.
 */
using Telbevex.Desktop.ActivityDetails;
using System;
using System.Windows;

namespace Telbevex.Desktop.AppWorkflows
{
    public static class OpenActivityDetails
    {
        public static void Go(int id)
        {
            // Invoke runs the delegate on the dispatcher and waits for it, so this can be called
            // from any thread.
            Application.Current.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Action(delegate ()
                {
                    var window = new ActivityDetailsWindow2()
                    {
                        Owner = Application.Current.MainWindow,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        ShowInTaskbar = false,
                        DataContext = new ActivityDetails_VM(id),
                    };
                    window.Init();
                    // Show returns at once, unlike ShowDialog, so the caller does not wait for the
                    // window to close.
                    window.Show();
                }));
        }
    }
}
