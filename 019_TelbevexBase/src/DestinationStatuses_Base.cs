/*
 * Builds the action rows that a user can pick to move an activity to its next state, with one list
 * method for each role code (PC, PE, TL, TM). Each method allocates a new list on every call, so a
 * caller can reorder or trim it without affecting later calls. Every row is made by the virtual
 * GetNew, which copies its arguments into a DestinationStatus_Base, so a subclass that overrides
 * GetNew changes the rows in all four lists. Elsewhere, a row's context selects its tile through
 * DestinationStatusStyle.For, Order sorts rows by that rank, and SecondaryText strips the
 * parentheses from each row's h2 text.
 */
using System;
using System.Collections.Generic;

namespace Telbevex.Base;

/// <summary>
/// The class holds no fields. With the base GetNew, each list method depends only on its literal
/// arguments, so repeated calls in any order return lists with equal contents.
/// </summary>
public class DestinationStatuses_Base
{
    /// <summary>
    /// Returns six rows in the order written. The Save row passes State.None as its destination, as
    /// the Save rows in every list do. PCFlag has no case in DestinationStatusStyle.For, so its
    /// tile takes the fallback clipboard style. PCDelete's empty h2 makes SecondaryText return an
    /// empty string.
    /// </summary>
    public List<DestinationStatus_Base> GetForPC() => new List<DestinationStatus_Base>
    {
        GetNew(DestinationStatus_Base.enContext.PCAddAdditionalInfo,  Objects.ActivityInstance.State.None,                 "Save",          "(append comments and attachments)",         Objects.AppIcon.Save,              ActivityStateForAppScope.dodger_blue),
        GetNew(DestinationStatus_Base.enContext.PCAssignToTeam,       Objects.ActivityInstance.State.PC_AllocatedTo_TL,     "Assign",        "(to Teams)",                                Objects.AppIcon.AddUser,           ActivityStateForAppScope.dodger_blue),
        GetNew(DestinationStatus_Base.enContext.PCApprove,            Objects.ActivityInstance.State.PC_Accepted,           "Approve",       "(final approval)",                          Objects.AppIcon.ActivityComplete,  ActivityStateForAppScope.dark_green),
        GetNew(DestinationStatus_Base.enContext.PCReject,             Objects.ActivityInstance.State.FailedAndFlagged_TL,   "Reject",        "(back to Teams)",                           Objects.AppIcon.ActivityReturn,    ActivityStateForAppScope.red),
        GetNew(DestinationStatus_Base.enContext.PCFlag,               Objects.ActivityInstance.State.TL_EscalatedTo_PC,     "Flag",          "(for Project Control)",                     Objects.AppIcon.Activity,          ActivityStateForAppScope.dark_orange),
        GetNew(DestinationStatus_Base.enContext.PCDelete,             Objects.ActivityInstance.State.ToBeDeleted,           "Delete",        "",                                          Objects.AppIcon.Delete,            ActivityStateForAppScope.black),
    };

    /// <summary>
    /// PE gets only the first two PC rows, with the same contexts, destination states, texts, icons
    /// and colours. This means PE's Save and Assign tiles look and behave the same as PC's.
    /// </summary>
    public List<DestinationStatus_Base> GetForPE() => new List<DestinationStatus_Base>
    {
        GetNew(DestinationStatus_Base.enContext.PCAddAdditionalInfo,  Objects.ActivityInstance.State.None,                 "Save",          "(append comments and attachments)",         Objects.AppIcon.Save,              ActivityStateForAppScope.dodger_blue),
        GetNew(DestinationStatus_Base.enContext.PCAssignToTeam,       Objects.ActivityInstance.State.PC_AllocatedTo_TL,     "Assign",        "(to Teams)",                                Objects.AppIcon.AddUser,           ActivityStateForAppScope.dodger_blue),

    };

