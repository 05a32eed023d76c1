/*
 * Models the access-request dialog's answer list. The rows are: one per approving role, then a
 * single separator row, then one per refusal, all built from AccessRequestAnswers. The selection
 * lives here, not in the list control. Setting Selected moves the IsChosen flag between rows and
 * raises change notifications for every property derived from it. Both CanSend and the send itself
 * use AccessRequestAnswers.TryGetResponse to decide whether an answer maps to a status and role.
 */
using Telbevex.Base.Notifications;
using Telbevex.Base.Rel;
using Telbevex.WpfInterop;
using System.Collections.ObjectModel;

namespace Telbevex.Desktop.UserPermissions
{
    /// <summary>
    /// One answer to an access request, or the separator row between the roles and the
    /// refusals.
    /// </summary>
    public sealed class AnswerRow : Base_VM
    {
        /// <summary>
        /// Each read creates a new separator row with a null answer. The constructor reads it once,
        /// so Rows holds a single separator.
        /// </summary>
        public static AnswerRow Or => new AnswerRow(null);

        public AnswerRow(AccessRequestAnswer answer)
        {
            Answer = answer;
        }

        public AccessRequestAnswer Answer { get; }

        public bool IsOr => Answer == null;
        public bool IsRole => Answer != null && Answer.Kind == AccessRequestAnswerKind.Approve;
        /// <summary>
        /// Any non-separator answer whose kind is not Approve counts as a refusal, so Deny and
        /// DenyAndBlock both qualify. IsBlock singles out DenyAndBlock among them.
        /// </summary>
        public bool IsRefusal => Answer != null && !IsRole;
        public bool IsBlock => Answer != null && Answer.Kind == AccessRequestAnswerKind.DenyAndBlock;

        public string Name => Answer?.Name ?? "or";
        public string Meaning => Answer?.Meaning ?? "";

        /// <summary>
        /// Stable automation identifier that does not depend on the answer's wording.
        /// </summary>
        public string AutomationId =>
            Answer == null ? "Respond.Or" :
            IsRole ? "Respond.Role." + Answer.Key : "Respond." + Answer.Key;

        bool _isChosen;
        /// <summary>
        /// Selected keeps at most one row chosen at a time. Setting an unchanged value raises no
        /// notification.
        /// </summary>
        public bool IsChosen
        {
            get => _isChosen;
            set
            {
                if (_isChosen == value) return;
                _isChosen = value;
                RaisePropertyChanged(nameof(IsChosen));
            }
        }
    }

    public sealed class RespondToAccessRequest_VM : Base_VM
    {
        readonly AccessRequestAnswers _answers;

        public RespondToAccessRequest_VM(PendingAccessRequest request)
        {
            Request = request;
            _answers = new AccessRequestAnswers(request);

            // The dialog's keyboard navigation and Hint rely on this order: roles, then separator,
            // then refusals. The separator is added even when either group is empty.
            foreach (var role in _answers.Roles)
                Rows.Add(new AnswerRow(role));
            Rows.Add(AnswerRow.Or);
            foreach (var refusal in _answers.Refusals)
                Rows.Add(new AnswerRow(refusal));
        }

        public PendingAccessRequest Request { get; }

        public string PlaceLead => _answers.PlaceLead;
        public string PlaceLast => _answers.PlaceLast;
        public string Sentence => _answers.Sentence;
        public string Email => _answers.Email;
        /// <summary>
        /// An empty Email or Note means absent, and QuotedNote is then empty as well.
        /// </summary>
        public bool HasEmail => _answers.Email.Length != 0;
        public string Note => _answers.Note;
        public bool HasNote => _answers.Note.Length != 0;
        public string QuotedNote => HasNote ? "“" + _answers.Note + "”" : "";
        public string Question => _answers.Question;
        public string Hint => "Pick a role, or Deny.";

        public ObservableCollection<AnswerRow> Rows { get; } = new ObservableCollection<AnswerRow>();

        AnswerRow _selected;
        public AnswerRow Selected
        {
            get => _selected;
            set
            {
                // Assigning the separator clears the selection, so it can never be chosen.
                // Re-assigning the current row returns early. The old row is cleared before the
                // new one is flagged, so moving from A to B leaves only B chosen.
                if (value != null && value.IsOr) value = null;
                if (ReferenceEquals(_selected, value)) return;
                if (_selected != null) _selected.IsChosen = false;
                _selected = value;
                if (_selected != null) _selected.IsChosen = true;
                RaisePropertyChanged(nameof(Selected));
                RaisePropertyChanged(nameof(HasChoice));
                RaisePropertyChanged(nameof(CanSend));
                RaisePropertyChanged(nameof(ButtonText));
                RaisePropertyChanged(nameof(ButtonIcon));
                RaisePropertyChanged(nameof(IsBlockChosen));
            }
        }

        public bool HasChoice => _selected?.Answer != null;

        /// <summary>
        /// With nothing selected, the button shows "Approve" with the "Check" icon, while CanSend
        /// stays false.
        /// </summary>
        public string ButtonText => _selected?.Answer?.ButtonText ?? "Approve";

        public string ButtonIcon => _selected?.Answer?.Kind switch
        {
            AccessRequestAnswerKind.Deny => "Minus",
            AccessRequestAnswerKind.DenyAndBlock => "Cancel",
            _ => "Check"
        };

        public bool IsBlockChosen => _selected?.Answer?.Kind == AccessRequestAnswerKind.DenyAndBlock;

        bool _isSending;
        public bool IsSending
        {
            get => _isSending;
            set { _isSending = value; RaisePropertyChanged(nameof(IsSending)); RaisePropertyChanged(nameof(CanSend)); }
        }

        /// <summary>
        /// Uses the same mapping as TryGetResponse, so Send is enabled exactly when the dialog's
        /// send handler would go ahead.
        /// </summary>
        public bool CanSend => !_isSending && AccessRequestAnswers.TryGetResponse(_selected?.Answer, out _, out _);

        public bool TryGetResponse(out Rel_Parent_User.enStatus status, out Rel_Parent_User.enRole role)
            => AccessRequestAnswers.TryGetResponse(_selected?.Answer, out status, out role);
    }
}
