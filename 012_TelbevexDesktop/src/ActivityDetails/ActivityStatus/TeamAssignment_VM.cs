/*
 * Builds the display state for one assignee's row in an activity's status panel: the signer, their
 * role, a checkbox state, the approver's name, date and signature, qualification matches and a
 * due-date label. Init routes to Init_PC for the project-control approver or to Init_Team for a
 * general team. Either path may fetch the activity's user events and store them on the
 * ActivityInstance so later rows can reuse them. Init_DueDate runs last. Signature and
 * qualification data come from relation queries and object loads on the Telbevex pipe.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.TrafficRouter.DesktopAE;
using Telbevex.TrafficRouter.DesktopTelbevex;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.ActivityDetails.ActivityStatus
{
    public class TeamAssignment_VM : Base_VM
    {
        public Visibility Active_needs_action_from_this_team { get; set; } = Visibility.Collapsed;

        public Visibility EmptyCheckbox { get; set; } = Visibility.Collapsed;
        public Visibility SuccessCheckbox { get; set; } = Visibility.Collapsed;
        public Visibility BypassedByPCCheckbox { get; set; } = Visibility.Collapsed;

        public string DueDate_Value1 { get; set; }
        public string DueDate_Value2 { get; set; }
        public SolidColorBrush DueDate_Brush { get; set; }
        public FontWeight DueDate_FontWeight { get; set; }
        public Visibility DueDate_Visibility { get; set; }
        public Visibility Overdue_Visibility { get; set; }

        public string ApprovedDate { get; set; }

        public string ApprovedName { get; set; }

        public bool HasValidSignature { get; set; }
        public ImageSource UserSignature { get; set; }

        public string TeamName { get; set; }

        public string TeamRole { get; set; }

        public List<QualificationDisplayItem> QualificationItems { get; set; }
        public Visibility QualificationsVisibility { get; set; } = Visibility.Collapsed;

        /// <summary>
        /// Team and team_ai stay null on the project-control path, and Init_DueDate takes a null
        /// team_ai as the cue to use the activity's own state.
        /// </summary>
        public Team Team { get; private set; }
        public Rel_Team_ActivityInstance team_ai { get; private set; }

        public TeamAssignment_VM() { }

        public async Task Init(ActivityAssignmentAndPlan aap, ActivityInstance ai, ActivityRuleset ar)
        {
            // A parent type other than ProjectControl or GeneralUser skips both branches, so only
            // the due date is filled. For GeneralUser the parent is cast to Team, and that cast
            // throws if the parent is another type.
            if (aap.Parent.A == TeamAEStatics.enUserType.ProjectControl)
                await Init_PC(ai);
            else if (aap.Parent.A == TeamAEStatics.enUserType.GeneralUser)
                await Init_Team((Team)aap.Parent, aap.Assignment, ai, ar);

            // This has to come after the branch above, because it reads team_ai. Called earlier,
            // every team row would be judged by the activity's state.
            Init_DueDate(aap, ai, ar);
        }

        private async Task Init_PC(ActivityInstance ai)
        {
            //get info for signature
            TeamName = "Project Control";
            TeamRole = "Final Approval:";

            if (ai.C == ActivityInstance.State.Completed)
            {
                SuccessCheckbox = Visibility.Visible;

                // The events are fetched once and cached on ai. If the fetch returns null, the
                // approver fields stay blank.
                if (ai.UserDrivenEvents == null)
                    ai.UserDrivenEvents = await ActivityCalls.GetUserEventsForActivity(GeneralContext.pipeAE, ai.id, GeneralContext.teamAE_id, false);

                if (ai.UserDrivenEvents != null)
                foreach (var uevent in ai.UserDrivenEvents)
                {
                    // The first event whose resulting state is Completed supplies the approver,
                    // and the break ignores any later completions.
                    if (uevent.StateAfter == (int)ActivityInstance.State.Completed)
                    {
                        ApprovedDate = uevent.DateLastModified.ToLocalTime().Date.ToShortDateString();
                        ApprovedName = uevent.User;
                        RaisePropertyChanged("ApprovedDate");
                        RaisePropertyChanged("ApprovedName");

                        await Init_Signature(uevent.User_id);

                        break;
                    }
                }
            }
            else
            {
                EmptyCheckbox = Visibility.Visible;
            }

            var iState = ai.C;
            // Unlike the team path, this row marks itself active while the activity is Ready or
            // Not_Ready, whatever its checkbox shows.
            if (iState == ActivityInstance.State.Ready || iState == ActivityInstance.State.Not_Ready)
                Active_needs_action_from_this_team = Visibility.Visible;
        }

        private async Task Init_Team(Team team, Rel_Team_ActivityInstance Assignment, ActivityInstance ai, ActivityRuleset ar)
        {
            //get info for signature
            Team = team;
            team_ai = Assignment;

            TeamName = Team.D;

            // Any required action other than Execution or Sign_Off leaves TeamRole null.
            if (team_ai.rtB == Rel_ActivityRuleset_Teams.enRequiredActions.Execution)
                TeamRole = "Execution:";
            else if (team_ai.rtB == Rel_ActivityRuleset_Teams.enRequiredActions.Sign_Off)
                TeamRole = "Sign-Off:";


            // The checkbox follows this team's own assignment status, not the activity's overall
            // state. Only Completed triggers the approver lookup.
            switch (team_ai.rtC)
            {
                case Rel_Team_ActivityInstance.enStatus.Ready:
                    EmptyCheckbox = Visibility.Visible;
                    Active_needs_action_from_this_team = Visibility.Visible;
                    break;

                case Rel_Team_ActivityInstance.enStatus.Completed:
                    await Init_ApprovedDetails(ai, ar);
                    SuccessCheckbox = Visibility.Visible;
                    break;

                case Rel_Team_ActivityInstance.enStatus.Bypassed_by_PC:
                    BypassedByPCCheckbox = Visibility.Visible;
                    break;

                default:
                    EmptyCheckbox = Visibility.Visible;
                    break;
            }


            // This runs after the switch and collapses the active marker for Ready, Not_Ready and
            // Completed activities. The marker set in the Ready case therefore survives only when
            // the activity is in some other state.
            var iState = ai.C;
            if (iState == ActivityInstance.State.Ready || iState == ActivityInstance.State.Not_Ready ||
                iState == ActivityInstance.State.Completed)
                Active_needs_action_from_this_team = Visibility.Collapsed;
        }

        private async Task Init_ApprovedDetails(ActivityInstance ai, ActivityRuleset ar)
        {
            if (ai.UserDrivenEvents == null)
                ai.UserDrivenEvents = await ActivityCalls.GetUserEventsForActivity(GeneralContext.pipeAE, ai.id, GeneralContext.teamAE_id, false);

            if (ai.UserDrivenEvents == null)
                return;

            // This stays 0 when no matching completion event exists, and a 0 skips the
            // qualification lookup below.
            int approvedUserId = 0;

            foreach (var uevent in ai.UserDrivenEvents)
            {
                // Unlike Init_PC, the match checks the event's type and requires the event to come
                // from this team, so another team's completion is never shown here.
                if (uevent.C == (int)UserDrivenEvent.enType.Completed && uevent.TeamAE_id == Team.id)
                {
                    ApprovedDate = uevent.DateLastModified.ToLocalTime().Date.ToShortDateString();
                    ApprovedName = uevent.User;
                    approvedUserId = uevent.User_id;
                    RaisePropertyChanged("ApprovedDate");
                    RaisePropertyChanged("ApprovedName");

                    await Init_Signature(uevent.User_id);
                    break;
                }
            }

            // Load qualification information if this is an execution team and we have an approver
            if (team_ai.rtB == Rel_ActivityRuleset_Teams.enRequiredActions.Execution)
            {
                // Either ar or its requirement list may be missing. Qualifications appear only for
                // execution teams that have at least one requirement and a found approver.
                if (ar?.QualificationRequirements != null && ar.QualificationRequirements.Count > 0 && approvedUserId > 0)
                {
                    await Init_QualificationDisplay(ar, approvedUserId);
                }
            }
        }

        /// <summary>
        /// ShowOverdue controls only Overdue_Visibility. The colored due-date text is still
        /// computed for completed work.
        /// </summary>
        private void Init_DueDate(ActivityAssignmentAndPlan aap, ActivityInstance ai, ActivityRuleset ar)
        {
            var ShowOverdue = true;
            DueDate_Visibility = Visibility.Collapsed;
            Overdue_Visibility = Visibility.Collapsed;

            // A team row judges completion by its own assignment. A row without team_ai falls back
            // to the activity's state.
            if (team_ai != null)
            {
                if (team_ai.rtC == Rel_Team_ActivityInstance.enStatus.Completed)
                {
                    ShowOverdue = false;
                }
            }
            else if (ai.C == ActivityInstance.State.Completed)
            {
                ShowOverdue = false;
            }

            // days is today minus the due date, truncated toward zero. A due date three days ahead
            // gives -3, shown as "Due in 3 days" in green. A date two days past gives 2, shown as
            // "Overdue by 2 days" in red. A due time later today gives -0.625, which truncates to
            // 0 and shows "Due Today".
            int? days = null;
            var dueDate = DateTime.Today.Date;
            if (aap.Plan != null && aap.Plan.DueDate != null)
            {
                dueDate = aap.Plan.DueDate.Value;
                var diff = DateTime.Today - dueDate;
                days = (int)diff.TotalDays;
            }
            else if (aap.Parent.A == TeamAEStatics.enUserType.ProjectControl && ar?.B == ActivityRuleset.Category.SupportProject)
            {
                // This fallback applies only when the plan has no due date, on a project-control
                // row of a SupportProject ruleset. If the second system attribute yields no date,
                // days stays null.
                var date = ai.SystemAtts[1].DataRec.vDate();
                if (date != null)
                {
                    dueDate = date.Value;
                    var diff = DateTime.Today - dueDate;
                    days = (int)diff.TotalDays;
                }
            }

            // If neither source gives a date, both visibilities stay collapsed and the text and
            // brush are left unset. Once a date exists, Overdue_Visibility depends on ShowOverdue
            // and not on the sign of days.
            if (days != null)
            {
                if (days == 0)
                {
                    DueDate_Value2 = "Due Today";
                    DueDate_Brush = Brushes.Goldenrod;
                    DueDate_FontWeight = FontWeights.SemiBold;
                }
                else if (days < 0)
                {
                    DueDate_Value2 = "Due in " + (days * -1) + " days";
                    DueDate_Brush = Brushes.Green;
                    DueDate_FontWeight = FontWeights.Normal;
                }
                else
                {
                    DueDate_Value2 = "Overdue by " + days + " days";
                    DueDate_Brush = Brushes.Red;
                    DueDate_FontWeight = FontWeights.SemiBold;
                }

                DueDate_Value1 = dueDate.ToLongDateString();
                DueDate_Visibility = Visibility.Visible;

                if (ShowOverdue)
                    Overdue_Visibility = Visibility.Visible;
            }
        }

        private async Task Init_QualificationDisplay(ActivityRuleset ar, int userId)
        {
            try
            {
                var userQuals = new List<UserQualification>();
                // The code reads every user-qualification relation for this user, then loads each
                // linked object in turn. The as cast drops anything that is not a
                // UserQualification.
                var rels = await RelCalls.GetMatches(GeneralContext.pipeTelbevex, RelTypes.UserQualification_User, 0, userId, 0);
                if (rels != null)
                {
                    foreach (var rel in rels)
                    {
                        var qual = await ObjCalls.LoadObjAsync(GeneralContext.pipeTelbevex, rel.idC) as UserQualification;
                        if (qual != null)
                            userQuals.Add(qual);
                    }
                }

                var items = new List<QualificationDisplayItem>();
                // One item is made per required type, in the ruleset's order. The first held
                // qualification whose B equals the requirement's C fills the description; if none
                // matches, the description is empty.
                foreach (var reqType in ar.QualificationRequirements)
                {
                    var existingQual =
                        userQuals.FirstOrDefault(q => q.B == reqType.C);
                    items.Add(new QualificationDisplayItem
                    {
                        TypeName = reqType.DisplayName,
                        UserDescription = existingQual?.GetDescription() ?? ""
                    });
                }

                // An exception before this point skips the assignment, so QualificationsVisibility
                // keeps its Collapsed default.
                QualificationItems = items;
                QualificationsVisibility = Visibility.Visible;
                RaisePropertyChanged("QualificationItems");
                RaisePropertyChanged("QualificationsVisibility");
            }
            catch
            {
                // Silently fail - qualifications display is not critical
            }
        }

        private async Task Init_Signature(int id)
        {
            // A missing signature clears the image and the flag instead of keeping an earlier
            // value, and both changes are raised so that bound views refresh.
            var blobFile = await GetImage(id);
            if (blobFile != null)
            {
                UserSignature = blobFile.GetBitmapImage();
                HasValidSignature = true;
            }
            else
            {
                UserSignature = null;
                HasValidSignature = false;
            }

            RaisePropertyChanged("UserSignature");
            RaisePropertyChanged("HasValidSignature");
        }

        private async Task<BlobFile> GetImage(int user_id)
        {
            // The template relation supplies only the relation type and the Signature kind for the
            // query, and only the first match is used.
            var rel = new Rel_User_BlobFile { idP = user_id, rtB = Rel_User_BlobFile.enImage.Signature };
            var RelList = await RelCalls.GetMatches(GeneralContext.pipeTelbevex, rel.rtA, rel.rtB, rel.idP, rel.idC);
            if (RelList == null || RelList.Count == 0)
                return null;

            var processedRel = (Rel_User_BlobFile)RelList[0];
            var obj = await ObjCalls.LoadObjAsync(GeneralContext.pipeTelbevex, processedRel.idC);
            // This direct cast throws if the loaded object is not a BlobFile. A null object passes
            // through and is returned as null.
            var bf = (BlobFile)obj;

            // The file contents are loaded, possibly from cache, before the caller turns the blob
            // into an image.
            if (bf != null)
                await FileOperations.LoadFileContents_Telbevex_TryCache(bf, false);

            return bf;
        }
    }
}
