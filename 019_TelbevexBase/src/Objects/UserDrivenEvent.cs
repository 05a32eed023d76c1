using System;
using System.Collections.Generic;
using Telbevex.Base.CompositeObjects.Tuples;

namespace Telbevex.Base.Objects;

/// <summary>
/// Something has happened, with a user interaction involved, that is useful for auditing. This could be,
/// eg, a user action to drive an activity through its workflow, a sign-on from a user, or similar.
/// </summary>
public class UserDrivenEvent : Obj
{
    /// <summary>
    /// A non-null value set here hides the stored UserComment attribute for this instance,
    /// including an empty string; null falls back to the stored value.
    /// </summary>
    private string _userCommentOverride;
    public string UserComment
    {
        // DataRec is null when nothing is stored, so the getter then returns null instead of
        // throwing.
        get => _userCommentOverride ?? SystemAtts[(int)SysAttIdx.UserComment].DataRec?.vString();
        set => _userCommentOverride = value;
    }
    /// <summary>
    /// StateBefore and StateAfter read the base B and C slots, not the StateBefore_useB and
    /// StateAfter_useC system attributes further down.
    /// </summary>
    public int StateBefore => B;
    public int StateAfter => C;
    /// <summary>
    /// With no stored record this is 0. The stored double is truncated toward zero by the cast, so
    /// 12.9 gives 12.
    /// </summary>
    public int TeamAE_id =>
        (int)(SystemAtts[(int)SysAttIdx.TeamAE_id].DataRec?.vDouble() ?? 0);

    /// <summary>
    /// Gets or sets a comment for the system, saying more about what the user did. A client
    /// can ask the server to find the stateBefore and stateAfter (+other optional details)
    /// and fill in the SystemComment details.
    /// </summary>
    private string _systemCommentOverride;
    /// <summary>
    /// Works like UserComment: the override wins whenever it is non-null, otherwise the stored
    /// SystemComment attribute is read.
    /// </summary>
    public string SystemComment
    {
        get => _systemCommentOverride ?? SystemAtts[(int)SysAttIdx.SystemComment].DataRec?.vString();
        set => _systemCommentOverride = value;
    }

    /// <summary>
    /// Gets or sets the count of _other_ activities involved in this event. If there is one
    /// activity then _ActivityCount_ is zero and _ActivityCommentCount returns "".
    /// Set from the stored activities collection, some of which might not be readable by current user.
    /// </summary>
    /// <value>The count of other activities involved in this event.</value>
    public int ActivityCount { get; set; }
    /// <summary>
    /// ActivityCountComment depends only on ActivityCount and ignores this list, so the two are not
    /// kept in step.
    /// </summary>
    public List<Tuple2_IntString> Activities { get; set; }

    /// <summary>
    /// Gets a string like "2 other activities involved in this event."
    /// </summary>
    /// <value>The activity comment count.</value>
    public string ActivityCountComment => ActivityCountCommentFor(ActivityCount);

    /// <summary>
    /// The wording used for <see cref="ActivityCountComment"/>.
    /// </summary>
    public static string ActivityCountCommentFor(int activityCount) =>
        activityCount > 1 ? $"{activityCount - 1} other activities involved in this event."
                          : "";

    /// <summary>
    /// Stored as raw ticks with Kind Unspecified. ToLocalTime below treats an Unspecified value as
    /// UTC, so these ticks must be UTC.
    /// </summary>
    public long DateLastModifiedTicks { get; set; }
    public DateTime DateLastModified => new DateTime(DateLastModifiedTicks);

    /// <summary>
    /// Gets a long date, like "21 July 2014"
    /// </summary>
    /// <value>The date.</value>
    public string Date => FormatLongDate(DateLastModified.ToLocalTime());

    /// <summary>Presentation-only: a long date like "21 July 2014" (local time).</summary>
    public static string FormatLongDate(DateTime local) => local.ToLongDateString();

    /// <summary>
    /// Gets a time of day without seconds, like "6:23 PM" (local time).
    /// </summary>
    /// <returns>The time.</returns>
    /// <param name="local">Local</param>
    public static string FormatTime(DateTime local)
    {
        // ToLongTimeString follows the current culture. The AM/PM trimming only applies when the
        // culture appends "AM" or "PM" and the seconds are exactly ":00".
        string str = local.ToLongTimeString();
        // str is like "6:42:11 PM"
        if (str.EndsWith("AM"))
            str = str.Replace(":00 AM", " AM");
        else
            str = str.Replace(":00 PM", " PM");
        // Only a zero seconds field is removed: "6:23:00 PM" becomes "6:23 PM", but "6:42:11 PM"
        // is returned unchanged.
        return str;
    }

