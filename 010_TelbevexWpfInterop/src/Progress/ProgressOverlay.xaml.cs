/*
 * Overlay control that shows a header, one of two optional images, an optional caption, an
 * optional OK button and either an indeterminate or an incremental progress bar.
 * Init_Indeterminate sets everything up and makes the overlay visible. The update methods queue
 * their changes on the application dispatcher at Background priority, so they can be called from
 * worker threads. They return before the change is applied.
 */
using System.Windows;
using System;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Telbevex.WpfInterop.Progress
{
    /// <summary>
    /// ProgressOverlay logic...
    /// </summary>
    public partial class ProgressOverlay : UserControl
    {

        #region Public Methods

        public ProgressOverlay()
        {
            InitializeComponent();
        }

        public void Init_Indeterminate(string header, int image, string caption, bool showOkButton)
        {
            Init(header, image, caption, showOkButton);
            // Only the indeterminate bar is shown; UpdateCurrentValue changes the incremental bar
            // even while it is collapsed.
            pbar_Indeterminate.Visibility = Visibility.Visible;
            pbar_Incremental.Visibility = Visibility.Collapsed;
        }



        public void UpdateCaptionWithDispatcher(string new_caption)
        {
            Application.Current.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    lblMinorCaption.Text = new_caption;
                }));
        }
        public void UpdateCurrentValue(int val, int max)
        {
            Application.Current.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    // Maximum is set before Value because a WPF progress bar clamps Value to the
                    // current Maximum.
                    pbar_Incremental.Maximum = max;
                    pbar_Incremental.Value = val;
                }));
        }
        #endregion

        private void Init(string header, int image, string caption, bool showOkButton)
        {
            imgCloudBlueEmpty.Visibility = Visibility.Collapsed;
            imgCloudBlackOff.Visibility = Visibility.Collapsed;

            // Image code 1 or 2 selects one picture; any other value leaves both hidden.
            if (image == 1)
                imgCloudBlueEmpty.Visibility = Visibility.Visible;

            if (image == 2)
                imgCloudBlackOff.Visibility = Visibility.Visible;

            grp.Header = header;
            // A null or empty caption hides the label instead of showing blank text.
            if (caption == null || caption.Length == 0)
                lblMinorCaption.Visibility = Visibility.Collapsed;
            else
            {
                lblMinorCaption.Visibility = Visibility.Visible;
                lblMinorCaption.Text = caption;
            }

            if (showOkButton)
                btnOk.Visibility = Visibility.Visible;
            else
                btnOk.Visibility = Visibility.Collapsed;

            // Init shows the overlay itself, so callers need not set Visibility.
            this.Visibility = Visibility.Visible;
        }
    }
}
