/*
 * Links one object picked in a search to an activity instance and reports the outcome through the
 * notification service. Init must be called first to supply the instance and its ruleset, and
 * ValidityCheck guards each action against an instance that was never set. AssignAsync checks that
 * exactly one result is selected and picks the owner id from the session's role. It then sends the
 * update through the toolset and raises StatusChanged only when the save reports a positive
 * result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telbevex.Base.Objects;
using Telbevex.Base.External;
using Telbevex.Base;
using Telbevex.UI.Core.Abstractions;
using Telbevex.UI.Core.Toolsets;

namespace Telbevex.UI.Core.ActivityDetails.External
{
    /// <summary>
    /// Assigns an external object to an activity instance.
    /// </summary>
    public class AssignWorldObjectViewModel
    {
        readonly AeToolset _ae;
        readonly ISessionContext _session;
        readonly INotificationService _notifications;

        ActivityInstance _ai;
        ActivityRuleset _ruleset;

        public event EventHandler StatusChanged;

        public AssignWorldObjectViewModel(
            AeToolset ae, ISessionContext session, INotificationService notifications)
        {
            _ae = ae;
            _session = session;
            _notifications = notifications;
        }

        /// <summary>
        /// Must run before CancelClicked or AssignAsync; until then _ai is null and both actions
        /// stop at ValidityCheck.
        /// </summary>
        public void Init(ActivityInstance ai, ActivityRuleset ruleset)
        {
            _ai = ai;
            _ruleset = ruleset;
        }

        /// <summary>
        /// Checks only _ai, so a null ruleset passes here and fails later, when AssignAsync reads
        /// _ruleset.Verb.
        /// </summary>
        public bool ValidityCheck()
        {
            if (_ai == null)
            {
                _notifications.Notify("Error", "This window has not been intialised properly.",
                    NotificationCategory.Error);
                return false;
            }

            return true;
        }

        public void CancelClicked()
        {
            if (!ValidityCheck()) return;
            _notifications.NotifyFunctionalityMissing();
        }

        /// <summary>
        /// Links the one object picked in the search to the activity, on behalf
        /// of the project (-1) or of the current team, depending on the role.
        /// </summary>
        public async Task AssignAsync(System.Collections.Generic.IReadOnlyList<XObj> selectedResults)
        {
            if (!ValidityCheck()) return;

            // Zero items, several items and a null list are all rejected the same way, so the code
            // below can take index 0 without a bounds check.
            if (selectedResults == null || selectedResults.Count != 1)
            {
                _notifications.Notify("Error", "Invalid selection.", NotificationCategory.Error);
                return;
            }

            int user_id;
            // Project access is tested first, so a role that has both project and team access gets
            // -1 rather than the team id.
            if (TelbevexConstants.HasProjectAccess(_session.CurrentRole))
                user_id = -1;
            else if (TelbevexConstants.HasTeamAccess(_session.CurrentRole))
                user_id = _session.TeamAE.id;
            else
            {
                _notifications.NotifyError("Invalid role for this operation.", null);
                return;
            }

            var thisXo = selectedResults[0];
            // Reads the data record of system attribute slot 6 as a string, or passes null when
            // that slot has no record.
            var linkedWith = _ai.SystemAtts[6].DataRec?.vString();

            int result = await _ae.UpdateActivityLinkedThingAsync(
                _ai.id, _ruleset.Verb, (int)_ai.C, _ai.D,
                thisXo.id, thisXo.D, linkedWith, user_id, false);

            // Any result of zero or less counts as a failed save, and StatusChanged is not raised.
            if (result <= 0)
            {
                _notifications.Notify("Error", "The linked object was not saved.", NotificationCategory.Error);
                return;
            }

            _notifications.Notify("Success", "Linked object assigned successfully.", NotificationCategory.Success);
            // Listeners hear about the change only after a positive result and the success notice
            // have both happened.
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
