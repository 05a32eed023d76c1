using System;
using System.Threading;
using System.Windows;

namespace Telbevex.Desktop.Dashboard.NetworkMap;

/// <summary>
/// Modal progress dialog for the Network map: short status text, progress bar, cancel. The caller shows
/// it with <c>ShowDialog()</c> while the operation runs on a background thread, posts progress through
/// <see cref="Progress"/> (an <see cref="IProgress{T}"/> bound to the dialog's dispatcher), watches <see cref="Token"/>
/// for cancellation, and closes the dialog when done.
/// </summary>
public partial class NetworkMapProgressDialog : Window
{
    private readonly CancellationTokenSource _cts = new();

    public NetworkMapProgressDialog(string title = "Working…", string? subtitle = null)
    {
        InitializeComponent();
        Title = lblHeading.Text = title;
        if (subtitle != null) lblSubtitle.Text = subtitle;

        // Progress captures the synchronization context at construction, so the dialog must be
        // built on the UI thread for OnProgress to run there.
        Progress = new Progress<NetworkMapBuildProgress>(OnProgress);
        btnCancel.Click += (_, _) => RequestCancel();
        // Any close, including a normal close by the caller after completion, cancels the token;
        // cancelling an already-cancelled source has no further effect.
        Closing += (_, _) => _cts.Cancel();   // closing the dialog (e.g. window close) cancels the operation
    }

    /// <summary>Pass this to the background work; its messages update the dialog (already marshalled to the UI thread).</summary>
    public IProgress<NetworkMapBuildProgress> Progress { get; }

    public CancellationToken Token => _cts.Token;

    private void OnProgress(NetworkMapBuildProgress p)
    {
        lblStatus.Text = p.Message;
        lblCounts.Text = p.Detail;
    }

    private void RequestCancel()
    {
        // Repeat clicks after the first are ignored so the status text and button state are set
        // only once.
        if (_cts.IsCancellationRequested) return;
        _cts.Cancel();
        btnCancel.IsEnabled = false;
        lblStatus.Text      = "Cancelling…";
        // Switching off the indeterminate animation shows at once that the request was taken, even
        // before the worker notices the token.
        bar.IsIndeterminate = false;
    }
}