    /// <summary>
    /// Returns eight rows. Besides the TL contexts, it reuses TMFlag2 and TMComplete with the same
    /// destination states, texts and glyph colours as GetForTM. The glyph colour passed here is
    /// separate from the tile style chosen by For. For example, TLRejectToTeamMembers passes
    /// dodger_blue, yet For ranks its tile Destructive with the error colours.
    /// </summary>
    public List<DestinationStatus_Base> GetForTL() => new List<DestinationStatus_Base>
    {
        
        GetNew(DestinationStatus_Base.enContext.TLAssign,                  Objects.ActivityInstance.State.TL_AssignedTo_TM,               "Assign",        "(to Team Members)",                         Objects.AppIcon.AddUser,           ActivityStateForAppScope.dodger_blue),
        
        GetNew(DestinationStatus_Base.enContext.TLAddAdditionalInfo,       Objects.ActivityInstance.State.None,                           "Save",          "(append comments and attachments)",         Objects.AppIcon.Save,              ActivityStateForAppScope.dodger_blue),
       
        GetNew(DestinationStatus_Base.enContext.TMFlag2,                   Objects.ActivityInstance.State.TM_FlaggedFor_TL,               "Flag",          "(for your Team)",                           Objects.AppIcon.Activity,          ActivityStateForAppScope.red),
        GetNew(DestinationStatus_Base.enContext.TLRejectToTeamMembers,     Objects.ActivityInstance.State.TL_FailedAndReturnedTo_TM,      "Reject",        "(back to team members)",                    Objects.AppIcon.ActivityReturn,    ActivityStateForAppScope.dodger_blue),
        GetNew(DestinationStatus_Base.enContext.TMComplete,                Objects.ActivityInstance.State.TM_DoneAndAwaitingCheckBy_TL,   "Submit",        "(to your Team for checking)",               Objects.AppIcon.Activity,          ActivityStateForAppScope.gold),
        GetNew(DestinationStatus_Base.enContext.TLApprove,                 Objects.ActivityInstance.State.TL_ExecutionTeamApprovedNeedsCheckingTeams, "Approve",       "(for final checking/approval)",             Objects.AppIcon.ActivityComplete,  ActivityStateForAppScope.lime),
        GetNew(DestinationStatus_Base.enContext.TLRejectToExecution,       Objects.ActivityInstance.State.FailedAndFlagged_TL,            "Reject",        "(back to responsible party)",               Objects.AppIcon.Denied,            ActivityStateForAppScope.red),
        GetNew(DestinationStatus_Base.enContext.TLFlagToPC,                Objects.ActivityInstance.State.TL_EscalatedTo_PC,              "Escalate",      "(to Project Control)",                      Objects.AppIcon.Activity,          ActivityStateForAppScope.dark_orange),

    };

    /// <summary>
    /// Returns four rows. TMAssignToMe targets TL_AssignedTo_TM, which is the same destination that
    /// TLAssign uses in GetForTL. As a result, an activity reaches that state whether a TM assigns
    /// themselves or a TL assigns them.
    /// </summary>
    public List<DestinationStatus_Base> GetForTM() => new List<DestinationStatus_Base>
    {
        GetNew(DestinationStatus_Base.enContext.TMAddAdditionalInfo,  Objects.ActivityInstance.State.None,                 "Save",          "(append comments and attachments)",         Objects.AppIcon.Save,              ActivityStateForAppScope.dodger_blue),
        GetNew(DestinationStatus_Base.enContext.TMFlag2,               Objects.ActivityInstance.State.TM_FlaggedFor_TL,     "Flag",          "(for your Team)",                           Objects.AppIcon.Activity,          ActivityStateForAppScope.red),
        GetNew(DestinationStatus_Base.enContext.TMComplete,            Objects.ActivityInstance.State.TM_DoneAndAwaitingCheckBy_TL, "Submit",       "(to your Team for checking)",               Objects.AppIcon.Activity,          ActivityStateForAppScope.gold),
        GetNew(DestinationStatus_Base.enContext.TMAssignToMe,          Objects.ActivityInstance.State.TL_AssignedTo_TM,     "Assign to me",  "(add yourself to this activity)",           Objects.AppIcon.AddUser,           ActivityStateForAppScope.dodger_blue),
    };

    /// Shared row builder.
    public virtual DestinationStatus_Base GetNew(DestinationStatus_Base.enContext c, Objects.ActivityInstance.State destState, string h1, string h2, Objects.AppIcon img1, Tuple<int, int, int>? glyphColor = null) => new DestinationStatus_Base
    {
        context  = c,
        destState = destState,
        h1       = h1,
        h2       = h2,
        img1     = img1,
        GlyphColor = glyphColor,
    };
}
