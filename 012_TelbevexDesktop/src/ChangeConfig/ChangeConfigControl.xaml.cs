using Telbevex.Desktop.ChangeConfig;
using Telbevex.Desktop.ChangeActivityStatus2;
using Telbevex.WpfInterop;
using System;
using System.Windows;
using System.Windows.Controls;
using static Telbevex.Desktop.GeneralControls.CommentsAndFiles_Results;

namespace Telbevex.Desktop.ChangeConfig
{
    public partial class ChangeConfigControl : UserControl
    {
        public event EventHandler? CancelledEvent;
        public event EventHandler? OkEvent;

        public ChangeConfigControl()
        {
            InitializeComponent();

            this.btnCancel.Click += OnBtnCancel_Click;
            this.btnOk.Click += OnBtnOk_Click;
        }

        private void OnBtnCancel_Click(object sender, RoutedEventArgs e)
        {
            CancelledEvent?.Invoke(sender, e);
        }

        private async void OnBtnOk_Click(object sender, RoutedEventArgs e)
        {
            // The save is blocked until any data loss has been acknowledged; other data contexts
            // skip this check.
            if (DataContext is ConfigConfirm_VM existingVM && !existingVM.CanSave)
                return;

            var commentsResults = comments.GetForChangeSet();
            // A null result means the comments panel refused, so nothing is submitted and the
            // button stays enabled.
            if (commentsResults == null)
                return;

            // Disabled before the await so a second click cannot submit twice; it is re-enabled
            // only when the submit throws.
            btnOk.IsEnabled = false;

            try
            {
                if (DataContext is ConfigConfirm_VM vm)
                {
                    await vm.Submit(commentsResults.Comments, commentsResults.FileAdditions);
                }
                else if (DataContext is ConfirmBase_VM cfVm)
                {
                    await cfVm.Submit(commentsResults.Comments, commentsResults.FileAdditions, null);
                }
            }
            catch (Exception)
            {
                // Submit has already shown the error; the dialog stays open so the user can retry
                // or cancel.
                btnOk.IsEnabled = true;
                return;
            }

            // OkEvent fires after the submit completes without throwing, whichever view model type
            // is bound.
            OkEvent?.Invoke(sender, e);
        }
    }
}
