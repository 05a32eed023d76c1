/*
 * Builds the confirmation view models for assignment actions: team members and a user category
 * together, team members only, the current user, or a user category only. Each constructor picks
 * the title, status text, email subject and special-circumstances tag from what the caller passed.
 * It then walks the selected change sets and rewrites NewState on the eligible ones; except in the
 * assign-to-me case, it also records which of them go ahead. UploadArgumentsAsync runs after
 * construction and packages those choices for the base class, resolving user ids at that point
 * where users were picked. SystemComments is set to the email subject in every class here except
 * the assign-to-me one.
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
    /// <summary>
    /// Combined dialog: an empty user list plus an empty category clears both kinds of assignment.
    /// When both users and a category are given, the category branch wins for the title, text and
    /// tag, but the users are still resolved and sent as ids at upload.
    /// </summary>
    public class ConfirmAssignTeamMembersOrCategory_VM : ConfirmBase_VM
    {
        /// <summary>
        /// Users picked in the dialog; null and an empty list both mean no user assignment.
        /// </summary>
        private List<User>? _targetUsers = null;
        /// <summary>
        /// Filled only by UploadArgumentsAsync and only when users were picked; otherwise it stays
        /// null and is passed to the upload as null.
        /// </summary>
        private List<int>? _targetUsers_ids = null;
        private string? _targetCategory = null;
        /// <summary>
        /// Change sets that passed the constructor's state filter; UploadArgumentsAsync sends only
        /// these.
        /// </summary>
        private List<ChangeSet> _finalListOfChanges = new();

        public ConfirmAssignTeamMembersOrCategory_VM(UserDrivenEvent.Category category, List<ChangeSet> changes, DestinationStatus_Base menuAction, List<User>? targetUsers, string targetCategory)
            : base(category, changes, menuAction)
        {
            _targetUsers = targetUsers;
            _targetCategory = targetCategory;

            // Null and empty lists count the same, and an empty category string counts as none,
            // just like null.
            bool hasUsers = (targetUsers != null && targetUsers.Count > 0);
            bool hasCategory = !string.IsNullOrEmpty(targetCategory);

            // For example, targetUsers = [] and targetCategory = "" select this branch and the
            // RemovingAssignmentToTeamMembers tag.
            if (!hasUsers && !hasCategory)
            {
                Title = "Remove Assignments";
                StatusText = $"Remove all team member and category assignments from the selected activities.";
                EmailSubject = $"{GeneralContext.userTelbevex.D} has removed assignments from {this.ActivityString}.";
                SpecialCircumstances = ChangeSetPayload.enSpecialCircumstances.RemovingAssignmentToTeamMembers;
            }
            else if (hasCategory)
            {
                Title = "Assign to User Category";
                StatusText = $"Assign the selected activities to User Category '{targetCategory}'.\n\nNote: This will remove any existing Team Member assignments.";
                EmailSubject = $"{GeneralContext.userTelbevex.D} has assigned {this.ActivityString} to User Category '{targetCategory}'.";
                SpecialCircumstances = ChangeSetPayload.enSpecialCircumstances.AssignToUserCategory;
            }
            else if (hasUsers)
            {
                // Reached only with users and no category, so targetUsers is non-null and
                // non-empty here.
                Title = "Assign to Team Member(s)";
                // Joins each user's D value with ", " into the text shown before the note.
                StatusText = $"Assign the selected activities to: {string.Join(", ", targetUsers.Select(u => u.D))}.\n\nNote: This will remove any existing User Category assignment.";
                EmailSubject = $"{GeneralContext.userTelbevex.D} has assigned {this.ActivityString} to {targetUsers.Count} team member(s).";
                SpecialCircumstances = ChangeSetPayload.enSpecialCircumstances.AssignToTeamMembers;
            }

            // This list gathers the changes that pass the state filter (a state with no case
            // passes with its existing NewState); the payload is built from it.
            List<ChangeSet> finalListOfChanges = new();

            // The state filter has only two modes: clearing when both inputs are empty, and
            // assignment otherwise, whether the target is users or a category.
            if (!hasUsers && !hasCategory)
            {
                // CLEAR EVERYTHING MODE
                foreach (ChangeSet cs in changes)
                {
                    // temp_ai_loaded must already be loaded for every change set, since its C is
                    // read here without a null check.
                    ActivityInstance.State allowAssignmentStatuses = cs.temp_ai_loaded.C;

                    switch (allowAssignmentStatuses)
                    {
                        case ActivityInstance.State.TL_AssignedTo_TM:
                        case ActivityInstance.State.TL_FailedAndReturnedTo_TM:
                        case ActivityInstance.State.FailedAndFlagged_TL:
                        case ActivityInstance.State.TM_DoneAndAwaitingCheckBy_TL:
                        case ActivityInstance.State.TL_ExecutionTeamApprovedNeedsCheckingTeams:
                        case ActivityInstance.State.TM_FlaggedFor_TL:
                        case ActivityInstance.State.PC_Created:
                            // Clearing moves these back to PC_AllocatedTo_TL; for example, a
                            // TL_AssignedTo_TM activity becomes PC_AllocatedTo_TL and is kept.
                            cs.NewState = ActivityInstance.State.PC_AllocatedTo_TL;
                            finalListOfChanges.Add(cs);
                            break;

                        // skip status's that are closed, on hold, or already pending the execution team
                        case ActivityInstance.State.TL_EscalatedTo_PC:
                        case ActivityInstance.State.PC_Accepted:
                        case ActivityInstance.State.ToBeDeleted:
                        // Already at the clearing target, so it is dropped rather than kept with
                        // no state move.
                        case ActivityInstance.State.PC_AllocatedTo_TL:
                            continue;
                        default:
                            finalListOfChanges.Add(cs);
                            break;
                    }
                }
            }
            else
            {
                // ASSIGNMENT/UPDATE MODE
                foreach (ChangeSet cs in changes)
                {
                    ActivityInstance.State allowAssignmentStatuses = cs.temp_ai_loaded.C;

                    switch (allowAssignmentStatuses)
                    {
                        case ActivityInstance.State.PC_AllocatedTo_TL:
                        case ActivityInstance.State.FailedAndFlagged_TL:
                        case ActivityInstance.State.TM_DoneAndAwaitingCheckBy_TL:
                        case ActivityInstance.State.TL_FailedAndReturnedTo_TM:
                        case ActivityInstance.State.TM_FlaggedFor_TL:
                        case ActivityInstance.State.PC_Created:
                        case ActivityInstance.State.TL_ExecutionTeamApprovedNeedsCheckingTeams:
                            // Assignment moves these to TL_AssignedTo_TM. Unlike clearing,
                            // PC_AllocatedTo_TL is a source state here, while TL_AssignedTo_TM
                            // itself falls to default and is kept with its NewState unchanged.
                            cs.NewState = ActivityInstance.State.TL_AssignedTo_TM;
                            finalListOfChanges.Add(cs);
                            break;

                        // skip status's that are closed or on hold
                        case ActivityInstance.State.TL_EscalatedTo_PC:
                        case ActivityInstance.State.PC_Accepted:
                        case ActivityInstance.State.ToBeDeleted:
                            continue;
                        default:
                            finalListOfChanges.Add(cs);
                            break;

                    }
                }
            }

            // NewState has already been written on the caller's ChangeSet objects during
            // construction, so kept ones carry the new state and skipped ones keep whatever they
            // had.
            _finalListOfChanges = finalListOfChanges;

            // email subject/comments are generated automagically, so this consolidates
            SystemComments = EmailSubject;
        }

        /// <summary>
        /// Specific 'how to assign?' data required for this voodoo.
        /// </summary>
        protected override async Task<ConfirmBase_VM.UploadArguments> UploadArgumentsAsync(string comments, List<FileAddition> fileAdditions, List<string> emails)
        {
            // The property pattern matches only a non-null list with at least one user, so no
            // lookup is made when clearing or when assigning a category alone.
            if (_targetUsers is { Count: > 0 })
            {
                // Resolved here rather than in the constructor because a constructor cannot await;
                // the result is stored in the field and passed below.
                _targetUsers_ids = await ChangeSetFunctions.ResolveAeUserIdsAsync(_targetUsers);
            }

            // The 0 is the execution team id, which this dialog never sets; the category is passed
            // even when it is null or empty. Changes may hold one batch of a spreadsheet save, so
            // only its rows that passed the state filter go.
            return new UploadArguments(EmailSubject, Changes.Where(_finalListOfChanges.Contains).ToList(), SystemComments, comments, fileAdditions, SpecialCircumstances,
                0, _targetUsers_ids, _targetCategory, emails);
        }
    }

    /// <summary>
    /// Users-only variant of the combined dialog. It uses the same two state filters, chosen only
    /// by whether the user list is null or empty, and passes null as the category.
    /// </summary>
    public class ConfirmAssignTeamMembers_VM : ConfirmBase_VM
    {
        private List<User>? _targetUsers = null;
        /// <summary>
        /// Filled only at upload and only when users were picked.
        /// </summary>
        private List<int>? _targetUsers_ids = null;
        private List<ChangeSet> _finalListOfChanges = new();

        public ConfirmAssignTeamMembers_VM(UserDrivenEvent.Category category, List<ChangeSet> changes, DestinationStatus_Base menuAction, List<User>? targetUsers)
            : base(category, changes, menuAction)
        {
            _targetUsers = targetUsers;

            // Null and empty both mean removal; for example, an empty list gives the removal title
            // here and the RemovingAssignmentToTeamMembers tag below.
            if(targetUsers == null || targetUsers.Count == 0)
            {
                Title = "Remove Team Member Assignment(s)";
                StatusText = $"Remove all team member assignments from the selected activities.";
                EmailSubject = $"{GeneralContext.userTelbevex.D} has removed team members from {this.ActivityString}.";
            }
            else
            {
                Title = "Modify Team Member Assignment(s)";
                StatusText = $"Assign the selected activities to {string.Join(", ", targetUsers)}.";
                EmailSubject = $"{GeneralContext.userTelbevex.D} has assigned {targetUsers.Count} team member(s) to {this.ActivityString}.";
            }

            List<ChangeSet> finalListOfChanges = new();

            // no users means remove all team member assignment(s)
            if(targetUsers == null || targetUsers.Count == 0)
            {
                // The tag is set beside the filter rather than with the text above; both branches
                // test the same condition, so they always agree.
                SpecialCircumstances = ChangeSetPayload.enSpecialCircumstances.RemovingAssignmentToTeamMembers;

                foreach (ChangeSet cs in changes)
                {
                    ActivityInstance.State allowAssignmentStatuses = cs.temp_ai_loaded.C;

                    switch (allowAssignmentStatuses)
                    {
                        case ActivityInstance.State.TL_AssignedTo_TM:
                        case ActivityInstance.State.TL_FailedAndReturnedTo_TM:
                        case ActivityInstance.State.FailedAndFlagged_TL:
                        case ActivityInstance.State.TM_DoneAndAwaitingCheckBy_TL:
                        case ActivityInstance.State.TL_ExecutionTeamApprovedNeedsCheckingTeams:
                        case ActivityInstance.State.TM_FlaggedFor_TL:
                        case ActivityInstance.State.PC_Created:
                            // Same clearing target as the combined dialog; PC_AllocatedTo_TL
                            // itself is dropped a few lines below.
                            cs.NewState = ActivityInstance.State.PC_AllocatedTo_TL;
                            finalListOfChanges.Add(cs);
                            break;

                        // skip status's that are closed, on hold, or already pending the execution team
                        case ActivityInstance.State.TL_EscalatedTo_PC:
                        case ActivityInstance.State.PC_Accepted:
                        case ActivityInstance.State.ToBeDeleted:
                        case ActivityInstance.State.PC_AllocatedTo_TL:
                            continue;
                        default:
                            finalListOfChanges.Add(cs);
                            break;

                    }
                }
            }
            else
            {
                SpecialCircumstances = ChangeSetPayload.enSpecialCircumstances.AssignToTeamMembers;

                foreach (ChangeSet cs in changes)
                {
                    ActivityInstance.State allowAssignmentStatuses = cs.temp_ai_loaded.C;

                    switch(allowAssignmentStatuses)
                    {
                        case ActivityInstance.State.PC_AllocatedTo_TL:
                        case ActivityInstance.State.FailedAndFlagged_TL:
                        case ActivityInstance.State.TM_DoneAndAwaitingCheckBy_TL:
                        case ActivityInstance.State.TL_FailedAndReturnedTo_TM:
                        case ActivityInstance.State.TM_FlaggedFor_TL:
                        case ActivityInstance.State.PC_Created:
                        case ActivityInstance.State.TL_ExecutionTeamApprovedNeedsCheckingTeams:
                            // Same assignment target as the combined dialog; states outside both
                            // case lists are kept with NewState unchanged.
                            cs.NewState = ActivityInstance.State.TL_AssignedTo_TM;
                            finalListOfChanges.Add(cs);
                            break;

                        // skip status's that are closed or on hold
                        case ActivityInstance.State.TL_EscalatedTo_PC:
                        case ActivityInstance.State.PC_Accepted:
                        case ActivityInstance.State.ToBeDeleted:
                            continue;
                        default:
                            finalListOfChanges.Add(cs);
                            break;
                    }
                }
            }

            _finalListOfChanges = finalListOfChanges;

            // email subject and comments are generated automagically, so this consolidates
            SystemComments = EmailSubject;
        }

        protected override async Task<ConfirmBase_VM.UploadArguments> UploadArgumentsAsync(string comments, List<FileAddition> fileAdditions, List<string> emails)
        {
            if (_targetUsers is { Count: > 0 })
            {
                // Ids are resolved only when at least one user was picked, so removal passes null
                // ids.
                _targetUsers_ids = await ChangeSetFunctions.ResolveAeUserIdsAsync(_targetUsers);
            }

            // Only filtered changes go, in the order of Changes; the category slot is null because
            // this dialog never sets one.
            return new UploadArguments(EmailSubject, Changes.Where(_finalListOfChanges.Contains).ToList(), SystemComments, comments, fileAdditions, SpecialCircumstances,
                0, _targetUsers_ids, null, emails);
        }
    }

    /// <summary>
    /// Assigns the current user to every selected change set. Unlike the other dialogs here it
    /// filters nothing and sends all of Changes, with each NewState taken from
    /// AssignToMeRules.NewStateFor.
    /// </summary>
    public class ConfirmAssignToMe_VM : ConfirmBase_VM
    {
        /// <summary>
        /// Always holds exactly one id: the current user's, or 0 when none was found.
        /// </summary>
        private readonly List<int> _me_ids;

        public ConfirmAssignToMe_VM(UserDrivenEvent.Category category, List<ChangeSet> changes, DestinationStatus_Base menuAction)
            : base(category, changes, menuAction)
        {
            // Falls back to 0 when CurrentUserAE is null, so the constructor still succeeds and
            // the problem surfaces only at upload.
            int meId = App.CurrentScopeContainer.CurrentUserAE?.id ?? 0;
            _me_ids = new List<int> { meId };

            // Counts selections whose C is PC_AllocatedTo_TL; for example, 5 changes with 2 in
            // that state give ConfirmText(5, 2).
            int pendingExecutionTeam = 0;
            foreach (ChangeSet cs in changes)
            {
                ActivityInstance.State s = cs.temp_ai_loaded.C;
                if (s == ActivityInstance.State.PC_AllocatedTo_TL)
                {
                    pendingExecutionTeam++;
                }
                // Written for every change set, whatever its state, during construction.
                cs.NewState = AssignToMeRules.NewStateFor(s);
            }

            Title = "Assign to me";
            StatusText = AssignToMeRules.ConfirmText(changes.Count, pendingExecutionTeam);
            EmailSubject = $"{GeneralContext.userTelbevex.D} has assigned themselves to {this.ActivityString}.";
            SystemComments = AssignToMeRules.SystemComment(changes.Count);
            // Uses the AddTeamMembers tag, not the AssignToTeamMembers tag used by the other user
            // dialogs.
            SpecialCircumstances = ChangeSetPayload.enSpecialCircumstances.AddTeamMembers;
        }

        protected override Task<ConfirmBase_VM.UploadArguments> UploadArgumentsAsync(string comments, List<FileAddition> fileAdditions, List<string> emails)
        {
            // An id of 0 or below stops the upload with a message to the user instead of sending
            // that id.
            if (_me_ids[0] <= 0)
                throw new InvalidOperationException("Your ActivityExchange user could not be found for this project, so you cannot be assigned. Please refresh and try again.");

            // No async work is needed here, so an already completed task is returned.
            return Task.FromResult(new UploadArguments(EmailSubject, Changes, SystemComments, comments, fileAdditions,
                SpecialCircumstances, 0, _me_ids, null, emails));
        }
    }

    /// <summary>
    /// Category-only dialog. Unlike the others, both of its filters drop any state outside the
    /// listed cases instead of keeping it, so only seven states can pass in each mode.
    /// </summary>
    public class ConfirmAssignUserCategory_VM : ConfirmBase_VM
    {
        private string? _targetCategory = null;
        private List<ChangeSet> _finalListOfChanges = new();

        public ConfirmAssignUserCategory_VM(UserDrivenEvent.Category category, List<ChangeSet> changes, DestinationStatus_Base menuAction, string targetCategory)
            : base(category, changes, menuAction)
        {
            _targetCategory = targetCategory;

            // Null and empty both mean removal of the category.
            if (string.IsNullOrEmpty(targetCategory))
            {
                Title = "Remove User Category Assignment";
                StatusText = $"Remove user category assignments from the selected activities.";
                EmailSubject = $"{GeneralContext.userTelbevex.D} has removed user category assignments from {this.ActivityString}.";
            }
            else
            {
                Title = "Assign to User Category";
                StatusText = $"Assign the selected activities to User Category '{targetCategory}'.";
                EmailSubject = $"{GeneralContext.userTelbevex.D} has assigned {this.ActivityString} to User Category '{targetCategory}'.";
            }

            List<ChangeSet> finalListOfChanges = new();

            if (string.IsNullOrEmpty(targetCategory))
            {
                SpecialCircumstances = ChangeSetPayload.enSpecialCircumstances.RemovingAssignmentToUserCategory;
                
                foreach (ChangeSet cs in changes)
                {
                    ActivityInstance.State allowAssignmentStatuses = cs.temp_ai_loaded.C;

                    // Reset like "Clear Everything"
                    switch (allowAssignmentStatuses)
                    {
                        case ActivityInstance.State.TL_AssignedTo_TM:
                        case ActivityInstance.State.TL_FailedAndReturnedTo_TM:
                        case ActivityInstance.State.FailedAndFlagged_TL:
                        case ActivityInstance.State.TM_DoneAndAwaitingCheckBy_TL:
                        case ActivityInstance.State.TL_ExecutionTeamApprovedNeedsCheckingTeams:
                        case ActivityInstance.State.TM_FlaggedFor_TL:
                        case ActivityInstance.State.PC_Created:
                            // For example, a TM_FlaggedFor_TL activity goes back to
                            // PC_AllocatedTo_TL, while a PC_AllocatedTo_TL activity falls to the
                            // default and is dropped.
                            cs.NewState = ActivityInstance.State.PC_AllocatedTo_TL;
                            finalListOfChanges.Add(cs);
                            break;

                        default:
                            continue;
                    }
                }
            }
            else
            {
                // Only the tag differs from user assignment; the target state below is the same.
                SpecialCircumstances = ChangeSetPayload.enSpecialCircumstances.AssignToUserCategory;

                foreach (ChangeSet cs in changes)
                {
                    ActivityInstance.State allowAssignmentStatuses = cs.temp_ai_loaded.C;

                    switch (allowAssignmentStatuses)
                    {
                        case ActivityInstance.State.PC_AllocatedTo_TL:
                        case ActivityInstance.State.FailedAndFlagged_TL:
                        case ActivityInstance.State.TM_DoneAndAwaitingCheckBy_TL:
                        case ActivityInstance.State.TL_FailedAndReturnedTo_TM:
                        case ActivityInstance.State.TM_FlaggedFor_TL:
                        case ActivityInstance.State.PC_Created:
                        case ActivityInstance.State.TL_ExecutionTeamApprovedNeedsCheckingTeams:
                            // Assigning a category moves activities to TL_AssignedTo_TM, the same
                            // target as assigning users.
                            cs.NewState = ActivityInstance.State.TL_AssignedTo_TM;
                            finalListOfChanges.Add(cs);
                            break;

                        default:
                            // Any other state, including TL_AssignedTo_TM, is left out of the
                            // upload.
                            continue;
                    }
                }
            }

            _finalListOfChanges = finalListOfChanges;
            SystemComments = EmailSubject;
        }

        protected override Task<ConfirmBase_VM.UploadArguments> UploadArgumentsAsync(string comments, List<FileAddition> fileAdditions, List<string> emails)
        {
            // Assign to User Category only
            return Task.FromResult(new UploadArguments(EmailSubject, Changes.Where(_finalListOfChanges.Contains).ToList(), SystemComments, comments, fileAdditions, SpecialCircumstances,
                0, null, _targetCategory, emails));
        }
    }
}
