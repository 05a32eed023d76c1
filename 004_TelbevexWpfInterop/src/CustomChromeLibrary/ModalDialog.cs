using System.Linq;
using System.Windows;

namespace CustomChromeLibrary;

/// <summary>
/// Shows a modal dialog over a <see cref="CustomChromeWindow"/>, keeping the owner's overlay visible
/// for the whole time the dialog is open.
/// </summary>
public static class ModalDialog
{
    /// <param name="dialog">The dialog (or dialog-style modal) window to show.</param>
    /// <param name="owner">
    /// Owner window — when it's a <see cref="CustomChromeWindow"/>, its overlay shows.
    /// Defaults to the active window (falling back to the application's MainWindow).
    /// </param>
    public static bool? Show(Window dialog, Window? owner = null)
    {
        // An explicit owner always wins; otherwise the active window, then MainWindow.
        owner ??= ResolveOwner(dialog);

        // WPF throws when Owner is set to a window that has no native handle yet. This also skips
        // the case where MainWindow resolved to the dialog itself.
        bool isModal = owner != null && owner != dialog && HasNativeWindow(owner);
        if (isModal)
        {
            dialog.Owner = owner;
            dialog.ShowInTaskbar = false;
        }

        CustomChromeWindow? chrome = isModal ? owner as CustomChromeWindow : null;
        // The overlay is pushed only in the modal case. The finally block pops it even when
        // ShowDialog throws.
        chrome?.PushOverlay();
        try
        {
            return dialog.ShowDialog();
        }
        finally
        {
            chrome?.PopOverlay();
        }
    }

    private static bool HasNativeWindow(Window w) =>
        new System.Windows.Interop.WindowInteropHelper(w).Handle != System.IntPtr.Zero;

    private static Window? ResolveOwner(Window dialog)
    {
        // Application.Current is null when no WPF Application exists, so there is no owner.
        if (Application.Current is not { } app)
            return null;
        Window? other = app.Windows.OfType<Window>().FirstOrDefault(w => w != dialog && w.IsActive);
        return other ?? app.MainWindow;
    }
}
