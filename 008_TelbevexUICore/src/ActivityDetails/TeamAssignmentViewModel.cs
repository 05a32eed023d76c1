/*
 * Builds one team's row in an activity's workflow view. Init passes the assignment, the activity
 * and today's date to WorkflowSteps.Describe and copies the resulting row into plain properties.
 * Only when the row asks for approval details does it load the activity's user events, find the
 * approval, fetch the approver's signature image and, if the row and ruleset call for it, match
 * the ruleset's qualification requirements against what the approver holds. Values set during that
 * later loading raise OnPropertyChanged explicitly, since the auto-properties do not notify on
 * their own.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Base.ViewModels.ActivityDetails;
using Telbevex.L4.Toolbox.Telbevex;

using Telbevex.UI.Core.Abstractions;
using Telbevex.UI.Core.Toolsets;

namespace Telbevex.UI.Core.ActivityDetails
{
    /// <summary>
    /// One team's row in an activity's workflow details: the team and its role,
    /// its due date, whether the activity is active for it, and — once the
    /// assignment carries an approval — who approved it, when, and the
    /// approver's signature.
    /// </summary>
    public class TeamAssignmentViewModel : BusyViewModelBase
    {
        public bool IsActiveForThisTeam { get; set; }
        public bool ShowEmptyCheckbox { get; set; }
        public bool ShowSuccessCheckbox { get; set; }
        public bool ShowBypassedByPCCheckbox { get; set; }

        // Due date (colour carried as a key, not a platform value).
        public string DueDate_Value1 { get; set; }
        public string DueDate_Value2 { get; set; }
        public string DueDateStatusKey { get; set; }
        public bool IsDueDateVisible { get; set; }
        public bool IsOverdueVisible { get; set; }

        public string ApprovedDate { get; set; }
        public string ApprovedName { get; set; }
        public bool HasValidSignature { get; set; }
        public BlobFile SignatureBlob { get; set; }
        public string TeamName { get; set; }
        public string TeamRole { get; set; }

        public List<QualificationDisplayItem> QualificationItems { get; set; }
        public bool AreQualificationsVisible { get; set; }

        public bool IsFirst { get; set; }
        public bool IsLast { get; set; }

        public Telbevex.Base.Objects.Team Team { get; private set; }
        public Rel_Team_ActivityInstance team_ai { get; private set; }

        readonly AeToolset _ae;
        readonly TelbevexToolset _telbevex;
        readonly IFileCache _files;
        readonly ISessionContext _session;

        public TeamAssignmentViewModel(
            AeToolset ae, TelbevexToolset telbevex, IFileCache files, ISessionContext session)
        {
            _ae = ae; _telbevex = telbevex; _files = files; _session = session;
        }

        public async Task Init(
            ActivityAssignmentAndPlan aap, ActivityInstance ai, ActivityRuleset ar)
        {
            // DateTime.Today is passed in, so due-date status is worked out against the local
            // calendar day the row is built.
            var row = WorkflowSteps.Describe(aap, ai, DateTime.Today);

            Team = row.Team;
            team_ai = row.Assignment;
            TeamName = row.TeamName;
            TeamRole = row.TeamRole;
            ShowEmptyCheckbox = row.ShowEmptyCheckbox;
            ShowSuccessCheckbox = row.ShowSuccessCheckbox;
            ShowBypassedByPCCheckbox = row.ShowBypassedByPCCheckbox;
            IsActiveForThisTeam = row.IsActiveForThisTeam;

            // Every due-date text is null when the row has no due date, and the overdue marker
            // shows only when ShowStatus is exactly true.
            IsDueDateVisible = row.DueDate != null;
            IsOverdueVisible = row.DueDate?.ShowStatus == true;
            DueDate_Value1 = row.DueDate?.DateText;
            DueDate_Value2 = row.DueDate?.Status.Text;
            DueDateStatusKey = row.DueDate?.Status.PaletteKey;

            if (row.NeedsApprovalDetails)
                await Init_ApprovedDetails(row, ai, ar);
        }

        async Task Init_ApprovedDetails(WorkflowStepRow row, ActivityInstance ai, ActivityRuleset ar)
        {
            // The events are stored back on the activity instance, so later rows built from the
            // same instance reuse them instead of fetching again.
            if (ai.UserDrivenEvents == null)
                ai.UserDrivenEvents = await _ae.GetUserEventsForActivityAsync(ai.id, _session.TeamAEId, true);

            if (ai.UserDrivenEvents == null)
                return;

            // With no matching approval the approved name, date and signature stay unset.
            var approval = WorkflowSteps.FindApproval(row, ai, WorkflowSteps.ToEvents(ai.UserDrivenEvents));
            if (approval == null)
                return;

            ApprovedDate = approval.ApprovedDateText;
            ApprovedName = approval.ApprovedName;
            OnPropertyChanged(nameof(ApprovedDate));
            OnPropertyChanged(nameof(ApprovedName));

            // The signature is loaded even when the approver id is 0 or less; only the
            // qualification step below checks for a positive id.
            await Init_Signature(approval.ApprovedUserTelbevexId);

            // All three must hold: the row shows approver qualifications, the ruleset exists with
            // at least one requirement, and the approver id is positive.
            if (row.ShowsApproverQualifications
                && ar?.QualificationRequirements is { Count: > 0 }
                && approval.ApprovedUserTelbevexId > 0)
            {
                await Init_QualificationDisplay(ar, approval.ApprovedUserTelbevexId);
            }
        }

        /// <summary>
        /// Matches the ruleset's qualification requirements against the
        /// qualifications the approver holds.
        /// </summary>
        async Task Init_QualificationDisplay(ActivityRuleset ar, int userId)
        {
            try
            {
                var userQuals = new List<UserQualification>();

                var rels = await _telbevex.GetMatchesAsync(RelTypes.User_UserQualification, 0, userId, 0);
                if (rels != null)
                {
                    // Each qualification is loaded with its own awaited call, one after another;
                    // links whose object is missing or not a UserQualification are skipped.
                    foreach (var rel in rels)
                    {
                        var q = await _telbevex.LoadObjAsync(rel.idC) as UserQualification;
                        if (q != null)
                            userQuals.Add(q);
                    }
                }

                QualificationItems = QualificationDisplay.Build(
                    ar.QualificationRequirements, userQuals);
                // Any exception thrown while loading or building leaves these properties as they
                // were, with no notification raised.
                AreQualificationsVisible = true;

                OnPropertyChanged(nameof(QualificationItems));
                OnPropertyChanged(nameof(AreQualificationsVisible));
            }
            catch
            {
            }
        }

        async Task Init_Signature(int id)
        {
            // The blob may be null, and SignatureRules decides validity from whatever arrives,
            // null included.
            var blob = await GetImage(id);

            SignatureBlob = blob;
            HasValidSignature = SignatureRules.HasValidSignature(blob);

            OnPropertyChanged(nameof(SignatureBlob));
            OnPropertyChanged(nameof(HasValidSignature));
        }

        /// <summary>
        /// Returns null when the user has no signature link; with several links only the first is
        /// used.
        /// </summary>
        async Task<BlobFile> GetImage(int user_id)
        {
            var rel = SignatureRules.SignatureRelFor(user_id);

            var matches = await _telbevex.GetMatchesAsync(rel.rtA, rel.rtB, rel.idP, rel.idC);
            if (matches == null || matches.Count == 0)
                return null;

            var urbf = (Rel_User_BlobFile)matches[0];

            var blob = (BlobFile)await _telbevex.LoadObjAsync(urbf.idC);
            // The blob is loaded into the file cache before it is returned, so the signature view
            // can read it at once.
            if (blob != null)
                await _files.LoadTelbevexBlobAsync(blob, false);

            return blob;
        }
    }
}
