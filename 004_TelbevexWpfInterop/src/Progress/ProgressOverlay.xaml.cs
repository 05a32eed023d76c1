/*
 * Code-behind for a progress overlay. Init_Indeterminate sets the header, icon, caption, OK button
 * and indeterminate bar, then makes the control visible. UpdateCaptionWithDispatcher and
 * UpdateCurrentValue queue later changes onto the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.WpfInterop.Progress;

public partial class ProgressOverlay : UserControl
{
    public ProgressOverlay()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Image code 1 shows imgCloudBlueEmpty, 2 shows imgCloudBlackOff, and any other value shows
    /// neither. A null or empty caption collapses the caption label.
    /// </summary>
    private void Init(string header, int image, string caption, bool showOkButton)
    {
        imgCloudBlueEmpty.Visibility = Visibility.Collapsed;
        imgCloudBlackOff.Visibility = Visibility.Collapsed;

        if (image == 1)
            imgCloudBlueEmpty.Visibility = Visibility.Visible;
        if (image == 2)
            imgCloudBlackOff.Visibility = Visibility.Visible;

        grp.Header = header;

        if (caption == null || caption.Length == 0)
        {
            lblMinorCaption.Visibility = Visibility.Collapsed;
        }
        else
        {
            lblMinorCaption.Visibility = Visibility.Visible;
            lblMinorCaption.Text = caption;
        }

        if (showOkButton)
            btnOk.Visibility = Visibility.Visible;
        else
            btnOk.Visibility = Visibility.Collapsed;

        Visibility = Visibility.Visible;
    }

    public void Init_Indeterminate(string header, int image, string caption, bool showOkButton)
    {
        Init(header, image, caption, showOkButton);

        pbar_Indeterminate.Visibility = Visibility.Visible;
        pbar_Incremental.Visibility = Visibility.Collapsed;
    }

    public void UpdateCaptionWithDispatcher(string new_caption)
    {
        // BeginInvoke at Background priority queues the change and returns at once, so these
        // methods can be called from worker threads.
        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
            new Action(() =>
            {
                lblMinorCaption.Text = new_caption;
            }));
    }

    public void UpdateCurrentValue(int val, int max)
    {
        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
            new Action(() =>
            {
                // Maximum is set before Value, so the new value is not coerced against the old
                // maximum.
                pbar_Incremental.Maximum = max;
                pbar_Incremental.Value = val;
            }));
    }
}