    public List<BlobFile> Files { get; set; }
    public List<string> NotifiedEmails { get; set; }
    public int Receipt_id { get; set; }
    public string Team { get; set; }

    /// <summary>
    /// Gets the time, like "6:23 PM"
    /// </summary>
    /// <returns>The time.</returns>
    public string Time => FormatTime(DateLastModified.ToLocalTime());
    public string User { get; set; }
    public int UserTelbevex_id { get; set; }

    /// <summary>
    /// This type code is also written into B of every system attribute below, so changing it
    /// changes how those attributes are tagged.
    /// </summary>
    public override ObjTypes A => ObjTypes.UserDrivenEvent;

    /// <summary>
    /// Any category without its own case, including UserChangingState and None, gets the Comment
    /// icon.
    /// </summary>
    public static AppIcon IconFor(Category cat)
    {
        switch (cat)
        {
            case Category.ActivityAlertCleared: return AppIcon.ReleaseCleared;
            case Category.RecurringActivityGenerated: return AppIcon.Execute;
            case Category.ActivityLinkedToObject: return AppIcon.Linked;
            case Category.ActivityUnlinkedFromObject: return AppIcon.Unlinked;
            case Category.DueDateChanged: return AppIcon.FieldDate;
            case Category.UserRenamed: return AppIcon.Rename;
            case Category.AssignExecutionTeam: return AppIcon.TeamInternal;
            case Category.RemoveExecutionTeam: return AppIcon.TeamInternal;
            case Category.ModifyAssignedTeamMembers: return AppIcon.AddUser;
            case Category.ModifyAssignedUserCategory: return AppIcon.AddUser;
            case Category.PivotTreeCreated: return AppIcon.PivotTree;
            case Category.PivotTreeEdited: return AppIcon.PivotTree;
            case Category.PivotTreeDeleted: return AppIcon.PivotTree;
            case Category.ActivityRulesetCreated: return AppIcon.ExecuteAuto;
            case Category.ActivityRulesetEdited: return AppIcon.ExecuteAuto;
            case Category.ActivityRulesetDeleted: return AppIcon.ExecuteAuto;
            case Category.ActivityRulesetRan: return AppIcon.Execute;
            default: return AppIcon.Comment;
        }
    }

    /// <summary>
    /// Categories without a case return "", never null, so callers can concatenate the result
    /// directly.
    /// </summary>
    public static string GetSystemHeader(Category category)
    {
        switch (category)
        {
            case Category.AssignExecutionTeam: return "Execution Team Assigned";
            case Category.RemoveExecutionTeam: return "Execution Team Removed";
            case Category.ModifyAssignedTeamMembers: return "Assigned Team Members Modified";
            case Category.ActivitySignOffTeamsResync: return "Activity Type - Sign Off Teams Changed & Sync";
            case Category.PivotTreeCreated: return "Pivot Tree Created";
            case Category.PivotTreeDeleted: return "Pivot Tree Deleted";
            case Category.PivotTreeEdited: return "Pivot Tree Edited";
            default: return "";
        }
    }

    // Supersetting/Subtyping
    public virtual new Category E
    {
        // A stored base value outside the enum still casts and comes back as an undefined Category
        // number, not an exception.
        get => (Category)base.E;
        set => base.E = (int)value;
    }

    public string ToDebugString()
    {
        // The debug string also lists every system attribute, which forces SystemAtts to be built
        // if it has not been read yet.
        string s = $"{A}: id: {id}, B: {B}, C: {C}, D: {D}, E: {E}, DateLastModified: {DateLastModified.ToString()}. ";
        foreach (var att in SystemAtts)
        {
            s += Environment.NewLine + "  +++  " + att.ToDebugString();
        }
        return s;
    }

