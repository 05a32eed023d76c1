using Ude = Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Desktop.EmailDistribution;
using Telbevex.UI.Core;
using Telbevex.WpfInterop;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace Telbevex.Desktop.ChangeActivityStatus2
{
    public partial class ChangeStatusConfirmationControl : UserControl
    {
        public event EventHandler? CancelledEvent;
        public event EventHandler? OkEvent;

        public ChangeStatusConfirmationControl()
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
            // First, get the comments from the comments panel
            var commentsResults = comments.GetForChangeSet();
            if (commentsResults == null)
                return;//We have unsaved files for upload so cannot continue and submit

            // Disabled for the duration of the async submit so a second tap cannot submit twice.
            btnOk.IsEnabled = false; // prevent double-tap submitting twice while async

            var vm = (ConfirmBase_VM) this.DataContext;
            // Now get selected emails for notifications
            var emailSettings = ((EmailDistributionControl_VM)emailDist.DataContext);
            // Recipients are read before submit and passed in with the comments.
            var selectedEmails = emailSettings.GetSelectedEmails();

            // Pass comments to the action. On failure keep the window open so the user can retry.
            var success = await vm.Submit(commentsResults.Comments, commentsResults.FileAdditions, selectedEmails);
            // When the submit fails the button is enabled again and OkEvent is not raised, so the
            // user can retry.
            if (!success)
            {
                btnOk.IsEnabled = true;
                return;
            }

            OkEvent?.Invoke(sender, e);
        }
    }
}
