/*
 * Lets the user answer one pending access request by choosing an answer row and pressing Send. The
 * view model owns the rows and the selection. This window only moves the selection from the
 * keyboard and sends the chosen status and role through RespondToAccessRequestTool. It closes with
 * DialogResult true only on success; on failure it stays open and says why.
 */
using Telbevex.Base.Notifications;
using Telbevex.Base.Rel;
using Telbevex.WpfInterop;
using CustomChromeLibrary;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telbevex.Desktop.UserPermissions
{
    public partial class RespondToAccessRequestDialog : CustomChromeWindow
    {
        readonly RespondToAccessRequest_VM _vm;

        public RespondToAccessRequestDialog(PendingAccessRequest request)
        {
            InitializeComponent();
            _vm = new RespondToAccessRequest_VM(request);
            DataContext = _vm;

            btnSend.Click += OnSend_Click;
            lstAnswers.PreviewKeyDown += OnAnswers_PreviewKeyDown;
            Loaded += (_, __) => lstAnswers.Focus();
        }

        /// <summary>
        /// Up, Down, Home and End move the single selection over the answers, skipping the
        /// separator row between the roles and the refusals.
        /// </summary>
        void OnAnswers_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The separator is dropped before indexing, so positions count real answers only. For
            // example, two roles, the separator and two refusals make five rows but four items
            // here. Down from the second role (index 1) then lands on the first refusal (index 2).
            var items = _vm.Rows.Where(r => r.IsOr == false).ToList();
            if (items.Count == 0) return;

            // With nothing selected, Down starts at the first answer and Up at the last. At either
            // end the selection stays put rather than wrapping.
            var current = _vm.Selected == null ? -1 : items.IndexOf(_vm.Selected);

            int next;
            switch (e.Key)
            {
                case Key.Down: next = current < 0 ? 0 : System.Math.Min(current + 1, items.Count - 1); break;
                case Key.Up: next = current < 0 ? items.Count - 1 : System.Math.Max(current - 1, 0); break;
                case Key.Home: next = 0; break;
                case Key.End: next = items.Count - 1; break;
                default: return;
            }

            // Handled keeps the ListBox's own key navigation from also acting on this key press.
            e.Handled = true;
            _vm.Selected = items[next];
            // If the row's container has not been generated yet, ContainerFromItem returns null
            // and focus stays where it was.
            lstAnswers.ScrollIntoView(items[next]);

            // Keyboard focus must follow the selection, or NVDA is left speaking about
            // the item the user just passed over.
            if (lstAnswers.ItemContainerGenerator.ContainerFromItem(items[next]) is ListBoxItem container)
                container.Focus();
        }

        async void OnSend_Click(object sender, RoutedEventArgs e)
        {
            if (!_vm.TryGetResponse(out var status, out var role)) return;

            // IsSending stays true across the whole round trip, error dialogs included. This holds
            // CanSend false and blocks a second send.
            _vm.IsSending = true;
            try
            {
                var result = await GeneralContext.Tools.Execute(
                    new global::Telbevex.L4.Toolbox.Telbevex.Tools.Access.RespondToAccessRequestTool(),
                    new global::Telbevex.L4.Toolbox.Telbevex.Tools.Access.RespondToAccessRequestInput(_vm.Request.RelId, (int)status, (int)role),
                    null, false, true, false);

                // The tool run and the server's own result must both report success; a null Value
                // counts as failure.
                if (!result.Success || result.Value?.Success != true)
                {
                    await Interop.CoreServices.Dialogs.MessageAsync("Access request",
                        "Your answer was not sent. " + (result.UserMessage ?? "The server gave no reason."));
                    return;
                }

                DialogResult = true;
                Close();
            }
            catch (System.Exception ex)
            {
                // The exception is shown rather than rethrown, since one escaping an async void
                // handler cannot be caught by any caller.
                await Interop.CoreServices.Dialogs.MessageAsync("Access request", "Your answer was not sent. " + ex.Message);
            }
            finally
            {
                _vm.IsSending = false;
            }
        }
    }
}