    #region Json-mapped properties
    [System.Text.Json.Serialization.JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public double? StateBefore_useB
    {
        get => SystemAtts[(int)SysAttIdx.StateBefore_useB].DataRec?.vDouble();
        // EnsureDataRec is given slot 1, which must stay equal to SysAttIdx.StateBefore_useB, or
        // the assignment below hits a null DataRec.
        set { EnsureDataRec(1); SystemAtts[(int)SysAttIdx.StateBefore_useB].DataRec.v = value; }
    }
    [System.Text.Json.Serialization.JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public double? StateAfter_useC
    {
        get => SystemAtts[(int)SysAttIdx.StateAfter_useC].DataRec?.vDouble();
        // Slot 2 must match SysAttIdx.StateAfter_useC for the same reason.
        set { EnsureDataRec(2); SystemAtts[(int)SysAttIdx.StateAfter_useC].DataRec.v = value; }
    }
    #endregion

    #region SuperSetting/subtyping

    /// <summary>
    /// These values are stored numbers shared with the server. Never renumber them; only add new
    /// ones. 19 is unused, and 20 onward are pinned explicitly.
    /// </summary>
    public enum Category
    {
        None = 0,         // 0
        ActivityAlertCleared,     // 1
        UserChangingState,   // 2
        RecurringActivityGenerated, // 3
        ActivityLinkedToObject, // 4
        DueDateChanged,          // 5
        ActivityUnlinkedFromObject, // 6
        UserRenamed,       // 7
        ActivityCreated,     // 8
        DesignChangesDetected, // 9
        BackInDesignScope,  // 10
        NoLongerInDesignScope, // 11
        Orphaned,           // 12
        AutoRenamed,        // 13 - Item was automatically renamed when a new item was created with an identical name on the same project.
        UserDeletedFileFromUde, // 14
        AssignExecutionTeam, // 15
        RemoveExecutionTeam, // 16
        ModifyAssignedTeamMembers, // 17
        ModifyAssignedUserCategory, // 18
        SysAdminBackendChange = 20, // 20
        ActivityExecutionTeamsResync, // 21
        ActivitySignOffTeamsResync, // 22

        // Deployment-scoped reserved block: generic, non-licensee events.
        GenericIntegrationEvent = 23,

        // Telbevex-internal catch-alls for licensee-specific supersettings. Kept above any new
        // sequential values so their numbers stay stable, and so they're easy to
        // recognise as 'reserved for agreement'.
        ClientSpecific_SelroRia = 50,
        ClientSpecific_DorsaVia = 51,   // Add to this list from now, not the integration area, so it remains totally clear
        // its reserved for agreement from now

        // Work-define / pivot-tree objects are created on the server (not via a licensee
        // batch file). Block is sized for module-local growth; see ub2_numbering.md.
        PivotTreeCreated = 1001,
        PivotTreeDeleted = 1002,
        PivotTreeEdited = 1003,

        // Activity rulesets (the Activities module). Executing one is a UserDrivenEvent
        // subject to the ordinary ownership rules.
        ActivityRulesetCreated = 1101,
        ActivityRulesetDeleted = 1102,
        ActivityRulesetEdited = 1103,
        ActivityRulesetRan = 1104,
    }

    /// <summary>
    /// Well-known agreement between client and server for which Subject slot holds
    /// which well-known value. Used on both sides to stay aligned.
    /// </summary>
    public enum SysAttIdx
    {
        UserComment = 0,  // from TSQL: D = known by user
        StateBefore_useB = 1,  // List or Tag: is only used when both before AND after are different
        StateAfter_useC = 2,  // List or Tag; is used when before and after are different, otherwise it should be empty
        TeamAE_id = 3,     // Optional: id of the execution team related to this event.
        //       0 (the default) wuoll mean belonging to Admin team and = New Owner event.
        //       Old team is the value in A.                        
        //       New team is the id.
        SystemComment // DataType = Text>255 AND WaterMarkText COMMENT: "Use for writing more about the Event" : i.e. When Sub is more readable and helpful this gets shoved in the D
    }

    /// <summary>
    /// Positions in this list must match SysAttIdx, so add new attributes only at the end. The ids
    /// 1121 to 1125 are shared with storage.
    /// </summary>
    public override List<DataAtt> SystemAtts
    {
        get
        {
            if (_SystemAtts == null)
            {
                _SystemAtts = new List<DataAtt>();

                _SystemAtts.Add(new DataAtt { id = 1121, B = (int)A, C = DataAtt.DataTypes.String, D = "Comment", E = DataAtt.Category.System });
                _SystemAtts.Add(new DataAtt { id = 1122, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "Empty", E = DataAtt.Category.System });
                _SystemAtts.Add(new DataAtt { id = 1123, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "Empty", E = DataAtt.Category.System });
                _SystemAtts.Add(new DataAtt { id = 1124, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "TeamAE_id", E = DataAtt.Category.System }); // new team id
                _SystemAtts.Add(new DataAtt { id = 1125, B = (int)A, C = DataAtt.DataTypes.String, D = "SystemComment", E = DataAtt.Category.System });
            }
            return _SystemAtts;
        }
    }

    #endregion
}
