/*
 * Builds the confirmation for a plain status change picked from a menu. The constructor starts
 * from the menu's destination state and, for approve and reject contexts, overrides it by context
 * and current role. It then derives the status text from the scope's grouped states and fills in a
 * default email subject. UploadArgumentsAsync later stamps that single NewState onto every
 * selected change set and sends them all, with a team id of 0 and no users or category.
 */
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Telbevex.Desktop.ChangeActivityStatus2
{
    public class ConfirmChangeState_VM : ConfirmBase_VM
    {
        /// <summary>
        /// Public and settable, so the value applied at upload is whatever it holds then, not
        /// necessarily what the constructor chose.
        /// </summary>
        public ActivityInstance.State NewState { get; set; }

        public ConfirmChangeState_VM(UserDrivenEvent.Category category, List<ChangeSet> changes, DestinationStatus_Base menuAction) : base(category, changes, menuAction)
        {
            NewState = menuAction.destState;
            Title = $"{(menuAction).h1} {(menuAction).h2}";

            // overrides as could come from multiple roles

            switch (menuAction.context)
            {
                case DestinationStatus_Base.enContext.PCApprove:
                case DestinationStatus_Base.enContext.TLApprove:

                    // Roles other than PC, PCA, TL and TLA match no case, so they keep the menu's
                    // destState and get no email subject here.
                    switch (App.CurrentRole)
                    {
                        case TelbevexConstants.TelbevexRoles.PC:
                        case TelbevexConstants.TelbevexRoles.PCA:
                            {
                                // Project Control closes the activity outright, tagged as PC_Final_Approval,
                                // whatever the menu's destination.
                                SpecialCircumstances = ChangeSetPayload.enSpecialCircumstances.PC_Final_Approval;
                                NewState = ActivityInstance.State.PC_Accepted;
                                EmailSubject = $"{GeneralContext.userTelbevex.D} has accepted {this.ActivityString}";

                                break;
                            }
                        case TelbevexConstants.TelbevexRoles.TL:
                        case TelbevexConstants.TelbevexRoles.TLA:
                            {
                                // Team-lead approval goes to
                                // TL_ExecutionTeamApprovedNeedsCheckingTeams rather than closing
                                // the activity, whatever the menu's destination.
                                NewState = ActivityInstance.State.TL_ExecutionTeamApprovedNeedsCheckingTeams;
                                EmailSubject = $"{GeneralContext.userTelbevex.D} has approved {this.ActivityString}";
                                break;
                            }
                    }

                    break;

                case DestinationStatus_Base.enContext.PCReject:
                case DestinationStatus_Base.enContext.TLRejectToExecution:

                    // Project Control rejection and team-lead rejection to execution share one
                    // target, FailedAndFlagged_TL, for every role.
                    NewState = ActivityInstance.State.FailedAndFlagged_TL;
                    SystemComments = "Rejected back to Execution Team";
                    EmailSubject = $"{GeneralContext.userTelbevex.D} has rejected {this.ActivityString} back to the execution team";
                    break;

                case DestinationStatus_Base.enContext.TLRejectToTeamMembers:

                    NewState = ActivityInstance.State.TL_FailedAndReturnedTo_TM;
                    SystemComments = "Rejected back to Team Member(s)";
                    EmailSubject = $"{GeneralContext.userTelbevex.D} has rejected {this.ActivityString} back to team members";
                    break;
            }

            // update-only scenario
            if (NewState == ActivityInstance.State.None)
            {
                StatusText = $"Save/append details to {this.ActivityString}.";
                // Keeps a subject already set by the switch; only a null or empty subject gets the
                // default.
                if(EmailSubject is not { Length: > 0 })
                    EmailSubject = $"{GeneralContext.userTelbevex.D} has updated {this.ActivityString}";
            }
            else
            {
                // Picks the first group whose included_states holds the state's integer value; if
                // two groups both list it, the earlier one supplies the text.
                var matchingGroup = App.CurrentScopeContainer.GroupedActivityStates
                    .FirstOrDefault(x => x.included_states.Contains((int)NewState));

                if (matchingGroup is not null)
                {
                    StatusText = $"Change the status of {this.ActivityString} to '{matchingGroup.short_name} - {matchingGroup.long_description}'.";
                }
                else
                {
                    // No group lists the state, so the text leaves out a state name.
                    StatusText = $"Change the status of {this.ActivityString}.";
                }

                if (EmailSubject == null || EmailSubject.Length == 0)
                    EmailSubject = $"{GeneralContext.userTelbevex.D} has changed the status of {this.ActivityString}";
            }

            // email subject/comments are generated automagically, so this consolidates
            SystemComments = EmailSubject;
        }

        protected override Task<ConfirmBase_VM.UploadArguments> UploadArgumentsAsync(string comments, List<FileAddition> fileAdditions, List<string> emails)
        {
            // For ConfirmChangeState_VM NewState is assigned each time VM initialises, as state depends on context/role
            foreach (ChangeSet cs in Changes)
            {
                // Every change gets the same state, with no per-activity filter as in the
                // assignment dialogs.
                cs.NewState = NewState;
            }

            // The ! only silences the nullable warning; every path in the constructor leaves
            // EmailSubject non-empty.
            return Task.FromResult(new UploadArguments(EmailSubject!, Changes, SystemComments, comments, fileAdditions, SpecialCircumstances, 0, null, null, emails));
        }
    }
}
